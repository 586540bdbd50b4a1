/*
 * Instantiates CardboardHeadPrefab at this object's position and rotation, first creating
 * CardboardManagerPrefab when the scene has no Cardboard component.
 */
using UnityEngine;

namespace Oblerio
{
	public class CameraSpawn2 : PrefabSpawner<PlayerCamera>
	{
		public enum CameraType { Auto, Standart, Mobile, Rift, Cardboard, GearVR }
		public CameraType Type;

		public GameObject StandartPrefab;
		public GameObject MobilePrefab;
		public GameObject RiftPrefab;
		public GameObject VivePrefab;
		public GameObject GearVrPrefab;
		public GameObject CardboardHeadPrefab;

		public GameObject CardboardManagerPrefab;

		void Start()
		{
			GameObject target_prefab = CardboardHeadPrefab;

			// This check keeps one Cardboard manager when several spawners run.
			if (FindObjectOfType<Cardboard>() == null) {
				Instantiate (CardboardManagerPrefab);
			}

			// Spawn
			var cam = Instantiate(target_prefab, transform.position, transform.rotation);
		}
	}
}
