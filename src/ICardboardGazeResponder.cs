using UnityEngine;

/// @interface ICardboardGazeResponder
/// @brief Receives gaze messages.
public interface ICardboardGazeResponder
{
  /// Called when the user's look first points at this object.
  void OnGazeEnter();

  /// Called when the user's look no longer points at this object.
  void OnGazeExit();

  /// Called when the user gazes at this object and presses the trigger.
  void OnGazeTrigger();
}
