/*
 * Pins the object's world rotation to the one it had at Start, every frame, so rotation inherited
 * from a parent never shows.
 */
using Oblerio;
using UnityEngine;


namespace Oblerio
{
    public class LevelPart06Rotate02 : MonoBehaviour
    {
        private Quaternion init_rot;
        
        void Start()
        {
            init_rot = transform.rotation;
        }

        void Update()
        {
            transform.rotation = init_rot;
        }
    }
}
