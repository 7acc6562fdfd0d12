// A plain stand-in for the Unity engine, not Unity: the frame loop that a host runs one frame a
// call, with its time, keys and a little 2D physics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	/// <summary>
	/// Not a Unity class: the host's handle on the loop. One RunFrame is one frame: the keys, Start
	/// of each new enabled behaviour, physics, Update of each enabled behaviour, then coroutines.
	/// </summary>
	public static class Engine
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<(IEnumerator Routine, int frame)> coroutines = new List<(IEnumerator, int)>();
		private static HashSet<(GameObject, GameObject)> contacts = new HashSet<(GameObject, GameObject)>();

		public static void RunFrame(params KeyCode[] held)
		{
			Input.hold(held);
			Time.frameCount++;
			List<MonoBehaviour> Live = new List<MonoBehaviour>();
			foreach (GameObject G in objects.ToArray())
			{
				if (!G.active) continue;
				foreach (Component C in G.components) if (C is MonoBehaviour M && M.awoken) Live.Add(M);
			}
			foreach (MonoBehaviour M in Live)
			{
				if (M.enabled && !M.started)
				{
					M.started = true;
					send(M, "Start");
				}
			}
			physics(Time.deltaTime);
			foreach (MonoBehaviour M in Live) if (M.enabled && M.started) send(M, "Update");
			for (int i = 0; i < coroutines.Count; i++)
			{
				// A coroutine started in this frame waits for the next one.
				if (coroutines[i].frame < Time.frameCount && !coroutines[i].Routine.MoveNext()) coroutines.RemoveAt(i--);
			}
		}

		internal static void wake(Component C)
		{
			if (C is MonoBehaviour M && !M.awoken && C.gameObject.active)
			{
				M.awoken = true;
				send(M, "Awake");
			}
		}

		/// <summary>
		/// Calls a method by name, of any visibility, as Unity calls its messages; nothing happens
		/// when the behaviour has none.
		/// </summary>
		internal static object send(Component C, string name, params object[] args)
		{
			Type[] Types = Array.ConvertAll(args, A => A.GetType());
			for (Type T = C.GetType(); T != null; T = T.BaseType)
			{
				MethodInfo Method = T.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Types, null);
				if (Method == null) continue;
				try
				{
					return Method.Invoke(C, args);
				}
				catch (TargetInvocationException e)
				{
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
			}
			return null;
		}

		/// <summary>
		/// Each body falls by gravity and moves by its velocity; a body that comes down onto the
		/// top of a box without a body stops there and is told of the contact.
		/// </summary>
		private static void physics(float dt)
		{
			HashSet<(GameObject, GameObject)> Touching = new HashSet<(GameObject, GameObject)>();
			foreach (GameObject G in objects.ToArray())
			{
				Rigidbody2D Body = G.GetComponent<Rigidbody2D>();
				if (!G.active || Body == null) continue;
				bool boxed = G.GetComponent<BoxCollider2D>() != null;
				Body.velocity.y -= 9.81f * dt;
				Vector3 p = G.transform.position;
				p.x += Body.velocity.x * dt;
				p.y += Body.velocity.y * dt;
				Vector3 size = G.transform.localScale;
				foreach (GameObject Other in objects)
				{
					if (!boxed || Other.GetComponent<BoxCollider2D>() == null || Other.GetComponent<Rigidbody2D>() != null || !Other.active) continue;
					Vector3 q = Other.transform.position, qsize = Other.transform.localScale;
					float top = q.y + qsize.y / 2;
					if (Math.Abs(p.x - q.x) < (size.x + qsize.x) / 2 && Body.velocity.y <= 0 && p.y > q.y && p.y - size.y / 2 <= top)
					{
						p.y = top + size.y / 2;
						Body.velocity.y = 0;
						Touching.Add((G, Other));
					}
				}
				G.transform.position = p;
			}
			foreach ((GameObject A, GameObject B) in Touching)
			{
				string message = contacts.Contains((A, B)) ? "OnCollisionStay2D" : "OnCollisionEnter2D";
				foreach (Component C in A.components.ToArray()) send(C, message, new Collision2D(B));
				foreach (Component C in B.components.ToArray()) send(C, message, new Collision2D(A));
			}
			contacts = Touching;
		}
	}

	public static class Time
	{
		public static float deltaTime = 1f / 60f;
		public static int frameCount;
	}

	public enum KeyCode
	{
		A,
		D,
		W
	}

	/// <summary>
	/// Answers from the keys that the host holds in this frame and held in the one before.
	/// </summary>
	public static class Input
	{
		private static HashSet<KeyCode> Held = new HashSet<KeyCode>();
		private static HashSet<KeyCode> HeldBefore = new HashSet<KeyCode>();

		internal static void hold(KeyCode[] keys)
		{
			HeldBefore = Held;
			Held = new HashSet<KeyCode>(keys);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return Held.Contains(key) && !HeldBefore.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return !Held.Contains(key) && HeldBefore.Contains(key);
		}
	}

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
	}

	/// <summary>
	/// A box of its object's localScale around its position.
	/// </summary>
	public class BoxCollider2D : Component
	{
	}

	public class Collision2D
	{
		public GameObject gameObject { get; private set; }

		internal Collision2D(GameObject other)
		{
			this.gameObject = other;
		}
	}

	public class PolygonCollider2D : Component
	{
		private Vector2[][] paths = new Vector2[0][];

		public int pathCount
		{
			get { return this.paths.Length; }
			set { Array.Resize(ref this.paths, value); }
		}

		public void SetPath(int index, Vector2[] points)
		{
			this.paths[index] = points;
		}

		public Vector2[] GetPath(int index)
		{
			return this.paths[index];
		}
	}
}
