/*
 * Base class for gaze-driven menu buttons. Focus and Unfocus fade the Image colour and slide the
 * button between a rest position and a zoomed position over half a second, then call hooks that
 * subclasses override. Click only calls OnClick. Start must run before any transition, since it
 * caches the Image and both positions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio
{ 
	public class MenuButton : MonoBehaviour {

		public Color InFocusColor = Color.white;
		public Color OutFocusColor = Color.grey;
		/// <summary>
		/// When true, focus moves the button 150 units back along its forward axis; when false, the
		/// rest and zoomed positions are the same.
		/// </summary>
		public bool ZoomInFocus = true;
		public bool AlignToMe = true;

		// coroutine references
		protected Coroutine colorChangeCoroutine;
		protected Coroutine zoomCoroutine;

		protected Image image;
		protected Vector3 out_focus_pos;
		protected Vector3 in_focus_pos;


		/// <summary>
		/// The aligning camera reads these to decide where to stand; subclasses may override them.
		/// </summary>
		public virtual Vector3 AlignPosition { get { return transform.position; } }
		public virtual Vector3 AlignDirection { get { return transform.forward; } }


		protected virtual void Start()
		{
			image = GetComponent<Image>();
			image.color = OutFocusColor;

			out_focus_pos = transform.localPosition;
			// Both positions are fixed here, taken from the local pose at Start.
			in_focus_pos = ZoomInFocus ? transform.localPosition + transform.forward * -150 : transform.localPosition;

			OnStart();
		}


		protected virtual void OnStart()
		{
		}



		protected virtual void OnFocus()
		{
		}

		protected virtual void OnUnfocus()
		{
		}


		public virtual void Focus()
		{
			// Running transitions are stopped first, so two fades never fight over the same colour
			// or position.
			if (colorChangeCoroutine != null)
			{
				StopCoroutine(colorChangeCoroutine);
			}

			if (zoomCoroutine != null)
			{
				StopCoroutine(zoomCoroutine);
			}

			colorChangeCoroutine = StartCoroutine(fade_color(OutFocusColor, InFocusColor));
			zoomCoroutine = StartCoroutine(zoom(in_focus_pos));

			OnFocus();
		}


		public virtual void Unfocus()
		{
			if (colorChangeCoroutine != null)
			{
				StopCoroutine(colorChangeCoroutine);
			}

			if (zoomCoroutine != null)
			{
				StopCoroutine(zoomCoroutine);
			}

			// Coroutines cannot start on an inactive object, so a hidden or disabled button snaps
			// straight to its unfocused look.
			if (isActiveAndEnabled)
			{
				colorChangeCoroutine = StartCoroutine(fade_color(InFocusColor, OutFocusColor));
				zoomCoroutine = StartCoroutine(zoom(out_focus_pos));
			}
			else
			{
				image.color = OutFocusColor;
				transform.localPosition = out_focus_pos;
			}

			OnUnfocus();
		}

		
		IEnumerator fade_color(Color from, Color to)
		{
			float i = 0;

			// i grows by twice the unscaled frame time, so a transition takes about 0.5 s
			// regardless of timeScale.
			while (i < 1)
			{
				image.color = Color.Lerp(from, to, i);
				yield return null;
				i += Time.unscaledDeltaTime * 2;
			}
		}

		IEnumerator zoom(Vector3 to_pos)
		{
			// Zoom starts from the current position, so reversing a half-done zoom continues
			// smoothly, whereas fade_color restarts from the colour it is given.
			Vector3 from_pos = transform.localPosition;
			float i = 0;

			while (i < 1)
			{
				transform.localPosition = Vector3.Lerp(from_pos, to_pos, i);
				yield return null;
				i += Time.unscaledDeltaTime * 2;
			}
		}



		protected virtual void OnClick()
		{
		}


		public void Click()
		{
			OnClick();
		}


		protected void SetText(string name, string value)
		{
			// Looks up a direct child by name; a missing child or a child without Text is ignored.
			Transform child = transform.FindChild(name);
			if (child != null)
			{
				Text txt = child.GetComponent<Text>();
				if (txt != null)
				{
					txt.text = value;
				}
			}
		}

		protected void EnableElement(string name, bool enable)
		{
			Transform child = transform.FindChild(name);
			if (child != null)
			{
				child.gameObject.SetActive(enable);
			}
		}
	}
}
