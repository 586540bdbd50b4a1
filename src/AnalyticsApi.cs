/*
 * Turns game events and logged exceptions into JSON requests queued on a ServerApi that sits on
 * the same GameObject. Awake keeps a single instance, builds the events URL from ServerApi.ApiPath
 * and hooks Unity's log stream. Start and OnApplicationQuit report app start and quit. Every
 * static LogEvent overload ends in the JSONNode one, which wraps the object, event, level and
 * optional data under the events URL and passes the result to ServerApi.AddRequest.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using SimpleJSON;

namespace Oblerio
{
    public class AnalyticsApi : MonoBehaviour
    {
        ServerApi api;
        string EVENTS_API_PATH;

        private static AnalyticsApi Instance;
        public bool LogToConsole = false;

        void Awake()
        {
            // A second copy destroys its whole GameObject and returns before it sets Instance or
            // subscribes to the log, so only the first object reports events.
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;

            // ServerApi must be on the same GameObject. The events URL is built only here, so a
            // later change to ApiPath does not reach it.
            api = GetComponent<ServerApi>();
            EVENTS_API_PATH = api.ApiPath + "/analytics/events";

            Application.logMessageReceived += Application_logMessageReceived;
        }

        void OnDestroy()
        {
            Application.logMessageReceived -= Application_logMessageReceived;
        }

        private void Application_logMessageReceived(string condition, string stackTrace, LogType type)
        {
            // Any message containing "Exception" (case-sensitive) is reported, whatever its
            // LogType. The console echo "[AnalyticsApi] exception" is lowercase, so it does not
            // trigger this handler again.
            if (condition.IndexOf("Exception") > -1)
            {
                LogEvent(gameObject.name, "exception", "type", type.ToString(), "condition", condition, "stackTrace", stackTrace);
            }
        }

        IEnumerator Start()
        {
            LogEvent(gameObject.name, "app.start", DeviceInfo.Value);
            yield return null;
        }

        void OnLevelWasLoaded(int level)
        {
        }

        void OnApplicationQuit()
        {
            LogEvent(gameObject.name, "app.quit", "level", Application.loadedLevelName,
                "realtimeSinceStartup", GameTime.Format(Time.realtimeSinceStartup),
                "timeSinceLevelLoad", GameTime.Format(Time.timeSinceLevelLoad)
                );
        }

        void OnApplicationPause(bool pauseStatus)
        {

        }

        public static void LogEvent(string object_name, string event_name, JSONNode param)
        {
            if (Instance == null)
            {
                return;
            }

            if (Instance.LogToConsole)
            {
                Debug.Log("[AnalyticsApi] " + event_name);
            }

            var request = new JSONClass();

            request["url"] = Instance.EVENTS_API_PATH;

            JSONNode data = request["data"] = new JSONClass();
            data["level"] = Application.loadedLevelName;
            data["object"] = object_name;
            data["event"] = event_name;
            if (param != null)
            {
                data["data"] = param;
            }

            Instance.api.AddRequest(request);
        }

        public static void LogEvent(string object_name, string event_name, params string[] attr)
        {
            if (Instance == null)
            {
                return;
            }

            JSONClass param = null;
            if (attr != null)
            {
                param = new JSONClass();
                // attr is read as name, value pairs: ("a","1","b","2") gives {"a":"1","b":"2"}. An
                // odd count makes attr[i + 1] read past the end of the array.
                for (int i = 0; i < attr.Length; i += 2)
                {
                    param[attr[i]] = attr[i + 1];
                }
            }

            LogEvent(object_name, event_name, (JSONNode)param);
        }

        public static void LogEvent(string object_name, string event_name)
        {
            // The null is cast so that the call binds to the JSONNode overload, which then adds no
            // "data" key.
            LogEvent(object_name, event_name, (JSONNode)null);
        }
    }
}
