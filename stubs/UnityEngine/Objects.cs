// A plain stand-in for the Unity engine, not Unity: objects, components and behaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		private bool destroyed;

		/// <summary>
		/// From then on the object compares equal to null, as a destroyed object does in Unity.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (!(obj is null)) obj.destroyed = true;
		}

		public static bool operator ==(Object a, Object b)
		{
			return ReferenceEquals(a is null || a.destroyed ? null : a, b is null || b.destroyed ? null : b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return base.Equals(other);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	public class GameObject : Object
	{
		public string name;
		public string tag = "Untagged";
		public Transform transform;
		internal List<Component> components = new List<Component>();
		internal bool active = true;

		public GameObject(string name)
		{
			this.name = name;
			this.transform = this.AddComponent<Transform>();
			Engine.objects.Add(this);
		}

		/// <summary>
		/// Finds an active object by name, as Unity does.
		/// </summary>
		public static GameObject Find(string name)
		{
			return Engine.objects.Find(G => G.active && G.name == name);
		}

		/// <summary>
		/// An inactive object wakes its behaviours when it is set active, so a host can set their
		/// fields first, as Unity's scene loading does.
		/// </summary>
		public void SetActive(bool value)
		{
			this.active = value;
			if (value) foreach (Component C in this.components.ToArray()) Engine.wake(C);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)this.AddComponent(typeof(T));
		}

		/// <summary>
		/// Adds the components that RequireComponent names first, then runs Awake at once when the
		/// object is active.
		/// </summary>
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent R in type.GetCustomAttributes<RequireComponent>(true))
			{
				if (this.GetComponent(R.requiredComponent) == null) this.AddComponent(R.requiredComponent);
			}
			Component C = (Component)Activator.CreateInstance(type, true);
			C.gameObject = this;
			this.components.Add(C);
			Engine.wake(C);
			return C;
		}

		public T GetComponent<T>()
		{
			return (T)(object)this.GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			return this.components.Find(C => type.IsInstanceOfType(C));
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform
		{
			get { return this.gameObject.transform; }
		}

		public T GetComponent<T>()
		{
			return this.gameObject.GetComponent<T>();
		}
	}

	public class Transform : Component
	{
		public Vector3 position;
		public Vector3 localScale = new Vector3(1, 1, 1);
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;

		/// <summary>
		/// Runs the named method at once to its first yield; the engine resumes it once a frame
		/// after Update, whether or not this behaviour is enabled.
		/// </summary>
		public void StartCoroutine(string methodName)
		{
			IEnumerator Routine = (IEnumerator)Engine.send(this, methodName);
			if (Routine.MoveNext()) Engine.coroutines.Add((Routine, Time.frameCount));
		}
	}

	public class Camera : Behaviour
	{
		/// <summary>
		/// The first enabled camera on an active object tagged "MainCamera".
		/// </summary>
		public static Camera main
		{
			get
			{
				foreach (GameObject G in Engine.objects)
				{
					Camera C = G.GetComponent<Camera>();
					if (G.active && G.tag == "MainCamera" && C != null && C.enabled) return C;
				}
				return null;
			}
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public Type requiredComponent;

		public RequireComponent(Type requiredComponent)
		{
			this.requiredComponent = requiredComponent;
		}
	}
}
