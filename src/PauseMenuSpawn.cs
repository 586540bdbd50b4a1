/*
 * Creates one copy of Prefab at the scene root as soon as this object wakes.
 */
using UnityEngine;

namespace Oblerio
{
    public class PauseMenuSpawn : MonoBehaviour
    {
        public GameObject Prefab;

        void Awake()
        {
            Instantiate(Prefab);
        }
    }
}
