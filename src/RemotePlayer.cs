/*
 * Represents another player's body on this client. Shots from this client that hit it are
 * forwarded to the server, and hit messages show a marker. Respawn messages move it and reactivate
 * it. Each frame, its name label is turned to face the local camera once that camera has spawned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio
{
	public class RemotePlayer : Player, IHitHandler
	{
		public PlayerInfo PlayerInfo;
		public Text NameText;
		public Transform NameCanvasRoot;

		PlayerHitMarker hit_marker;
		Transform PlayerCameraTransform;
		RemotePlayerMove move;

		void Start()
		{
			hit_marker = GetComponent<PlayerHitMarker>();
			move = GetComponent<RemotePlayerMove>();

			net.AddMessageHandler(NetworkMessageType.PlayerRespawn, OnPlayerRespawn);
			net.AddMessageHandler(NetworkMessageType.ApplyHit, OnApplyHit);

			// The camera may spawn after this object, so its transform is taken through a
			// callback. Update skips the label until then.
			FindObjectOfType<CameraSpawn>().OnSpawn(OnPlayerCameraSpawn);
		}

		void OnPlayerCameraSpawn(PlayerCamera cam)
		{
			PlayerCameraTransform = cam.Direction;
		}

		void Update()
		{
			if(PlayerCameraTransform != null)
			{
				// Passing the camera's up vector keeps the label level with the view, so it does
				// not roll.
				NameCanvasRoot.LookAt(PlayerCameraTransform.position, PlayerCameraTransform.rotation * Vector3.up);
			}
		}

		public bool ApplyHit(int source_id, HitSourceType source_type, Vector3 source, Vector3 direction, Vector3 point, int amount)
		{
			// Only player shots are forwarded, and true is never returned, whichever path runs.
			if(source_type != HitSourceType.PlayerShoot)
				return false;

			// The server receives the source id, type, source, direction, hit point and amount, in
			// that order.
			var message = net.InitWriter(NetworkMessageType.ApplyHit);
			message.Write(source_id);
			message.Write((int)source_type);
			message.Write(source);
			message.Write(direction);
			message.Write(point);
			message.Write(amount);
			net.SendReliable(message.AsArray());

			hit_marker.Hit();
			return false;
		}

		void OnPlayerRespawn(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
		{
			transform.position = reader.ReadVector3();
			// Resetting both interpolation samples to the new position keeps the body from sliding
			// over from where it died.
			move.RemoteCurrent.position = transform.position;
			move.RemotePrev.position = transform.position;
			gameObject.SetActive(true);
		}

		void OnApplyHit(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
		{
			hit_marker.Hit();
		}
	}
}
