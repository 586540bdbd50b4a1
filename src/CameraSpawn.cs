/*
 * Picks a camera prefab from Resources by Type, instantiates it at this object's position and
 * rotation, and passes its PlayerCamera to the PrefabSpawner base through Spawned. Auto becomes
 * GearVR when a VR device is present, otherwise Cardboard. Cardboard also creates a Cardboard
 * manager if the scene has none. Other scripts register for the spawned camera through
 * OnCameraSpawn.
 */
using UnityEngine;

namespace Oblerio
{
	public class CameraSpawn : PrefabSpawner<PlayerCamera>
	{
		public enum CameraType { Auto, Standart, Mobile, Rift, Cardboard, GearVR }
		public CameraType Type;

		void Start()
		{
            GameObject target_prefab = null;
            // Removes this object's own Camera component, so only the spawned prefab's camera
            // remains.
            Destroy (GetComponent<Camera> ());

            if (Type == CameraType.Auto) {
                if (UnityEngine.VR.VRDevice.isPresent)
                    Type = CameraType.GearVR;
                else
                    Type = CameraType.Cardboard;
            }

            switch (Type) 
            {
	            case CameraType.Standart:
					target_prefab = (GameObject)Resources.Load ("StandardCamera");
	                break;
	            case CameraType.Mobile:
					target_prefab = (GameObject)Resources.Load ("MobileCamera");
	                break;
	            case CameraType.Rift:
					target_prefab = (GameObject)Resources.Load ("RiftCamera");
	                break;
	            case CameraType.Cardboard:
					target_prefab = (GameObject)Resources.Load ("CardboardCamera");
					// The manager is created only when no Cardboard component exists yet, so a
					// second spawner adds no duplicate.
					if (FindObjectOfType<Cardboard>() == null) {
						var cardboard = Resources.Load ("CardboardCameraManager");
						Instantiate (cardboard);
					}
	                break;
	            case CameraType.GearVR:
					target_prefab = (GameObject)Resources.Load ("GearCamera");
	                break;
	        }
			
			// Spawn
            var cam = Instantiate(target_prefab, transform.position, transform.rotation);
            // Keeps the new camera under the spawner's parent; without a parent it stays at the
            // scene root.
            if (transform.parent != null) {
                cam.transform.SetParent(transform.parent);
            }
            var player = cam.GetComponent<PlayerCamera>();
			Spawned (player);
        }
		
		
		// Subscribe
		
		public static void OnCameraSpawn(System.Action<PlayerCamera> callback) {
			// With no CameraSpawn in the scene, the callback is never registered.
			var spawner = FindObjectOfType<CameraSpawn>();
			if (spawner != null) {
				spawner.OnSpawn (callback);
			}
		}
    }
}
