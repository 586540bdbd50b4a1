/*
 * Shows the current wave and score through a static instance set in Awake. NextWave and NextKill
 * raise the counts and redraw the text with two-digit padding, and NextWave also plays the wave
 * change effect. Disable hides the text's canvas.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio {
  public class Survive02ScoreCounter : MonoBehaviour {

    /// <summary>
    /// The most recently awakened counter receives all static calls.
    /// </summary>
    static Survive02ScoreCounter instance;
    Text text;
    /// <summary>
    /// NextWave runs before each wave, so the first wave shows as 01.
    /// </summary>
    public int Wave = 0;
    public int Score = 0;
    public ParticleSystem WaveChangeFX;

    void Awake() {
      instance = this;
      text = GetComponent<Text>();
    }

    void update_text() {
      text.text = 
        "Wave: " + (Wave < 10 ? "0" + Wave.ToString() : Wave.ToString()) + 
        "\nScore: " + (Score < 10 ? "0" + Score.ToString() : Score.ToString());
    }

    public static void NextWave() {
      instance.Wave++;
      instance.update_text();
      instance.WaveChangeFX.Play();
    }

    public static void NextKill() {
      instance.Score++;
      instance.update_text();
    }

    public static void Disable() {
      instance.text.canvas.enabled = false;
    }
  } // Survive02ScoreCounter

} // Oblerio
