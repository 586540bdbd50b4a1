/*
 * Hides the tournament canvas at start. Once the player camera spawns, it attaches the canvas to
 * the camera's Direction transform, DistanceToCamera units ahead on the local z axis with no extra
 * rotation. TournamentManager shows it later through the canvas field.
 */
using UnityEngine;

namespace Oblerio
{
    public class TournamentCanvas : MonoBehaviour
    {
        [HideInInspector]
        public Canvas canvas;

        public GameObject RedTeamMessageBox;
        public GameObject BlueTeamMessageBox;
        public GameObject SpecTeamMessageBox;

        public float DistanceToCamera = 20;



        void Start()
        {
            canvas = GetComponent<Canvas>();
            canvas.enabled = false;

            FindObjectOfType<CameraSpawn>().OnSpawn(OnCameraSpawn);
        }

        void OnCameraSpawn(PlayerCamera cam)
        {
            transform.SetParent(cam.Direction, false);

            transform.localPosition = new Vector3(0, 0, DistanceToCamera);
            transform.localRotation = Quaternion.identity;
        }
        
    }
}
