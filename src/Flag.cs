/*
 * Drives the flag object in a match. A "Player"-tagged collider entering its trigger turns off the
 * flag's collider and raises OnPickup. Attach then makes the flag trail behind a transform, Drop
 * leaves it at a point with its collider on again, and Restore returns it to base. Each state
 * change also sets State and the audio pitch.
 */
using UnityEngine;
using System;
using System.Collections;

namespace Oblerio
{
	public class Flag : NetworkComponent
	{
		public event Action<Collider> OnPickup;

		[System.Serializable]
		public class SoundSettings
		{
			public AudioSource Source;
			public float BasePitch;
			public float MovePitch;
			public float DropPitch;
		}

		[HideInInspector]
		public Transform FollowPlayer;

		public Vector3 FollowScale;
		public Vector3 FollowOffset;
		public float FollowSpeed;
		public TrailRenderer Trail;
		public SoundSettings Sound;

		[HideInInspector]
		public TheFlagState State;
		
		[HideInInspector]
		public Collider collider;
		/// <summary>
		/// Trail length cached in Start, so CutTheTrail can put it back after shortening it to
		/// zero.
		/// </summary>
		float trail_time;

		void Start()
		{
			trail_time = Trail.time;
			Trail.enabled = false;
			collider = GetComponent<Collider>();
			Sound.Source.pitch = Sound.BasePitch;
		}

		void Update()
		{
			if(FollowPlayer != null)
			{
				// The offset is turned into the follower's local space, so it rotates and scales
				// with the player. A FollowOffset of (0,2,-1) stays above and behind the player
				// whichever way it faces.
				var offset_pos = FollowPlayer.TransformVector(FollowOffset);
				// Eases toward the target instead of snapping. With FollowSpeed 10 at 60 fps, each
				// frame closes about a sixth of the remaining gap.
				transform.position = Vector3.Lerp(transform.position, FollowPlayer.position + offset_pos, Time.deltaTime * FollowSpeed);
			}
		}

		/// <summary>
		/// The collider is not touched here, so it stays off from the pickup until Drop enables it.
		/// </summary>
		public void Attach(Transform follow)
		{
			FollowPlayer = follow;
			transform.localScale = FollowScale;
			Trail.enabled = true;
			State = TheFlagState.Moving;
			Sound.Source.pitch = Sound.MovePitch;
		}

		public void Restore()
		{
			FollowPlayer = null;
			transform.localScale = Vector3.one;
			State = TheFlagState.Base;

			Sound.Source.pitch = Sound.BasePitch;

			// Setting the scale and position alone would leave a trail streak to the base, so the
			// trail is erased first.
			StartCoroutine(CutTheTrail());
		}

		public void Drop(Vector3 pos)
		{
			FollowPlayer = null;
			collider.enabled = true;
			transform.position = pos;
			Sound.Source.pitch = Sound.DropPitch;

			State = TheFlagState.Droped;
		}

		void OnTriggerEnter(Collider other)
		{
			if(!other.CompareTag("Player"))
				return;

			// Turned off before the event so the same flag cannot be picked up again while it is
			// carried.
			collider.enabled = false;
			OnPickup(other);
		}

		IEnumerator CutTheTrail()
		{
			// A zero time clears the trail's points. Waiting 0.1 s lets that take effect before
			// the length is restored and the trail hidden.
			Trail.time = 0f;
			yield return new WaitForSeconds(0.1f);
			Trail.time = trail_time;
			Trail.enabled = false;
		}
	}
}
