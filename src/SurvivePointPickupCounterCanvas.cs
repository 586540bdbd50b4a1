/*
 * Two UI helpers. SurviveMissionStart waits for the first pickup on the AmmoPickupSpawner on the
 * same object, then unsubscribes, activates its listed objects and deactivates itself.
 * SurvivePointPickupCounterCanvas shows collected/total text. Below the total, each update flashes
 * its image in PickColor for 0.17 s; once the total is reached, it sets CompleteColor.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;



namespace Oblerio {
	public class SurviveMissionStart : MonoBehaviour {

		public GameObject[] ActivateGameObjects;

		void Start () {

			AmmoPickupSpawner pickups = GetComponent<AmmoPickupSpawner>();
			pickups.OnPickuped += HandleOnPickuped;
		}

		void HandleOnPickuped (AmmoPickupSpawner spawner) {

			// Unsubscribing first makes the activation run only once, even if more pickups follow.
			spawner.OnPickuped -= HandleOnPickuped;
			foreach (var go in ActivateGameObjects) {
				if (go != null) {
					go.SetActive(true);
				}
			}
			gameObject.SetActive(false);
		}
	}

	public class SurvivePointPickupCounterCanvas : MonoBehaviour {

		private SurviveGameSession session;
		public Text text;
		public Image image;

		public Color BaseColor;
		public Color PickColor;
		public Color CompleteColor;

		private int count;

		private Coroutine coroutine;

		void Awake () {
			// Awake replaces any Inspector-assigned text and image with the first ones found in
			// children.
			text = GetComponentInChildren<Text>();
			image = GetComponentInChildren<Image>();
		}

		public void UpdateCounter (int collected, int total) {

			text.text = collected.ToString() + "/" + total.ToString();

			if (collected < total) {
				// A flash already running is not restarted, so rapid updates produce a single 0.17
				// s flash.
				if (coroutine == null) {
					coroutine = StartCoroutine(pick());
				}
			}
			else {
				// This stops any pending flash so it cannot set BaseColor back after CompleteColor
				// is applied.
				StopAllCoroutines();
				image.color = CompleteColor;
			}
		}

		void OnDisable () {
			// A flash stopped by disabling never clears its own handle.
			coroutine = null;
		}

		IEnumerator pick () {
			
			image.color = PickColor;

			yield return new WaitForSeconds(0.17f);

			image.color = BaseColor;
			coroutine = null;
		}
	}
}
