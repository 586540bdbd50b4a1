/*
 * Counts mission time while enabled, and keeps a best time per level in a static dictionary saved
 * to PlayerPrefs as JSON. The dictionary is loaded on first use, by any static method or by Awake.
 * SetLevelTime keeps the lower of the stored and new times and saves at once. Stop and Resume
 * pause the count by toggling the component, which halts Update.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

namespace Oblerio
{
    public class MissionTimer : MonoBehaviour
    {
        const string PREFS_KEY = "game.level.time";

        float mission_time;
        static Dictionary<String, float> times;

        public float MissionTime {
            get {
                return mission_time;
            }
        }

        public string MissionTimeStr
        {
            get
            {
                // Whole minutes and seconds, truncated: 125.7 s gives "2:05".
                return string.Format("{0}:{1:00}", (int)mission_time / 60, (int)mission_time % 60);
            }
        }

        void Awake()
        {
            init();
        }

        void Update()
        {
            // Time.deltaTime is scaled time, so the count follows Time.timeScale.
            mission_time += Time.deltaTime;
        }

        public void Stop()
        {
            enabled = false;
        }

        public void Resume()
        {
            enabled = true;
        }

        static void init()
        {
            // times is assigned before load runs, so load's own call to init returns at once
            // instead of recursing.
            if (times == null)
            {
                times = new Dictionary<String, float>();
                load();
            }
        }

        static void load()
        {
            init();

            try
            {
                var json = PlayerPrefs.GetString(PREFS_KEY);

                if (!string.IsNullOrEmpty(json))
                {
                    JSONArray list = (JSONArray)JSON.Parse(json);
                    foreach (JSONClass data in list)
                    {
                        var name = data["level"].Value;
                        var difficulty = data["difficulty"].AsInt;
                        var time = data["time"].AsFloat;
                        // Add throws on a repeated level name, and the catch then ends loading
                        // while keeping the entries already read.
                        times.Add(name, time);
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        static void save()
        {
            init();

            JSONArray list = new JSONArray();
            foreach (var level in times)
            {
                JSONClass data = new JSONClass();
                data.Add("level", new JSONData(level.Key));
                data.Add("difficulty", new JSONData("1"));
                data.Add("time", new JSONData(""+level.Value));

                list.Add(data);
            }
            PlayerPrefs.SetString(PREFS_KEY, list.ToString() );
            PlayerPrefs.Save();
        }

        public static float GetLevelTime(String level)
        {
            init();
            if (times.ContainsKey(level))
            {
                return times[level];
            }
            return 0;
        }

        public static void SetLevelTime(String level, float time)
        {
            init();

            if (times.ContainsKey(level))
            {
                // Only a faster time replaces the stored one, but a slower run still rewrites
                // PlayerPrefs below.
                if (time < times[level]) times[level] = time;
            }
            else
            {
                times.Add(level, time);
            }

            save();
        }

        public static string GetLevelTimeString(String level, String empty)
        {
            init();
            var time = GetLevelTime(level);
            // A stored 0 counts as no time and yields the empty text.
            if (time == 0) return empty;
            return GameTime.Format(time);
        }

        public static void ClearLevelTimes()
        {
            init();
            times.Clear();
            save();
        }
    }
}
