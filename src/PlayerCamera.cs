/*
 * Base class for the player cameras. Start reads the child Camera's near-plane extents into Width
 * and Height, and UpdateClipPlanePoints turns them into four corners around a position.
 */
using UnityEngine;
using System.Collections;

namespace Oblerio
{
	public abstract class PlayerCamera : MonoBehaviour
	{
		public Transform Direction;
		public Transform Position;
		public Transform Aim;
	    
		[HideInInspector]
		public AlignCameraSettings Settings;
		[HideInInspector]
		public float NearClipPlane;
		[HideInInspector]
		public float Height;
		[HideInInspector]
		public float Width;
		[HideInInspector]
		public Vector3[] ClipPlanePoints = new Vector3[4];

		protected virtual IEnumerator Start()
		{
			ReadCamParams ();
	        yield return null;
		}

		protected void ReadCamParams()
		{
			Settings = GetComponent<AlignCameraSettings> ();
			var cam = GetComponentInChildren<Camera> ();

			// The near-plane half-height is near × tan(fov/2). For example, fov 60 and near 0.3
			// give about 0.173.
			var v = (cam.fieldOfView/2) * Mathf.Deg2Rad;
			Height = cam.nearClipPlane * Mathf.Tan(v);
			Width = (cam.aspect * Height);

			NearClipPlane = cam.nearClipPlane;

			// UpdateClipPlanePoints uses Width and Height as half-extents, so this scaling
			// enlarges the rectangle.
			Width *= 2.0f;
			Height *= 1.4f;
		}

		public void UpdateClipPlanePoints(Vector3 pos)
		{
			// The corners are stored as bottom-right, bottom-left, top-right, top-left.
			// ReadCamParams must have run first.
			var bottom_right = pos + Direction.right * Width - Direction.up * Height;
			ClipPlanePoints[0] = bottom_right;

			var bottom_left = bottom_right + Direction.right * -(Width * 2.0f);
			ClipPlanePoints[1] = bottom_left;

			var top_right = bottom_right + Direction.up * (Height * 2.0f);
			ClipPlanePoints[2] = top_right;

			var top_left = top_right + Direction.right * -(Width * 2.0f);
			ClipPlanePoints[3] = top_left;
			for ( int i = 0; i < 4; i++ )
			{
				for ( int j = 0; j < 4; j ++ )
					Debug.DrawLine(ClipPlanePoints[i], ClipPlanePoints[j]);
			}
		}

		public virtual void EnableInput ()
		{
		}

		public virtual void DisableInput ()
		{
		}
	}
}
