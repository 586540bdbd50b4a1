/*
 * On click, hides and shows the configured objects, skipping null entries. It then logs the
 * player's answer to a question about the finished level.
 */
using UnityEngine;

namespace Oblerio {
	public class MissionRateButton : MenuButton
	{
		public GameObject[] HideObjects;
		public GameObject[] ShowObjects;

		public string Question;
		public string Answer;

		protected override void OnClick()
		{
			foreach (GameObject go in HideObjects)
			{
				if (go != null)
				{
					go.SetActive(false);
				}
			}

			foreach (GameObject go in ShowObjects)
			{
				if (go != null)
				{
					go.SetActive(true);
				}
			}


			// Needs a MissionCompleteParams in the scene. Time is printed as m:ss; for example,
			// 125.7 gives 2:05.
			MissionCompleteParams mission = FindObjectOfType<MissionCompleteParams>();
        	AnalyticsApi.LogEvent(this.gameObject.name, "level.rate", 
			   					  "name", mission.Level,
			   					  "time", string.Format("{0}:{1:00}", (int)mission.Time / 60, (int)mission.Time % 60),
			   					  "question", Question,
			   					  "answer", Answer);
		}
	}
}
