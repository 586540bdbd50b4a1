/*
 * Lets the local player watch remote players. Activate hides the aim and follows one remote player
 * by enabling that body's AlignSpectatorCamera. The click action cycles through Players, and the
 * back action ends spectating and runs the stored callback once. Spawns and disconnects of remote
 * players move the view when the current target goes or none is set.
 */
using UnityEngine;
using System;

namespace Oblerio
{
	public class SpectateManager : MonoBehaviour
	{
		PlayerInputAction change_player_action;
		PlayerInputAction back_action;
		PlayersManager players;
		int player_index;
		AlignSpectatorCamera aligner;
		Action DisableCallback;
		PlayerCamera camera;

		void Awake()
		{
			players = GetComponent<PlayersManager>();
			players.OnRemomePlayerSpawn += Players_OnRemomePlayerSpawn;
			players.OnRemomePlayerDisconnect += Players_OnRemomePlayerDisconnect;
			// Activate uses this camera, so the camera must have spawned before spectating starts.
			FindObjectOfType<CameraSpawn>().OnSpawn(OnCameraSpawn);
		}

		void Start()
		{
			Debug.Log("[Spectate] Start ()");
			change_player_action = PlayerInput.GetAction("Click");
			back_action = PlayerInput.GetAction("Back");
		}

		void OnCameraSpawn(PlayerCamera cam)
		{
			camera = cam;
		}

		public void Activate(Action DisableCallback)
		{
			Debug.Log("[Spectate] Activate ()");
			enabled = true;
			camera.Aim.gameObject.SetActive(false);
			// Stored so Deactivate can run it once and then clear it.
			this.DisableCallback = DisableCallback;
			ChangePlayer();
		}

		void Deactivate()
		{
			Debug.Log("[Spectate] Deactivate ()");
			enabled = false;
			camera.Aim.gameObject.SetActive(true);
			if(aligner != null)
			{
				aligner.enabled = false;
				aligner = null;
			}
			if(DisableCallback != null)
			{
				DisableCallback();
				DisableCallback = null;
			}
		}

		void Update()
		{
			if(change_player_action.WasPressed)
				ChangePlayer();

			if(back_action.WasPressed)
				Deactivate();
		}

		void ChangePlayer()
		{
			if(aligner != null)
			{
				aligner.enabled = false;
				aligner = null;
			}

			// The index moves before it is used, so each call advances. With 3 players, index 2
			// becomes 3 and wraps to 0. With no players, it wraps to 0, GetPlayer returns null,
			// and nothing is followed.
			player_index++;

			if(player_index >= players.Players.Count)
				player_index = 0;
			Debug.Log("[Spectate] ChangePlayer: players count - " + players.Players.Count);

			var p = players.Players.GetPlayer(player_index);
			if(p != null)
			{
				aligner = p.PlayerBody.GetComponent<AlignSpectatorCamera>();
				aligner.enabled = true;
				Debug.Log("[Spectate] Selected player: " + p.Name);
			}
			else
			{
				Debug.Log("[Spectate] ChangePlayer: player == null");
			}
		}

		void Players_OnRemomePlayerSpawn(PlayerInfo player)
		{
			Debug.Log("[Spectate] OnRemomePlayerSpawn: " + (aligner == null));
			// Only when spectating with no target, so a new arrival never takes the view from the
			// current target.
			if(enabled && aligner == null)
			{
				ChangePlayer();
			}
		}

		void Players_OnRemomePlayerDisconnect(PlayerInfo player)
		{
			var a = player.PlayerBody.GetComponent<AlignSpectatorCamera>();
			// Only the disconnect of the followed player moves the view. PlayersManager has
			// already removed that player from the list.
			if(a == aligner)
			{
				ChangePlayer();
			}
		}
	}
}
