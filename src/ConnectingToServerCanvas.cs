/*
 * Shows a connection-status canvas floating in front of the player camera, and hides or shows it
 * as the network state changes. It attaches itself to the camera when one spawns and hides once
 * the player joins a room. Only from then does it listen to the server connection, reappearing on
 * disconnect and hiding again on reconnect.
 */
using Oblerio;
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio
{
    public class ConnectingToServerCanvas : MonoBehaviour
    {
        
        Canvas canvas;

        public float DistanceToCamera = 20f;

        void Start()
        {
            canvas = GetComponent<Canvas>();

            // Both lookups assume a CameraSpawn and a PlayersManager already exist in the scene
            // when Start runs.
            FindObjectOfType<CameraSpawn>().OnSpawn(OnCameraSpawn);
            FindObjectOfType <PlayersManager> ().OnJoinedToRoom += OnJoinedToGame;
        }

        void OnCameraSpawn(PlayerCamera cam)
        {
            // Passing false keeps local values, which are then overwritten so the canvas sits
            // DistanceToCamera units straight ahead along the camera direction, facing the same
            // way.
            transform.SetParent(cam.Direction, false);
            transform.localPosition = new Vector3(0, 0, DistanceToCamera);
            transform.localRotation = Quaternion.identity;            
        }

        void OnJoinedToGame()
        {
            canvas.enabled = false;
            
            var connection = FindObjectOfType<ServerConnection>();
            connection.OnConnected += Connection_OnConnected;
            connection.OnDisconnected += Connection_OnDisconnected;
        }

        void Connection_OnConnected()
        {
            canvas.enabled = false;
        }

        void Connection_OnDisconnected()
        {
            canvas.enabled = true;
        }
    }
}
