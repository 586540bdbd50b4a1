// Stand-in for Unity's audio, rendering, camera, animator and UI components (UnityEngine, UnityEngine.UI,
// UnityEngine.Audio): nothing is drawn or heard, each keeps the plain state the scripts set and read back.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		internal float seconds;

		internal AudioClip(string name, float seconds)
		{
			this.name = name;
			this.seconds = seconds;
		}

		AudioClip() { }

		public float length { get { return seconds; } }
	}

	public sealed class AudioSource : Behaviour
	{
		internal bool loop;
		internal float playing_until = -1;
		internal int plays;

		public AudioClip clip { get; set; }
		public float pitch { get; set; } = 1;

		public bool isPlaying
		{
			get { return loop ? playing_until >= 0 : Time.unscaledTime < playing_until; }
		}

		public void Play()
		{
			plays++;
			playing_until = Time.unscaledTime + (clip == null ? 0 : clip.length);
		}

		public void PlayOneShot(AudioClip clip)
		{
			plays++;
			if (clip != null) playing_until = System.Math.Max(playing_until, Time.unscaledTime + clip.length);
		}

		public void Stop()
		{
			playing_until = -1;
		}
	}

	public sealed class Animator : Behaviour
	{
		internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();

		/// <summary>
		/// Any name is stored; Unity instead logs a warning when the controller has no parameter of
		/// that name.
		/// </summary>
		public void SetFloat(string name, float value)
		{
			floats[name] = value;
		}
	}

	public sealed class Camera : Behaviour
	{
		public float aspect { get; set; } = 16f / 9f;
		public float fieldOfView { get; set; } = 60;
		public float nearClipPlane { get; set; } = 0.3f;
	}

	public sealed class Light : Behaviour { }

	public sealed class Canvas : Behaviour { }

	public class Texture : Object { }

	public sealed class Mesh : Object { }

	public class Material : Object
	{
		internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();

		public Color color { get; set; } = new Color(1, 1, 1, 1);
		public Texture mainTexture { get; set; }
		public Vector2 mainTextureOffset { get; set; }

		public void SetFloat(string name, float value)
		{
			floats[name] = value;
		}
	}

	public class Renderer : Component
	{
		Material shared, own;
		internal bool enabled_self = true;

		public bool enabled
		{
			get { return enabled_self; }
			set { enabled_self = value; }
		}

		public Material sharedMaterial
		{
			get { return own ?? shared; }
			set { shared = value; own = null; }
		}

		/// <summary>As in Unity, the first read makes this renderer's own copy of the shared material.</summary>
		public Material material
		{
			get
			{
				if (own == null) own = shared == null ? new Material() : Object.Instantiate(shared);
				return own;
			}
			set { own = value; }
		}

		/// <summary>The world box around the unit cube taken for the mesh, as Unity bounds a turned or scaled mesh.</summary>
		public Bounds bounds
		{
			get
			{
				Vector3 x = transform.TransformVector(new Vector3(1, 0, 0)), y = transform.TransformVector(new Vector3(0, 1, 0)), z = transform.TransformVector(new Vector3(0, 0, 1));
				return new Bounds(transform.position, new Vector3(System.Math.Abs(x.x) + System.Math.Abs(y.x) + System.Math.Abs(z.x),
					System.Math.Abs(x.y) + System.Math.Abs(y.y) + System.Math.Abs(z.y), System.Math.Abs(x.z) + System.Math.Abs(y.z) + System.Math.Abs(z.z)));
			}
		}
	}

	public sealed class MeshRenderer : Renderer { }

	public sealed class ParticleRenderer : Renderer { }

	public sealed class LineRenderer : Renderer
	{
		internal Vector3[] positions = new Vector3[2];
		internal float start_width = 1, end_width = 1;

		public void SetPosition(int index, Vector3 position)
		{
			positions[index] = position;
		}

		public void SetWidth(float start, float end)
		{
			start_width = start;
			end_width = end;
		}
	}

	public sealed class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5;
	}

	public sealed class ParticleSystem : Component
	{
		internal bool playing;

		public float duration { get; set; } = 5;
		public float startLifetime { get; set; } = 5;

		public void Play()
		{
			playing = true;
		}

		public void Stop()
		{
			playing = false;
		}
	}
}

namespace UnityEngine.Audio
{
	public sealed class AudioMixer : Object
	{
		internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();

		/// <summary>
		/// Any name is stored and true is always returned, unlike Unity, which returns false for a
		/// name the mixer does not expose.
		/// </summary>
		public bool SetFloat(string name, float value)
		{
			floats[name] = value;
			return true;
		}
	}
}

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color { get; set; } = new Color(1, 1, 1, 1);

		public Canvas canvas
		{
			get { return GetComponentInParent<Canvas>(); }
		}
	}

	public class Image : Graphic
	{
		float fill = 1;

		/// <summary>Kept within 0..1, as in Unity.</summary>
		public float fillAmount
		{
			get { return fill; }
			set { fill = Mathf.Clamp01(value); }
		}
	}

	public class Text : Graphic
	{
		public string text { get; set; } = "";
	}
}
