/*
 * Instantiates the volume settings prefab under this object and reports it through Spawned.
 */
using Oblerio;
using UnityEngine;
using UnityEngine.Audio;

namespace Oblerio
{
    public class SpawnVolumeSettings : PrefabSpawner<GameObject>
    {
        public GameObject Prefab;

        void Start()
        {
            var volume_settings = Instantiate(Prefab);
            // SetParent keeps the world position by default, so the local transform is reset
            // afterwards to sit exactly at this object's origin.
            volume_settings.transform.SetParent(transform);

            volume_settings.transform.localPosition = Vector3.zero;
            volume_settings.transform.localScale = Vector3.one;
            volume_settings.transform.localRotation = Quaternion.identity;

            Spawned(volume_settings);
        }
    }
}
