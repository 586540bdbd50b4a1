/*
 * Runs the end-of-mission steps for the GameSession on the same object. It records the level's
 * best time, logs an analytics event, fills the mission-complete parameters and loads the
 * completion scene. Exec starts OnExec as a coroutine, and subclasses can override OnExec or
 * SaveTime to change the steps. Every step reads the session fetched in Awake, or its Timer.
 */
using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Oblerio
{
    public class CompleteSequence : MonoBehaviour
    {
        protected GameSession session;

        public String CompleteScene = "MissionComplete";
        public Boolean SaveLevelTime = true;

        void Awake()
        {
            session = GetComponent<GameSession>();
        }

        public void Exec()
        {
            StartCoroutine( OnExec());
        }

        protected virtual IEnumerator OnExec()
        {
            SaveTime();
            LogEvent();
            CreateMissionCompleteParams();
            // The scene change runs last, so the time, the event and the parameters are all taken
            // from the current level first.
            ChangeScene();

            yield return false;
        }

        protected virtual void SaveTime()
        {
            if (SaveLevelTime)
            {
                MissionTimer.SetLevelTime(Application.loadedLevelName, session.Timer.MissionTime);
            }

        }

        protected void LogEvent()
        {
            AnalyticsApi.LogEvent(gameObject.name, "level.complete", "name", Application.loadedLevelName, "time", session.Timer.MissionTimeStr);
        }

        protected void CreateMissionCompleteParams()
        {
            var param = MissionCompleteParams.Create();
            param.Level = Application.loadedLevelName;
            param.Time = session.Timer.MissionTime;
        }

        protected void ChangeScene()
        {
            GameTime.Scale = 1;

            Game.ChangeScene(CompleteScene);
        }
    }
}
