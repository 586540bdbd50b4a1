/*
 * Shows the end-of-run result panel for both completion and game over. Complete or GameOver finds
 * the scene's instance, stores the continue callback and sets the headline. Once the camera
 * spawns, the panel is attached 15 units in front of it, the score counter is hidden, and waves,
 * score and mission time are filled in. Update then runs until the player holds Click long enough
 * to fill the progress bar, and invokes the callback once.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio {
  public class Survive02CompleteCanvas : MonoBehaviour {
    public Canvas Canvas;
    public Text CompleteText;
    public Text GameOverText;
    public Text ResultText;
    public Image ProgressImage;    
    public System.Action ContinueCallback;
    PlayerInputAction continue_action;
    float continue_timer;
    bool completed;
    
    void Start() {
      Canvas.enabled = false;
      CompleteText.enabled = false;
      GameOverText.enabled = false;
      continue_action = PlayerInput.GetAction("Click");
      enabled = false;
    }

    void Update() {
      if (continue_action.IsPressed) {
        // Uses unscaled delta time, unaffected by Unity's time scale. Holding fills the bar in one
        // second, and letting go drains it at twice that rate.
        continue_timer += Time.unscaledDeltaTime * 1f;
      } else if (continue_timer > 0f) {
        continue_timer -= Time.unscaledDeltaTime * 2f;
      }
      ProgressImage.fillAmount = continue_timer;
      if (continue_timer >= 1f) {
        enabled = false;
        ContinueCallback();
      }
    }

    void ShowResult() {
      FindObjectOfType<CameraSpawn>().OnSpawn(OnCameraSpawn);
    }

    void OnCameraSpawn(PlayerCamera camera) {
      transform.SetParent(camera.Direction.transform, false);
      transform.localPosition = new Vector3(0f, 0f, 15f);
      transform.localRotation = Quaternion.identity;
      enabled = true;
      Canvas.enabled = true;
      Survive02ScoreCounter.Disable();

      var score_counter = FindObjectOfType<Survive02ScoreCounter>();
      var game_session = FindObjectOfType<Survive02GameSession>();
      string result = string.Empty;
      // On game over the current wave was not finished, so one less is counted (none before the first wave).
      int waves = completed ? score_counter.Wave : Mathf.Max(score_counter.Wave - 1, 0);
      // Pads single digits with a leading zero, so 7 becomes 07.
      result += "Waves - " + (waves < 10 ? "0" : string.Empty) + waves.ToString() + "\n";
      result += "Score - " + (score_counter.Score < 10 ? "0" : string.Empty) + score_counter.Score.ToString() + "\n";
      result += "Time - " + game_session.Timer.MissionTimeStr;
      
      ResultText.text = result;
    }

    public static void Complete(System.Action callback) {
      var instance = FindObjectOfType<Survive02CompleteCanvas>();
      instance.ContinueCallback = callback;
      instance.CompleteText.enabled = true;
      instance.completed = true;
      instance.ShowResult();
    }

    public static void GameOver(System.Action callback) {
      var instance = FindObjectOfType<Survive02CompleteCanvas>();
      instance.ContinueCallback = callback;
      instance.GameOverText.enabled = true;
      instance.completed = false;
      instance.ShowResult();
    }
  } // Survive02CompleteCanvas
} // Oblerio
