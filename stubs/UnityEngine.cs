// Stand-in for the Unity engine that hosts the map mod: only the members the mod and its host call.
// Objects live in memory and nothing is drawn; Engine.Step plays one frame of the player loop.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Equality here is an exact field comparison; Unity's Vector3 == also treats nearly equal
	/// vectors as equal.
	/// </summary>
	public record struct Vector3(float x, float y, float z)
	{
		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 one => new Vector3(1, 1, 1);
		public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
		public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
	}

	public record struct Vector3Int(int x, int y, int z)
	{
		public static Vector3Int zero => new Vector3Int(0, 0, 0);

		public static Vector3Int operator +(Vector3Int a, Vector3Int b) => new Vector3Int(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3Int operator *(Vector3Int a, int d) => new Vector3Int(a.x * d, a.y * d, a.z * d);
		public static implicit operator Vector3(Vector3Int v) => new Vector3(v.x, v.y, v.z);
		public override string ToString() => $"({x}, {y}, {z})";
	}

	public class Object
	{
		internal bool destroyed;
		private string objectName;

		public virtual string name { get => objectName; set => objectName = value; }

		// A destroyed object compares equal to null, as in the engine.
		public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object other) => base.Equals(other);
		public override int GetHashCode() => base.GetHashCode();
		private static bool Alive(Object o) => !(o is null) && !o.destroyed;

		public static T Instantiate<T>(T original) where T : Object => (T)original.Clone();

		/// <summary>
		/// Destruction happens at once here, children and components included; Unity delays it
		/// until after the current Update loop.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (obj == null) return;
			obj.destroyed = true;
			obj.OnDestroyed();
		}

		internal virtual Object Clone() => throw new NotSupportedException("Only GameObjects are cloned here.");
		internal virtual void OnDestroyed() { }
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }

		internal override void OnDestroyed() => gameObject.components.Remove(this);
	}

	public class MonoBehaviour : Component
	{
		internal static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
		internal bool started;

		public MonoBehaviour(IntPtr ptr) { }

		/// <summary>Calls the engine message (Awake, Start, Update, OnDestroy) where the class has it.</summary>
		internal void Send(string message)
		{
			GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);
		}

		internal override void OnDestroyed()
		{
			base.OnDestroyed();
			live.Remove(this);
			Send("OnDestroy");
		}
	}

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();

		public Transform transform { get; }

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			all.Add(this);
		}

		public static GameObject Find(string name) => all.FirstOrDefault(g => g.name == name);

		public T AddComponent<T>() where T : Component
		{
			var component = (T)Activator.CreateInstance(typeof(T), IntPtr.Zero);
			component.gameObject = this;
			components.Add(component);
			if (component is MonoBehaviour behaviour)
			{
				MonoBehaviour.live.Add(behaviour);
				behaviour.Send("Awake");
			}
			return component;
		}

		public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

		/// <summary>
		/// Copies only the name, position and scale, with no components, children or parent;
		/// Unity's Instantiate copies components and children too.
		/// </summary>
		internal override Object Clone()
		{
			var copy = new GameObject(name + "(Clone)");
			copy.transform.position = transform.position;
			copy.transform.localScale = transform.localScale;
			return copy;
		}

		internal override void OnDestroyed()
		{
			foreach (var child in transform.children.ToList()) Destroy(child.gameObject);
			foreach (var component in components.ToList()) Destroy(component);
			transform.parent = null;
			all.Remove(this);
		}
	}

	/// <summary>Position and scale only; nothing here rotates.</summary>
	public sealed class Transform : Component
	{
		private Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; } = Vector3.one;
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];

		/// <summary>Setting the parent keeps the world position, so a child then follows its parent.</summary>
		public Transform parent
		{
			get => parentTransform;
			set
			{
				var world = position;
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
				position = world;
			}
		}

		public Vector3 position
		{
			get => parent == null ? localPosition : parent.TransformPoint(localPosition);
			set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
		}

		public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));

		public Vector3 TransformPoint(Vector3 point)
		{
			var inParent = localPosition + Vector3.Scale(localScale, point);
			return parent == null ? inParent : parent.TransformPoint(inParent);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			var inParent = (parent == null ? point : parent.InverseTransformPoint(point)) - localPosition;
			return new Vector3(inParent.x / localScale.x, inParent.y / localScale.y, inParent.z / localScale.z);
		}
	}

	public static class Physics
	{
		public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
	}

	public class Texture : Object
	{
		public int width { get; internal set; }
		public int height { get; internal set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class Material : Object
	{
		private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		public Texture mainTexture
		{
			get => textures.GetValueOrDefault("_MainTex");
			set => textures["_MainTex"] = value;
		}

		public string[] GetTexturePropertyNames() => textures.Keys.ToArray();
	}

	public static class ImageConversion
	{
		private static readonly byte[] pngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

		/// <summary>Takes the picture's size from a PNG's header; other data is refused.</summary>
		public static bool LoadImage(Texture2D tex, byte[] data)
		{
			// Only the size is read, and JPG data gives false; Unity's LoadImage also decodes JPG
			// data and the pixels.
			if (data.Length < 24 || !data.AsSpan(0, 8).SequenceEqual(pngSignature)) return false;
			tex.width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
			tex.height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
			return true;
		}
	}

	public static class Debug
	{
		/// <summary>
		/// Writes to the console, which the map tests capture; Unity's Debug.Log writes to Unity's
		/// own log.
		/// </summary>
		public static void Log(object message) => Console.WriteLine(message);
	}

	/// <summary>
	/// The player loop, which the host drives: coroutines and tweens resume from the last frame,
	/// new components get Start, then every started component gets Update.
	/// </summary>
	public static class Engine
	{
		/// <summary>
		/// Each frame lasts exactly a sixtieth of a second here, while Unity measures
		/// Time.deltaTime each frame.
		/// </summary>
		public const float deltaTime = 1f / 60;

		public static void Step()
		{
			// Coroutines resume before Start and Update here; in Unity, a coroutine that yielded
			// null resumes after that frame's Update calls.
			MelonLoader.MelonCoroutines.Step();
			Jevil.Tweening.ScaleTween.Step();
			var behaviours = MonoBehaviour.live.ToList();
			foreach (var behaviour in behaviours.Where(b => !b.started))
			{
				behaviour.started = true;
				behaviour.Send("Start");
			}
			foreach (var behaviour in behaviours.Where(b => b != null)) behaviour.Send("Update");
		}

		/// <summary>Destroys every object and stops every coroutine and tween, as quitting the game would.</summary>
		public static void Reset()
		{
			foreach (var gameObject in GameObject.all.ToList()) Object.Destroy(gameObject);
			MelonLoader.MelonCoroutines.running.Clear();
			Jevil.Tweening.ScaleTween.running.Clear();
		}
	}
}
