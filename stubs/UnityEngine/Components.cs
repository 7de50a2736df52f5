// Stands in for the engine's built-in components (renderers, 2D colliders, camera, animator, audio source, canvas).
// Plain stand-ins: they hold their values and answer from them; nothing is drawn or heard.
using System;

namespace UnityEngine
{
	/// <summary>
	/// A renderer. Its world bounds come from the transform's position and scale around a local box
	/// (a unit quad, or a sprite's size for a SpriteRenderer); rotation is ignored.
	/// </summary>
	public class Renderer : Component
	{
		private Material _sharedMaterial;

		public bool enabled { get; set; } = true;

		public int sortingLayerID { get; set; }

		public int sortingOrder { get; set; }

		/// <summary>
		/// The renderer's material; a blank one is made on first use. There is no asset sharing here,
		/// so it is the same material as sharedMaterial.
		/// </summary>
		public Material sharedMaterial
		{
			get
			{
				if (_sharedMaterial == null)
					_sharedMaterial = new Material();
				return _sharedMaterial;
			}
		}

		public Material material
		{
			get { return sharedMaterial; }
		}

		/// <summary>World-space bounds: the local box scaled by lossyScale and moved to the position.</summary>
		public Bounds bounds
		{
			get
			{
				Bounds local = localBounds;
				Vector3 scale = transform.lossyScale;
				Vector3 position = transform.position;
				Vector3 center = new Vector3(position.x + local.center.x * scale.x, position.y + local.center.y * scale.y, position.z + local.center.z * scale.z);
				Vector3 size = new Vector3(Math.Abs(local.size.x * scale.x), Math.Abs(local.size.y * scale.y), Math.Abs(local.size.z * scale.z));
				return new Bounds(center, size);
			}
		}

		/// <summary>The box in the object's own space: a unit quad.</summary>
		internal virtual Bounds localBounds
		{
			get { return new Bounds(Vector3.zero, new Vector3(1, 1, 0)); }
		}
	}

	/// <summary>Draws a sprite (here: holds it, with its tint).</summary>
	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }

		public Color color { get; set; } = Color.white;

		/// <summary>The sprite's own bounds, or an empty box when there is no sprite.</summary>
		internal override Bounds localBounds
		{
			get { return sprite != null ? sprite.bounds : new Bounds(Vector3.zero, Vector3.zero); }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	/// <summary>
	/// A 2D collider. With no shape set it is a 100 x 100 box around its object, scaled by the
	/// transform's lossyScale. A disabled collider, or one on an inactive object, holds no point.
	/// </summary>
	public class Collider2D : Behaviour
	{
		/// <summary>The size a collider has when none was set.</summary>
		internal static readonly Vector2 DEFAULT_SIZE = new Vector2(100, 100);

		/// <summary>The collider's box in world space.</summary>
		public virtual Bounds bounds
		{
			get { return WorldBox(Vector2.zero, DEFAULT_SIZE); }
		}

		/// <summary>Whether the world point lies inside the collider (edges included).</summary>
		public bool OverlapPoint(Vector2 point)
		{
			if (!enabled || !gameObject.activeInHierarchy)
				return false;
			return Holds(point);
		}

		/// <summary>Tests the point against the shape; here, against the world box.</summary>
		internal virtual bool Holds(Vector2 point)
		{
			Bounds box = bounds;
			return point.x >= box.min.x && point.x <= box.max.x && point.y >= box.min.y && point.y <= box.max.y;
		}

		/// <summary>A box of the given local offset and size, scaled by lossyScale and moved to the position.</summary>
		internal Bounds WorldBox(Vector2 offset, Vector2 size)
		{
			Vector3 scale = transform.lossyScale;
			Vector3 position = transform.position;
			Vector3 center = new Vector3(position.x + offset.x * scale.x, position.y + offset.y * scale.y, position.z);
			return new Bounds(center, new Vector3(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y), 0));
		}
	}

	/// <summary>A box collider: size and offset in the object's own space (100 x 100 at no offset by default).</summary>
	public sealed class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = DEFAULT_SIZE;

		public Vector2 offset { get; set; }

		/// <summary>Unity 4 name of offset.</summary>
		public Vector2 center
		{
			get { return offset; }
			set { offset = value; }
		}

		public override Bounds bounds
		{
			get { return WorldBox(offset, size); }
		}
	}

	/// <summary>
	/// A polygon collider: the points are in the object's own space. With no points set it is the
	/// default 100 x 100 box.
	/// </summary>
	public sealed class PolygonCollider2D : Collider2D
	{
		public Vector2[] points { get; set; }

		public override Bounds bounds
		{
			get
			{
				if (points == null || points.Length == 0)
					return base.bounds;
				Vector3 min = transform.TransformPoint(points[0]);
				Vector3 max = min;
				for (int i = 1; i < points.Length; i++)
				{
					Vector3 p = transform.TransformPoint(points[i]);
					min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), min.z);
					max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), max.z);
				}
				return new Bounds(new Vector3((min.x + max.x) / 2, (min.y + max.y) / 2, min.z), new Vector3(max.x - min.x, max.y - min.y, 0));
			}
		}

		/// <summary>Even-odd test of the point, taken into the object's space, against the polygon.</summary>
		internal override bool Holds(Vector2 point)
		{
			if (points == null || points.Length == 0)
				return base.Holds(point);
			Vector3 local = transform.InverseTransformPoint(new Vector3(point.x, point.y, transform.position.z));
			bool inside = false;
			for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
			{
				Vector2 a = points[i];
				Vector2 b = points[j];
				if ((a.y > local.y) != (b.y > local.y) && local.x < (b.x - a.x) * (local.y - a.y) / (b.y - a.y) + a.x)
					inside = !inside;
			}
			return inside;
		}
	}

	/// <summary>
	/// The camera. The screen is fixed (Screen.width x Screen.height); the camera is orthographic with
	/// world (0,0) at the screen centre and, at orthographicSize = half the screen height, one unit a
	/// pixel, moved by the camera's own position. z is kept as given.
	/// </summary>
	public class Camera : Behaviour
	{
		private static Camera _main;

		/// <summary>The scene's camera: an object "Main Camera", made on first use and kept across scene loads.</summary>
		public static Camera main
		{
			get
			{
				if (_main == null)
				{
					GameObject cameraObject = new GameObject("Main Camera");
					Object.DontDestroyOnLoad(cameraObject);
					_main = cameraObject.AddComponent<Camera>();
				}
				return _main;
			}
		}

		/// <summary>Half the screen height in world units.</summary>
		public float orthographicSize { get; } = Screen.height / 2f;

		/// <summary>World units per screen pixel.</summary>
		private float UnitsPerPixel
		{
			get { return orthographicSize * 2f / Screen.height; }
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector3 cameraPosition = transform.position;
			return new Vector3((position.x - Screen.width / 2f) * UnitsPerPixel + cameraPosition.x,
			                   (position.y - Screen.height / 2f) * UnitsPerPixel + cameraPosition.y,
			                   position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 cameraPosition = transform.position;
			return new Vector3((position.x - cameraPosition.x) / UnitsPerPixel + Screen.width / 2f,
			                   (position.y - cameraPosition.y) / UnitsPerPixel + Screen.height / 2f,
			                   position.z);
		}
	}

	/// <summary>
	/// An animator without clips. Play records the state; its normalizedTime runs from 0 to 1 over a
	/// nominal half second of Time.time and holds at 1. No animation events fire.
	/// </summary>
	public sealed class Animator : Behaviour
	{
		/// <summary>The nominal length in seconds of every state.</summary>
		internal const float STATE_LENGTH = 0.5f;

		private string _currentState = "";
		private float _stateStartTime = Time.time;

		/// <summary>The state last played ("" before any), for the host and the tests.</summary>
		public string currentState
		{
			get { return _currentState; }
		}

		/// <summary>
		/// Plays the state from normalizedTime. Without a time the state starts at 0, or carries on
		/// if it is already the current state.
		/// </summary>
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			if (float.IsNegativeInfinity(normalizedTime))
			{
				if (stateName == _currentState)
					return;
				normalizedTime = 0;
			}
			_currentState = stateName;
			_stateStartTime = Time.time - normalizedTime * STATE_LENGTH;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			float normalizedTime = (Time.time - _stateStartTime) / STATE_LENGTH;
			return new AnimatorStateInfo(Math.Clamp(normalizedTime, 0f, 1f));
		}
	}

	/// <summary>How far an animator is through its state.</summary>
	public struct AnimatorStateInfo
	{
		private readonly float _normalizedTime;

		internal AnimatorStateInfo(float normalizedTime)
		{
			_normalizedTime = normalizedTime;
		}

		/// <summary>0 at the state's start, 1 at its end (and after).</summary>
		public float normalizedTime
		{
			get { return _normalizedTime; }
		}
	}

	/// <summary>
	/// An audio source. Nothing is heard; after Play it counts as playing until its clip's length has
	/// passed on Time.time (a looping clip plays until stopped; a clip of length 0 is done at once).
	/// </summary>
	public sealed class AudioSource : Behaviour
	{
		private bool _playing;
		private float _playStartTime;

		public AudioClip clip { get; set; }

		public bool loop { get; set; }

		public float volume { get; set; } = 1;

		public bool mute { get; set; }

		public bool isPlaying
		{
			get
			{
				if (!_playing || clip == null || clip.length <= 0)
					return false;
				return loop || Time.time - _playStartTime < clip.length;
			}
		}

		/// <summary>Plays the clip from its start.</summary>
		public void Play()
		{
			_playing = true;
			_playStartTime = Time.time;
		}

		public void Stop()
		{
			_playing = false;
		}
	}

	/// <summary>A UI canvas: holds its sorting order.</summary>
	public sealed class Canvas : Behaviour
	{
		public int sortingOrder { get; set; }
	}
}
