/*
 * Shows this Image and its child Text only while a connected joystick's name contains MOGA or
 * Moga. The check repeats every two seconds from enable to disable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio { 
	
	public class MogaHint : MonoBehaviour
	{
		// coroutine references
		private Coroutine coroutine;

		void OnEnable()
		{
			coroutine = StartCoroutine(WaitMoga());
		}

		void OnDisable()
		{
			StopCoroutine(coroutine);
		}


		IEnumerator WaitMoga()
		{
			Image image = GetComponent<Image>();
			Text text = GetComponentInChildren<Text>();
			WaitForSeconds wait = new WaitForSeconds(2);

			while (enabled)
			{
				bool show = false;
				string[] joys = Input.GetJoystickNames();
				foreach (string joy in joys)
				{
					// The search is case-sensitive, so only these two spellings match; one
					// matching pad among several is enough.
					if (joy.IndexOf("MOGA") >= 0 ||
					    joy.IndexOf("Moga") >= 0)
					{
						show = true;
					}
				}

				image.enabled = show;
				text.enabled = show;

				yield return wait;
			}
		}
	}
}
