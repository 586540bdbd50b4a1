/*
 * Filters input every frame for the mouse and two gamepad triggers. MouseInput reads raw mouse
 * axes scaled to a 60 fps frame and keeps a sliding buffer of recent moves. It averages them with
 * geometrically falling weights into InputVector and can also give a speed-based acceleration
 * rate. GamepadInput tracks two trigger axes and remaps them from -1..1 to 0..1 once each has
 * reported a nonzero value. Gamepad.Awake must run before Gamepad.Update, because it creates the
 * axes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Oblerio
{
	/// <summary>
	/// <para>Smoothly creates inputs from mouse movements. Weight and Steps modify the amount of smoothing </para>
	/// </summary>
	public class SmoothMouse : MonoBehaviour
	{
		public MouseInput Mouse;
		public GamepadInput Gamepad;

		void Awake()
		{
			Gamepad.Awake();
		}

		void Update()
		{
			Mouse.Update();
			Gamepad.Update();
		}

		[Serializable]
		public class MouseInput
		{
			[HideInInspector]
			public Vector2 InputVector = Vector2.zero;
			[HideInInspector]
			public float AccelerationRate;
			public bool Acceleration;

			private Vector2 m_Move = Vector2.zero;
			private List<Vector2> m_SmoothBuffer = new List<Vector2>();

			public Vector2 Sensitivity = new Vector2(5.0f, 5.0f);
			public int SmoothSteps = 10;
			public float SmoothWeight = 0.5f;
			public float AccelerationThreshold = 0.4f;

			public void Update()
			{
				// Frame length relative to 1/60 s: a 1/60 s frame gives 1 and a 1/30 s frame gives
				// 2. Raw deltas are multiplied by it.
				var scale = Time.unscaledDeltaTime * 60.0f;

				// Update values from device input
				this.m_Move.x = Input.GetAxisRaw("Mouse X") * scale;
				this.m_Move.y = Input.GetAxisRaw("Mouse Y") * scale;

				// Clamp variables to ensure thay are appropriate
				this.SmoothSteps = Mathf.Clamp(this.SmoothSteps, 1, 20);
				this.SmoothWeight = Mathf.Clamp01(this.SmoothWeight);

				// Update the smoothing buffer
				while (this.m_SmoothBuffer.Count > this.SmoothSteps)
					this.m_SmoothBuffer.RemoveAt(0);
				this.m_SmoothBuffer.Add(this.m_Move);

				// Calculate the smoothed input based on the smoothing buffer
				var weight = 1.0f;
				var target = Vector2.zero;
				var totalWeight = 0.0f;
				// The loop stops at i > 0, so the oldest entry is never weighted. The newest move
				// gets weight 1, and each older one is multiplied by SmoothWeight / scale. With
				// weight 0.5 at scale 1 and moves a, b, c (newest first), the result is (a + 0.5b
				// + 0.25c) / 1.75.
				for (int i = this.m_SmoothBuffer.Count - 1; i > 0; i--)
				{
					target += this.m_SmoothBuffer[i] * weight;
					totalWeight += 1.0f * weight;
					weight *= this.SmoothWeight / scale;
				}

				// Normalize the input ready for use
				totalWeight = Mathf.Max(1.0f, totalWeight);
				this.InputVector = target / totalWeight;

				this.InputVector = NaNSafe.Vector2(this.InputVector);

				this.AccelerationRate = 0.0f;

				var x = Mathf.Abs(this.InputVector.x);
				var y = Mathf.Abs(this.InputVector.y);
				if (this.Acceleration)
				{
					// Magnitude of the smoothed move per 60 fps frame; values at or below
					// AccelerationThreshold are set to 0.
					this.AccelerationRate = Mathf.Sqrt(x * x + y * y) / scale;
					this.AccelerationRate = (this.AccelerationRate <= this.AccelerationThreshold) ? 0.0f : this.AccelerationRate;
				}
			}
		}

		[Serializable]
		public class GamepadInput
		{
			[HideInInspector]
			public Axis L2_Axis;
			[HideInInspector]
			public Axis R2_Axis;

			public string L2_Axis_Name = "GamePad L2 Axis";
			public string R2_Axis_Name = "GamePad R2 Axis";

			public void Awake()
			{
				L2_Axis = new Axis(L2_Axis_Name);
				R2_Axis = new Axis(R2_Axis_Name);
			}

			public void Update()
			{
				// Axes whose names are not configured are skipped and keep Value 0.
				if (L2_Axis.defined)
					L2_Axis.Update();
				if (R2_Axis.defined)
					R2_Axis.Update();
			}

			public class Axis
			{
				public string name;
				public float Value;
				public bool defined;
				public bool inited;

				public Axis(string name)
				{
					this.name = name;
					try
					{
						// Reading an axis that is not set up in the input settings throws, so only
						// a successful read marks the axis as defined.
						Input.GetAxisRaw(name);
						this.defined = true;
					}
					catch (Exception e)
					{ }
				}

				public void Update()
				{
					// Value stays 0 until the axis first reads nonzero. After that, -1..1 maps to
					// 0..1: -1 gives 0, 0 gives 0.5 and 1 gives 1.
					if (!inited)
						inited = Input.GetAxis(name) != 0f;
					else
						Value = (Input.GetAxis(name) + 1f) / 2f;
				}
			}
		}
	}
}
