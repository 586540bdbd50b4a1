using System;
using UnityEngine;

namespace Oblerio
{
	/// <summary>
	/// A pickup the player collects by touching it, pooled or placed in the scene. Pickup raises
	/// OnPickuped and takes it out of play; Reset puts it back where it was activated.
	/// </summary>
	public class BasePickup : PoolItem
	{
		public event Action<BasePickup> OnPickuped;
		public event Action<BasePickup> OnReset;

		public string SoundName;

		Vector3 start_position;
		Quaternion start_rotation;

		void Start()
		{
			start_position = transform.position;
			start_rotation = transform.rotation;
		}

		public override void Activate()
		{
			base.Activate();
			start_position = transform.position;
			start_rotation = transform.rotation;
		}

		void OnTriggerEnter(Collider other)
		{
			if (other.CompareTag("Player"))
				ColliderWithPlayer(other.gameObject);
		}

		void OnCollisionEnter(Collision collision)
		{
			if (collision.collider.CompareTag("Player"))
				ColliderWithPlayer(collision.collider.gameObject);
		}

		protected virtual void ColliderWithPlayer(GameObject other)
		{
			SoundManager.Play(SoundName, transform.position);
			Pickup();
		}

		protected void Pickup()
		{
			if (OnPickuped != null)
				OnPickuped(this);

			Release();
		}

		public void Reset()
		{
			transform.position = start_position;
			transform.rotation = start_rotation;

			var body = GetComponent<Rigidbody>();
			if (body != null)
			{
				body.velocity = Vector3.zero;
				body.angularVelocity = Vector3.zero;
			}

			if (OnReset != null)
				OnReset(this);
		}
	}
}
