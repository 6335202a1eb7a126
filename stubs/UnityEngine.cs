// Stand-in for the Unity engine, which can't run here: only the members that the scripts call and what a host needs
// to build a scene and run frames. Plain values, no physics and no rendering; the host sets what the physics engine would report.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum KeyCode { A, D, S, W, Space, UpArrow, DownArrow, LeftArrow, RightArrow, LeftShift, LeftControl }
	public enum RuntimePlatform { WindowsEditor, Android }

	public static class Application { public static RuntimePlatform platform; }
	/// <summary>
	/// deltaTime is a fixed 0.02 here, and time advances only inside Engine.Run, whereas in Unity
	/// both come from the real frame clock.
	/// </summary>
	public static class Time { public static float time; public static float deltaTime = 0.02f; }

	public static class Input
	{
		public static HashSet<KeyCode> keys = new HashSet<KeyCode>();
		internal static HashSet<KeyCode> before = new HashSet<KeyCode>();
		public static Vector3 acceleration;
		public static bool GetKey(KeyCode key) { return keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return keys.Contains(key) && !before.Contains(key); }
		/// <summary>
		/// Only "Jump" is mapped, to Space, and other names give false, whereas Unity throws for a
		/// button not set up in the Input Manager.
		/// </summary>
		public static bool GetButton(string name) { return name == "Jump" && GetKey(KeyCode.Space); }
		/// <summary>
		/// Axes jump straight to -1, 0 or 1, and any name but "Horizontal" reads as vertical,
		/// whereas Unity smooths keyboard axes over time and throws for an unknown axis.
		/// </summary>
		public static float GetAxis(string name)
		{
			if (name == "Horizontal") return Axis(KeyCode.RightArrow, KeyCode.D) - Axis(KeyCode.LeftArrow, KeyCode.A);
			return Axis(KeyCode.UpArrow, KeyCode.W) - Axis(KeyCode.DownArrow, KeyCode.S);
		}
		static float Axis(KeyCode a, KeyCode b) { return GetKey(a) || GetKey(b) ? 1 : 0; }
	}

	public static class PlayerPrefs
	{
		internal static Dictionary<string, float> saved = new Dictionary<string, float>();
		public static float GetFloat(string key) { return saved.TryGetValue(key, out float v) ? v : 0; }
		public static void SetFloat(string key, float value) { saved[key] = value; }
	}

	// The host's side: the scene's objects and the frames that Unity would run.
	public static class Engine
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<(IEnumerator routine, float due)> routines = new List<(IEnumerator, float)>();

		public static void Reset()
		{
			objects.Clear(); behaviours.Clear(); routines.Clear(); Input.keys.Clear(); Input.before.Clear(); PlayerPrefs.saved.Clear(); GUI.screen.Clear();
			Input.acceleration = new Vector3(); Application.platform = RuntimePlatform.WindowsEditor; Time.time = 0; GUI.matrix = Matrix4x4.identity;
		}

		public static void Run(int steps)
		{
			for (int i = 0; i < steps; i++)
			{
				foreach (var b in behaviours.ToArray())
					if (!b.started)
					{
						b.started = true;
						if (Call(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
					}
				Each("FixedUpdate");
				Each("Update");
				foreach (var r in routines.ToArray())
					if (r.due <= Time.time) { routines.Remove(r); Resume(r.routine); }
				Each("OnGUI");
				Time.time += Time.deltaTime;
				Input.before = new HashSet<KeyCode>(Input.keys);
			}
		}

		static void Each(string message) { foreach (var b in behaviours.ToArray()) Call(b, message); }

		internal static object Call(object target, string message, params object[] args)
		{
			var method = target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			// A missing method or a wrong argument count is skipped silently, so SendMessage with
			// no receiver does nothing here, while Unity's default SendMessage logs an error.
			if (method == null || method.GetParameters().Length != args.Length) return null;
			try { return method.Invoke(target, args); }
			catch (TargetInvocationException e) { Log(e.InnerException); return null; }
		}

		internal static void Resume(IEnumerator routine)
		{
			try
			{
				if (routine.MoveNext()) routines.Add((routine, Time.time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
			}
			catch (Exception e) { Log(e); }
		}

		static void Log(Exception e) { Console.Error.WriteLine($"{e.GetType().Name}: {e.Message} ({e.TargetSite?.DeclaringType?.Name}.{e.TargetSite?.Name})"); }
	}

	public class WaitForSeconds
	{
		public float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class GameObject
	{
		public string name;
		public string tag = "Untagged";
		public Transform transform;
		internal List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.objects.Add(this);
		}

		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T { gameObject = this };
			components.Add(component);
			if (component is MonoBehaviour behaviour) Engine.behaviours.Add(behaviour);
			return component;
		}

		public T GetComponent<T>() where T : class
		{
			foreach (var c in components) if (c is T found) return found;
			return null;
		}

		public void SendMessage(string methodName, object value)
		{
			foreach (var c in components.ToArray()) Engine.Call(c, methodName, value);
		}

		/// <summary>
		/// A tag with no object, or one never defined, gives null here; Unity throws for an
		/// undefined tag.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) { return Engine.objects.Find(o => o.tag == tag); }
	}

	public class Component
	{
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
	}

	public class MonoBehaviour : Component
	{
		internal bool started;
		public void StartCoroutine(IEnumerator routine) { Engine.Resume(routine); }
		public static void print(object message) { Console.WriteLine(message); }
	}

	public class Transform : Component
	{
		Transform parentTransform;
		readonly List<Transform> children = new List<Transform>();
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;

		public Transform parent
		{
			get { return parentTransform; }
			// Setting parent neither removes the child from its old parent's list nor links
			// positions, so moving a parent here leaves its children where they are, unlike Unity.
			set { parentTransform = value; value.children.Add(this); }
		}

		public Transform Find(string path)
		{
			Transform t = this;
			foreach (var name in path.Split('/'))
				if ((t = t.children.Find(c => c.gameObject.name == name)) == null) return null;
			return t;
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value.x, value.y, value.z); } }
		/// <summary>
		/// Same as eulerAngles here, ignoring the parent, while Unity's local angles are relative
		/// to the parent.
		/// </summary>
		public Vector3 localEulerAngles { get { return eulerAngles; } set { eulerAngles = value; } }
		public void Rotate(float x, float y, float z) { rotation = rotation * Quaternion.Euler(x, y, z); }
		public Vector3 InverseTransformDirection(Vector3 direction) { return new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w) * direction; }

		public void LookAt(Transform target)
		{
			Vector3 d = target.position - position;
			float deg = 180 / MathF.PI;
			rotation = Quaternion.Euler(-MathF.Atan2(d.y, MathF.Sqrt(d.x * d.x + d.z * d.z)) * deg, MathF.Atan2(d.x, d.z) * deg, 0);
		}
	}

	public class Rigidbody : Component { public Vector3 velocity, centerOfMass; }
	public class AudioSource : Component { public float volume = 1, pitch = 1; }
	public class ParticleSystem : Component { public int emitted; public void Emit(int count) { emitted += count; } }
	public class TrailRenderer : Component { public Material material; }
	public class Collider : Component { }

	public struct WheelHit { public Collider collider; public float forwardSlip, sidewaysSlip; }
	public struct WheelFrictionCurve { public float stiffness; }

	public class WheelCollider : Collider
	{
		public float rpm, radius, motorTorque, brakeTorque, steerAngle;
		public WheelFrictionCurve forwardFriction, sidewaysFriction;
		public WheelHit hit;
		public bool GetGroundHit(out WheelHit groundHit) { groundHit = hit; return hit.collider != null; }
		/// <summary>
		/// Gives the collider's own transform, while Unity's pose includes suspension travel,
		/// steering and wheel spin.
		/// </summary>
		public void GetWorldPose(out Vector3 pos, out Quaternion quat) { pos = transform.position; quat = transform.rotation; }
	}

	public class Material
	{
		/// <summary>
		/// color is kept apart from the named colours here, while in Unity it is the same value as
		/// the "_Color" property.
		/// </summary>
		public Color color;
		readonly Dictionary<string, Color> named = new Dictionary<string, Color>();
		public void SetColor(string name, Color value) { named[name] = value; }
		public Color GetColor(string name) { return named.TryGetValue(name, out Color c) ? c : new Color(); }
	}

	public class Texture2D
	{
		public int width, height;
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public static class GUI
	{
		public static Matrix4x4 matrix = Matrix4x4.identity;
		public static List<(Texture2D texture, Rect rect, Matrix4x4 matrix)> screen = new List<(Texture2D, Rect, Matrix4x4)>();
		public static void DrawTexture(Rect position, Texture2D image) { screen.Add((image, position, matrix)); }
	}

	public static class GUIUtility
	{
		public static void RotateAroundPivot(float angle, Vector2 pivot)
		{
			float c = MathF.Cos(angle * MathF.PI / 180), s = MathF.Sin(angle * MathF.PI / 180);
			var turn = new Matrix4x4 { m00 = c, m01 = -s, m03 = pivot.x - c * pivot.x + s * pivot.y, m10 = s, m11 = c, m13 = pivot.y - s * pivot.x - c * pivot.y };
			GUI.matrix = turn * GUI.matrix;
		}
	}

	// Only the plane part that GUI uses: x' = m00 x + m01 y + m03, y' = m10 x + m11 y + m13.
	public struct Matrix4x4
	{
		public float m00, m01, m03, m10, m11, m13;
		public static Matrix4x4 identity { get { return new Matrix4x4 { m00 = 1, m11 = 1 }; } }
		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			return new Matrix4x4 {
				m00 = a.m00 * b.m00 + a.m01 * b.m10, m01 = a.m00 * b.m01 + a.m01 * b.m11, m03 = a.m00 * b.m03 + a.m01 * b.m13 + a.m03,
				m10 = a.m10 * b.m00 + a.m11 * b.m10, m11 = a.m10 * b.m01 + a.m11 * b.m11, m13 = a.m10 * b.m03 + a.m11 * b.m13 + a.m13 };
		}
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
		public float magnitude { get { return MathF.Sqrt(x * x + y * y + z * z); } }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public override string ToString() { return $"({x:0.##}, {y:0.##}, {z:0.##})"; }
	}

	public struct Quaternion
	{
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

		// Unity's order: z first, then x, then y.
		public static Quaternion Euler(float x, float y, float z)
		{
			float h = MathF.PI / 360;
			var qx = new Quaternion(MathF.Sin(x * h), 0, 0, MathF.Cos(x * h));
			var qy = new Quaternion(0, MathF.Sin(y * h), 0, MathF.Cos(y * h));
			var qz = new Quaternion(0, 0, MathF.Sin(z * h), MathF.Cos(z * h));
			return qy * qx * qz;
		}

		public Vector3 eulerAngles
		{
			get
			{
				float deg = 180 / MathF.PI;
				float ex = MathF.Asin(Math.Clamp(2 * (w * x - y * z), -1, 1)) * deg;
				float ey = MathF.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y)) * deg;
				float ez = MathF.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z)) * deg;
				return new Vector3((ex + 360) % 360, (ey + 360) % 360, (ez + 360) % 360);
			}
		}

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
				a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			var u = new Vector3(q.x, q.y, q.z);
			var t = Cross(u, v) * 2;
			return v + t * q.w + Cross(u, t);
		}

		static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color Lerp(Color a, Color b, float t)
		{
			t = Mathf.Clamp(t, 0, 1);
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}
	}

	public static class Mathf
	{
		public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp(t, 0, 1); }
		public static float LerpAngle(float a, float b, float t)
		{
			float delta = ((b - a) % 360 + 360) % 360;
			if (delta > 180) delta -= 360;
			return a + delta * Clamp(t, 0, 1);
		}
		public static float Abs(float f) { return Math.Abs(f); }
		public static float Round(float f) { return MathF.Round(f); }
	}
}
