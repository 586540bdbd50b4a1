/*
 * Uploads the current gamepad button mapping through a ServerApi on the same GameObject, keeping
 * one instance as the target of the static call.
 */
using UnityEngine;
using SimpleJSON;

namespace Oblerio
{
    public class GamepadsApi : MonoBehaviour
    {
        private static GamepadsApi Instance;

        ServerApi api;

        void Awake()
        {
            // A duplicate destroys its GameObject, so static calls go through the first instance.
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;

            api = GetComponent<ServerApi>();
        }

        /// <summary>
        /// Sends the current gamepad's calibrated buttons to the server API.
        /// </summary>
        public static void UploadMapping()
        {
            if (Instance == null)
            {
                return;
            }

            var buttons = new JSONClass();
            // Both the keys and the values are stored as their ToString text.
            foreach (var button in GamepadMapping.GetCurrentMapping().Buttons)
                buttons[button.Key.ToString()] = button.Value.ToString();

            var request = new JSONClass();
            request["url"] = Instance.api.ApiPath + "/gamepads/mapping";
            JSONNode data = request["data"] = new JSONClass();
            // joy carries the joystick names. The request is only queued through AddRequest, not
            // sent here.
            data["joy"] = GamepadCalibration.GetJoystickNames();
            data["buttons"] = buttons;

            Instance.api.AddRequest(request);
        }
    }
}
