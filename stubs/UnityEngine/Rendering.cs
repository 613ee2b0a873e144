// Stand-in for the Unity engine: renderers, sprites, the animator, particles, colliders and cameras.
// Nothing is drawn: each keeps the state that the game sets and reads (the sprite, its colour and
// bounds, the animation state); the animator plays its clips' events over time.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// A blank placeholder sprite of the given name; its size is one tile unless a view says otherwise.
	/// </summary>
	public class Sprite : Object
	{
		private static readonly Dictionary<string, Sprite> sPlaceholders = new Dictionary<string, Sprite>();
		public static Vector3 placeholderSize = new Vector3(1, 1, 0);

		public Vector3 size = placeholderSize;

		public static Sprite Placeholder(string name)
		{
			Sprite sprite;
			if (!sPlaceholders.TryGetValue(name, out sprite))
			{
				sprite = new Sprite { name = name };
				sPlaceholders[name] = sprite;
			}
			return sprite;
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public string sortingLayerName = "Default";
		public int sortingOrder;

		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;

		public override Bounds bounds
		{
			get
			{
				if (sprite == null) return base.bounds;
				Vector3 s = Vector3.Scale(sprite.size, transform.lossyScale);
				return new Bounds(transform.position, new Vector3(Math.Abs(s.x), Math.Abs(s.y), float.PositiveInfinity));
			}
		}
	}

	public class ParticleSystemRenderer : Renderer
	{
	}

	public class ParticleSystem : Component
	{
		public float startSpeed = 1f;
		public float startSize = 1f;
		public int maxParticles = 1000;
		public float emissionRate = 10f;

		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Emit(int count) { }
		public void Simulate(float t) { }
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class BoxCollider : Collider
	{
	}

	/// <summary>
	/// Plays a state by name. The clips are content that this stand-in does not hold: a view gives the
	/// animation events as "StatePrefix:seconds:Method" (e.g. "Startup_:1.0:OnStartupFinished"); each
	/// clip lasts until its last event and loops, and each event is sent to this object's scripts.
	/// </summary>
	public class Animator : Behaviour
	{
		public float speed = 1f;
		public List<string> events = new List<string>();

		private float mClipTime;

		public string currentState { get; private set; }

		public void Play(string stateName)
		{
			currentState = stateName;
			mClipTime = 0f;
			FireEvents(-1f, 0f);
		}

		internal void Advance(float delta)
		{
			if (currentState == null || !enabled || !gameObject.activeInHierarchy) return;
			float length = ClipLength();
			if (length <= 0f) return;
			float from = mClipTime;
			mClipTime += delta * speed;
			string state = currentState;
			FireEvents(from, Math.Min(mClipTime, length));
			if (state == currentState && mClipTime >= length)
			{
				mClipTime -= length;
				FireEvents(-1f, mClipTime);
			}
		}

		private float ClipLength()
		{
			float length = 0f;
			foreach (string e in events)
			{
				string[] parts = e.Split(':');
				if (currentState.StartsWith(parts[0], StringComparison.Ordinal))
				{
					length = Math.Max(length, float.Parse(parts[1], CultureInfo.InvariantCulture));
				}
			}
			return length;
		}

		private void FireEvents(float from, float to)
		{
			string state = currentState;
			foreach (string e in events.ToArray())
			{
				string[] parts = e.Split(':');
				float at = float.Parse(parts[1], CultureInfo.InvariantCulture);
				if (state.StartsWith(parts[0], StringComparison.Ordinal) && at > from && at <= to && state == currentState)
				{
					SendMessage(parts[2], null, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}

	/// <summary>
	/// An orthographic camera over the screen: orthographicSize is half the height it sees.
	/// </summary>
	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;

		public static Camera main
		{
			get
			{
				foreach (GameObject go in Engine.AllActiveObjects())
				{
					Camera c = go.GetComponent<Camera>();
					if (c != null && c.enabled && go.tag == "MainCamera") return c;
				}
				return null;
			}
		}

		private float Aspect { get { return (float)Screen.width / Screen.height; } }

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3(
				(p.x - c.x) / (orthographicSize * Aspect) * Screen.width / 2f + Screen.width / 2f,
				(p.y - c.y) / orthographicSize * Screen.height / 2f + Screen.height / 2f,
				p.z - c.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3(
				(p.x - Screen.width / 2f) / (Screen.width / 2f) * orthographicSize * Aspect + c.x,
				(p.y - Screen.height / 2f) / (Screen.height / 2f) * orthographicSize + c.y,
				p.z + c.z);
		}
	}
}
