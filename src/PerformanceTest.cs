/*
 * Measures the frame rate for TestTime seconds at scene start, then loads the GamePad scene. It
 * loads at once if the average meets MinFPS; otherwise it first shows a red result and a
 * WarningTime countdown.
 */
using Oblerio;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio
{
    public class PerformanceTest : MonoBehaviour
    {
        //menu part
        public Text WaitText;
        public Text SorryText;
        public Text WarningText;
        public Text WaitCounterText;
        public Text FpsText;

        public float MinFPS = 30;
        public float TestTime = 1;

        public float WarningTime = 5;

        IEnumerator Start()
        {
            WaitText.gameObject.SetActive(true);
            SorryText.gameObject.SetActive(false);
            WarningText.gameObject.SetActive(false);

            WaitCounterText.text = string.Empty;


            // Measure average framerate
            float accum = 0.0f;
            float frames = 0;
            float timeleft;

            timeleft = TestTime;

            FpsText.text = timeleft.ToString();

            while (timeleft > 0.0f)
            {
                yield return null;
                timeleft -= Time.deltaTime;
                // Each frame adds its instantaneous rate, and dividing the sum by the frame count
                // afterwards gives the mean. Example: frames of 0.02 s at timeScale 1 add 50 each,
                // so the average is 50.
                accum += Time.timeScale / Time.deltaTime;
                ++frames;

                // Shows the remaining tenths of a second; for example, 0.47 s left shows 5.
                FpsText.text = Math.Round(timeleft * 10).ToString();
            }
            var fps = accum / frames;


            FpsText.text = "FPS: " + Math.Round(fps, 1).ToString();
            if (fps >= MinFPS)
            {
                Game.ChangeScene("GamePad");
                yield break;
            }

            WaitText.gameObject.SetActive(false);
            WarningText.gameObject.SetActive(true);
            FpsText.color = Color.red;

            // Counts down the inspector value itself. Math.Round rounds halves to even, so 2.5
            // shows as 2.
            while (WarningTime > 0)
            {
                WaitCounterText.text = "(" + Math.Round(WarningTime).ToString() + ")";
                yield return null;
                WarningTime -= Time.deltaTime;
            }
            

            Game.ChangeScene("GamePad");

            yield break;
        }
    }
}
