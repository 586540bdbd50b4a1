/*
 * Persistent singleton that samples the frame rate for updateInterval seconds after each scene
 * load. If the average is under 35 fps, it turns off Cardboard lens distortion correction for the
 * rest of the run. An Invoke one second after Awake starts the first check, and Unity's
 * OnLevelWasLoaded message starts later ones. Each result is logged to analytics with the device
 * model.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Oblerio
{
    public class LensCorrectionManager : MonoBehaviour {
        public static LensCorrectionManager Instance;
        public float updateInterval = 1.0F;
 
        bool disabled = false;
        float accum = 0;
        float frames = 0;
        float timeleft;
        [HideInInspector]
        public float fps;
        List<MonoBehaviour> list = new List<MonoBehaviour>();
 
        void Awake()
        {
            // A duplicate from a later scene destroys itself, so only the first instance survives.
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
            DontDestroyOnLoad(gameObject);
            Invoke("OnLevelWasLoaded", 1);
        }

        void Update()
        {
            if (timeleft > 0)
            {
                timeleft -= Time.deltaTime;
                // Adds the frame's rate scaled by timeScale. For example, 50 ms frames at scale 1
                // add 20 each, and fps becomes the mean of these samples.
                accum += Time.timeScale / Time.deltaTime;
                ++frames;
 
                if (timeleft <= 0)
                {
                    fps = accum / frames;
                    accum = 0;
                    frames = 0;

                    if (fps < 35)
                    {
                        disabled = true;
                        DisableDistortion();
                    }
                    AnalyticsApi.LogEvent(gameObject.name, disabled ? "fps.disabled" : "fps.enabled", "fps", fps.ToString(), "device", SystemInfo.deviceModel);
                }
            }
        }

        void OnLevelWasLoaded()
        {
            Debug.Log("OnLevelWasLoaded: "+SceneManager.GetActiveScene().name);
            if (disabled) DisableDistortion();
            else timeleft = updateInterval;
        }

        void DisableDistortion()
        {
            if (Cardboard.SDK != null)
            {
                CancelInvoke("DisableDistortion");
                Cardboard.SDK.DistortionCorrection = Cardboard.DistortionCorrectionMethod.None;
            }
            else
            {
                // Retries once a second until the Cardboard SDK exists; the CancelInvoke keeps
                // only one retry pending.
                CancelInvoke("DisableDistortion");
                Invoke("DisableDistortion", 1);
            }
        }
    }
}
