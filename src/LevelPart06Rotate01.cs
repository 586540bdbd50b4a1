/*
 * Spins the object about its own Z axis at Speed degrees per second, so the default of 5 takes 72
 * seconds per full turn.
 */
using UnityEngine;

namespace Oblerio
{
    public class LevelPart06Rotate01 : MonoBehaviour
    {
        [SerializeField] private float Speed = 5f;
        void Update()
        {
            transform.Rotate(new Vector3(0, 0, Time.deltaTime * Speed));
        }
    }
}
