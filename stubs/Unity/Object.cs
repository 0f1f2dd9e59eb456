// Stand-in for the Unity engine (UnityEngine): objects with fake null, GameObjects, components, behaviours and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Engine objects that compare equal to null once destroyed, GameObjects that hold components
	/// and a Transform and add themselves to Engine.objects when built, and behaviours whose
	/// enabling and coroutines are handed to Engine.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	public class Object
	{
		static int nextId;
		int id = ++nextId;
		string objName = "";
		internal bool destroyed;

		public virtual string name { get { return objName; } set { objName = value; } }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override bool Equals(object o) { return base.Equals(o); }
		public override int GetHashCode() { return id; }

		internal static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
		// A destroyed object equals null and is false.
		public static bool operator ==(Object a, Object b)
		{
			bool an = !Alive(a), bn = !Alive(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return Alive(o); }

		internal Object CloneBare() { Object o = (Object)MemberwiseClone(); o.id = ++nextId; return o; }

		public static void Destroy(Object obj) { Engine.QueueDestroy(obj); }
		public static void DestroyObject(Object obj) { Engine.QueueDestroy(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// Unity only keeps a root GameObject and warns about any other; this stub keeps the
			// root of whatever object it is given.
			if (Alive(go)) go.transform.root.gameObject.keep = true;
		}
		public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original, null, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Engine.Clone(original, position, rotation); }
		// Components on objects active in the scene (kept ones too); assets are not searched.
		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (GameObject go in Engine.objects)
			{
				if (!go.hierActive || go.destroyed) continue;
				if (go is T g) return g;
				foreach (Component c in go.components) if (c is T t && !c.destroyed) return t;
			}
			return null;
		}
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (GameObject go in Engine.objects)
			{
				if (!go.hierActive || go.destroyed) continue;
				if (go is T g) list.Add(g);
				foreach (Component c in go.components) if (c is T t && !c.destroyed) list.Add(t);
			}
			return list.ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>(3);
		internal bool activeSelfFlag = true, hierActive, isAsset, keep, destroying;
		readonly Transform tf;

		public GameObject() : this("New Game Object", true) { }
		public GameObject(string name) : this(name, true) { }
		internal GameObject(string name, bool active)
		{
			this.name = name;
			tf = new Transform();
			Engine.Attach(this, tf);
			hierActive = active;
			Engine.objects.Add(this);
		}

		public Transform transform { get { return tf; } }
		public bool activeSelf { get { return activeSelfFlag; } }
		public bool activeInHierarchy { get { return hierActive; } }
		public void SetActive(bool value)
		{
			if (activeSelfFlag == value || destroyed) return;
			activeSelfFlag = value;
			Engine.Refresh(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			Engine.Attach(this, c);
			if (hierActive) Engine.Activate(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components) if (c is T t && !c.destroyed) return t;
			return default(T);
		}
		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in components) if (c is T t && !c.destroyed) list.Add(t);
			return list.ToArray();
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> list = new List<T>();
			Collect(this, list, includeInactive);
			return list.ToArray();
		}
		static void Collect<T>(GameObject go, List<T> list, bool includeInactive)
		{
			if (!includeInactive && !go.hierActive) return;
			foreach (Component c in go.components) if (c is T t && !c.destroyed) list.Add(t);
			foreach (Transform child in go.tf.children) Collect(child.gameObject, list, includeInactive);
		}
		/// <summary>
		/// The stub also searches inactive parents, while Unity's GetComponentInParent skips
		/// inactive GameObjects by default.
		/// </summary>
		public T GetComponentInParent<T>()
		{
			for (Transform t = tf; t != null; t = t.parentT)
			{
				T c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}

		public void SendMessage(string methodName) { Engine.SendMessage(this, methodName, null, false); }
		public void SendMessage(string methodName, object value) { Engine.SendMessage(this, methodName, value, true); }
	}

	public class Component : Object
	{
		internal GameObject go;
		internal bool awake;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
		public void SendMessage(string methodName) { go.SendMessage(methodName); }

		// Engine hooks for Awake, OnEnable, OnDisable and OnDestroy.
		internal virtual void EngineAwake() { }
		internal virtual void EngineEnable() { }
		internal virtual void EngineDisable() { }
		internal virtual void EngineDestroy() { }
	}

	public class Behaviour : Component
	{
		internal bool enabledFlag = true, enabledState;
		/// <summary>
		/// The property can only be set here; Unity's enabled can also be read.
		/// </summary>
		public bool enabled
		{
			set
			{
				if (enabledFlag == value) return;
				enabledFlag = value;
				if (go != null && go.hierActive && awake && !destroyed)
				{
					if (value) Engine.Activate(this);
					else Engine.Deactivate(this, false);
				}
			}
		}
		public bool isActiveAndEnabled { get { return enabledFlag && !destroyed && go.hierActive; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal Engine.TypeInfo info;
		internal bool started;
		internal List<Coroutine> routines;

		internal override void EngineAwake() { Engine.Call(this, info.awake); }
		internal override void EngineEnable() { Engine.Call(this, info.onEnable); }
		internal override void EngineDisable() { Engine.Call(this, info.onDisable); }
		internal override void EngineDestroy() { Engine.Call(this, info.onDestroy); }

		// The first step runs at once; then the engine resumes it each frame after Update.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!go.hierActive || destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { routine = routine, owner = this };
			(routines ??= new List<Coroutine>()).Add(c);
			Engine.coroutines.Add(c);
			Engine.Advance(c);
			return c;
		}
		public void StopCoroutine(Coroutine routine)
		{
			routine.done = true;
			routines.Remove(routine);
		}
		public void StopAllCoroutines()
		{
			if (routines == null) return;
			foreach (Coroutine c in routines) c.done = true;
			routines.Clear();
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal Coroutine parent, waitFor;
		internal bool done;
		internal int frame;
		internal double time;
	}

	public class ScriptableObject : Object { }

	public class TextAsset : Object
	{
		readonly string content;
		public TextAsset(string text) { content = text; }
		public string text { get { return content; } }
	}
}
