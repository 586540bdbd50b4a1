/*
 * Hooks capture-the-flag messages onto the shared multiplayer session. Score updates arrive as two
 * Int32 values, a team id and that team's score, and are re-raised through OnScoresUpdated for
 * whatever displays them. Win and fail messages both start the Reboot coroutine, then show the
 * matching result text.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;

namespace Oblerio
{
	public class CaptureTheFlagGameSession : MultiplayerGameSession
	{
		/// <summary>
		/// Raised once per ScoresUpdate message with the team id and its new score.
		/// </summary>
		public event Action<RoomObjectID, int> OnScoresUpdated;

		protected override void Start()
		{
			base.Start();
			net.AddMessageHandler(NetworkMessageType.ScoresUpdate, OnScoresUpdate);
		}

		void OnScoresUpdate(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
		{
			// The payload order must match the sender: the team id first, then the score.
			var id = reader.ReadInt32();
			var scores = reader.ReadInt32();
			Debug.Log("OnScoresUpdate: " + id + " | " + scores);
			OnScoresUpdated?.Invoke((RoomObjectID)id, scores);
		}

		protected override void OnWinMessage(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
		{
			StartCoroutine(Reboot());
			OnMatchResultExec("YOUR TEAM WIN THIS MATCH!!!", true);
		}

		protected override void OnFailMessage(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
		{
			StartCoroutine(Reboot());
			var reason = reader.ReadString();
			OnMatchResultExec("YOUR TEAM FAIL THIS MATCH :(", false);
		}
	}
}
