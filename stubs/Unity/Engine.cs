// Stand-in for the Unity engine (UnityEngine): the host-facing Engine (frame loop, object life, Instantiate, messages, scenes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static class Engine
	{
		public static float FrameTime = 1f / 30f;
		public static event Action OnReset;

		internal static readonly List<GameObject> objects = new List<GameObject>();   // every live object outside the assets
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>(); // those with Start or Update
		internal static readonly List<Animator> animators = new List<Animator>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<GameObject> assets = new List<GameObject>();
		static readonly List<Object> destroyQueue = new List<Object>();
		static readonly List<KeyValuePair<int, Action>> scheduled = new List<KeyValuePair<int, Action>>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
		internal static string pendingScene;
		internal static double time;
		internal static float timeScale = 1f;
		internal static int frameCount;
		static bool dirty;
		static readonly Predicate<GameObject> deadObject = o => o.destroyed;
		static readonly Predicate<MonoBehaviour> deadBehaviour = b => b.destroyed;
		static readonly Predicate<Animator> deadAnimator = a => a.destroyed;
		static readonly Predicate<Coroutine> doneRoutine = c => c.done;

		// ---- host API ----

		public static void Reset()
		{
			foreach (GameObject go in objects) Kill(go, false);
			foreach (GameObject go in assets) Kill(go, false);
			foreach (Object o in resources.Values) o.destroyed = true;
			foreach (Coroutine c in coroutines) c.done = true;
			objects.Clear(); assets.Clear(); behaviours.Clear(); animators.Clear(); coroutines.Clear();
			destroyQueue.Clear(); scheduled.Clear(); scenes.Clear(); resources.Clear();
			Resources.Clear();
			pendingScene = null;
			time = 0; timeScale = 1f; frameCount = 0;
			Input.Release();
			PlayerPrefs.Drop();
			Social.Active = null;
			OnReset?.Invoke();
		}

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }
		internal static bool HasScene(string name) { return scenes.ContainsKey(name); }
		public static void RegisterResource(string path, Object asset) { resources[path] = asset; }

		// Turns a built (inactive) tree into an asset: out of the scene, never woken, root active so copies start active.
		public static GameObject MakePrefab(GameObject go)
		{
			go.transform.SetParent(null, false);
			MarkAsset(go);
			go.activeSelfFlag = true;
			objects.RemoveAll(deadOrAsset);
			assets.Add(go);
			return go;
		}
		static readonly Predicate<GameObject> deadOrAsset = o => o.destroyed || o.isAsset;
		static void MarkAsset(GameObject go)
		{
			go.isAsset = true;
			Refresh(go);
			foreach (Transform c in go.transform.children) MarkAsset(c.gameObject);
		}

		public static void SetMouse(bool pressed, Vector3 position) { Input.Set(pressed, position); }

		// Runs the callback in the scheduled-callback phase of a later frame (the next Step).
		public static void Schedule(Action callback) { scheduled.Add(new KeyValuePair<int, Action>(frameCount + 1, callback)); }

		public static void Run(float seconds)
		{
			int frames = (int)Math.Ceiling(seconds / FrameTime - 1e-4);
			for (int i = 0; i < frames; i++) Step();
		}

		public static void Step()
		{
			Input.BeginFrame();
			// Each step adds a fixed FrameTime scaled by timeScale, while Unity measures real
			// elapsed time per frame.
			time += FrameTime * timeScale;
			frameCount++;

			// Only Start and Update run in this loop, while Unity also calls FixedUpdate,
			// LateUpdate and its other per-frame messages.
			int n = behaviours.Count;
			for (int i = 0; i < n; i++)
			{
				MonoBehaviour b = behaviours[i];
				if (!b.started && b.isActiveAndEnabled) { b.started = true; Call(b, b.info.start); }
			}
			for (int i = 0; i < n; i++)
			{
				MonoBehaviour b = behaviours[i];
				if (b.started && b.info.update != null && b.isActiveAndEnabled) Call(b, b.info.update);
			}

			n = coroutines.Count;
			for (int i = 0; i < n; i++)
			{
				Coroutine c = coroutines[i];
				if (!c.done && c.waitFor == null && c.frame <= frameCount && time >= c.time) Advance(c);
			}
			coroutines.RemoveAll(doneRoutine);

			if (timeScale != 0f)
			{
				n = animators.Count;
				for (int i = 0; i < n; i++)
				{
					Animator a = animators[i];
					if (a.isActiveAndEnabled)
						try { a.Tick(); } catch (Exception e) { Debug.LogException(e); }
				}
			}

			if (scheduled.Count > 0)
			{
				n = scheduled.Count;
				int keep = 0;
				for (int i = 0; i < n; i++)
				{
					KeyValuePair<int, Action> s = scheduled[i];
					if (s.Key > frameCount) { scheduled[keep++] = s; continue; }
					try { s.Value(); } catch (Exception e) { Debug.LogException(e); }
				}
				for (int i = n; i < scheduled.Count; i++) scheduled[keep++] = scheduled[i];
				scheduled.RemoveRange(keep, scheduled.Count - keep);
			}

			FlushDestroy();

			if (pendingScene != null)
			{
				string scene = pendingScene;
				pendingScene = null;
				foreach (GameObject go in objects.ToArray())
					if (go.transform.parentT == null && !go.keep) DestroyNow(go);
				scenes[scene]();
				FlushDestroy();
			}

			if (dirty)
			{
				dirty = false;
				objects.RemoveAll(deadObject);
				behaviours.RemoveAll(deadBehaviour);
				animators.RemoveAll(deadAnimator);
			}
		}

		// ---- object life ----

		internal static void Attach(GameObject go, Component c)
		{
			c.go = go;
			go.components.Add(c);
			if (c is MonoBehaviour m)
			{
				m.info = InfoOf(m.GetType());
				if (m.info.start != null || m.info.update != null) behaviours.Add(m);
			}
			else if (c is Animator a) animators.Add(a);
		}

		// Recomputes activeInHierarchy of go and below, running Awake/OnEnable or OnDisable where it changes.
		internal static void Refresh(GameObject go)
		{
			Transform p = go.transform.parentT;
			bool active = go.activeSelfFlag && !go.isAsset && !go.destroying && !go.destroyed && (p == null || p.gameObject.hierActive);
			if (active == go.hierActive) return;
			go.hierActive = active;
			List<Component> comps = go.components;
			for (int i = 0; i < comps.Count; i++)
			{
				if (active) Activate(comps[i]); else Deactivate(comps[i], true);
				if (go.hierActive != active) return;
			}
			List<Transform> ch = go.transform.children;
			for (int i = 0; i < ch.Count; i++) Refresh(ch[i].gameObject);
		}

		internal static void Activate(Component c)
		{
			if (c.destroyed) return;
			if (!c.awake) { c.awake = true; c.EngineAwake(); }
			if (c is Behaviour b && b.enabledFlag && !b.enabledState && c.go.hierActive && !c.destroyed)
			{
				b.enabledState = true;
				b.EngineEnable();
			}
		}

		internal static void Deactivate(Component c, bool objectOff)
		{
			if (c is Behaviour b && b.enabledState) { b.enabledState = false; b.EngineDisable(); }
			if (objectOff && c is MonoBehaviour m) m.StopAllCoroutines();
		}

		internal static void QueueDestroy(Object obj)
		{
			if (Object.Alive(obj)) destroyQueue.Add(obj);
		}

		static void FlushDestroy()
		{
			for (int i = 0; i < destroyQueue.Count; i++) DestroyNow(destroyQueue[i]);
			destroyQueue.Clear();
		}

		static void DestroyNow(Object obj)
		{
			if (!Object.Alive(obj)) return;
			dirty = true;
			if (obj is GameObject go)
			{
				go.destroying = true;
				Refresh(go);
				Transform p = go.transform.parentT;
				if (p != null) { p.children.Remove(go.transform); go.transform.parentT = null; }
				Kill(go, true);
			}
			else if (obj is Transform) Debug.LogError("Destroying the Transform of '" + obj.name + "' is not allowed");
			else if (obj is Component c)
			{
				Deactivate(c, true);
				if (c.awake) c.EngineDestroy();
				c.destroyed = true;
				c.go.components.Remove(c);
			}
			else obj.destroyed = true;
		}

		static void Kill(GameObject go, bool callbacks)
		{
			if (go.destroyed) return;
			foreach (Component c in go.components.ToArray())
			{
				if (callbacks && c.awake) c.EngineDestroy();
				if (c is MonoBehaviour m) m.StopAllCoroutines();
				c.destroyed = true;
			}
			go.destroyed = true;
			foreach (Transform child in go.transform.children.ToArray()) Kill(child.gameObject, callbacks);
		}

		// ---- coroutines ----

		internal static void Advance(Coroutine c)
		{
			object current;
			try
			{
				if (!c.routine.MoveNext()) { Finish(c); return; }
				current = c.routine.Current;
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				Finish(c);
				return;
			}
			if (c.done) return;
			c.frame = frameCount + 1;
			c.time = 0;
			if (current is WaitForSeconds w) c.time = time + w.seconds;
			else if (current is IEnumerator nested) current = c.owner.StartCoroutine(nested);
			if (current is Coroutine child && !child.done) { child.parent = c; c.waitFor = child; }
		}

		static void Finish(Coroutine c)
		{
			if (c.done) return;
			c.done = true;
			c.owner.routines?.Remove(c);
			Coroutine p = c.parent;
			if (p != null && !p.done && p.waitFor == c) { p.waitFor = null; Advance(p); }
		}

		// ---- messages ----

		internal sealed class TypeInfo
		{
			public MethodInfo awake, onEnable, start, update, onDisable, onDestroy;
			public FieldInfo[] fields;
		}

		static readonly Dictionary<Type, TypeInfo> infos = new Dictionary<Type, TypeInfo>();
		static readonly Dictionary<(Type, string), MethodInfo[]> receivers = new Dictionary<(Type, string), MethodInfo[]>();
		const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		static bool IsEngineBase(Type t)
		{
			return t == null || t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object)
				|| t == typeof(ScriptableObject) || t == typeof(StateMachineBehaviour) || t == typeof(object);
		}

		internal static TypeInfo InfoOf(Type type)
		{
			if (infos.TryGetValue(type, out TypeInfo info)) return info;
			info = new TypeInfo();
			if (typeof(MonoBehaviour).IsAssignableFrom(type))
			{
				info.awake = Message(type, "Awake"); info.onEnable = Message(type, "OnEnable"); info.start = Message(type, "Start");
				info.update = Message(type, "Update"); info.onDisable = Message(type, "OnDisable"); info.onDestroy = Message(type, "OnDestroy");
			}
			List<FieldInfo> fields = new List<FieldInfo>();
			for (Type t = type; !IsEngineBase(t); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Declared))
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && IsSerialType(f.FieldType))
						fields.Add(f);
			info.fields = fields.ToArray();
			return infos[type] = info;
		}

		static MethodInfo Message(Type type, string name)
		{
			foreach (MethodInfo m in Receivers(type, name)) if (m.GetParameters().Length == 0) return m;
			return null;
		}

		// Methods of that name with 0 or 1 parameter, public or not, most derived class first.
		static MethodInfo[] Receivers(Type type, string name)
		{
			if (receivers.TryGetValue((type, name), out MethodInfo[] found)) return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; !IsEngineBase(t); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(Declared))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) list.Add(m);
			return receivers[(type, name)] = list.ToArray();
		}

		internal static void Call(Component target, MethodInfo m)
		{
			if (m == null) return;
			try { m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null); }
			catch (Exception e) { Debug.LogException(e); }
		}

		internal static void SendMessage(GameObject go, string name, object arg, bool hasArg)
		{
			if (!go.hierActive) return; // not delivered to inactive objects
			List<Component> comps = go.components;
			for (int i = 0; i < comps.Count; i++)
				if (comps[i] is MonoBehaviour && !comps[i].destroyed) SendTo(comps[i], name, arg, hasArg);
		}

		internal static bool SendTo(Component c, string name, object arg, bool hasArg)
		{
			MethodInfo zero = null;
			foreach (MethodInfo m in Receivers(c.GetType(), name))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0) { if (zero == null) zero = m; continue; }
				if (hasArg && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg)))
				{
					try { m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, new[] { arg }, null); }
					catch (Exception e) { Debug.LogException(e); }
					return true;
				}
			}
			if (zero == null) return false;
			Call(c, zero);
			return true;
		}

		// ---- Instantiate ----

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null) return original.CloneBare();
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root = CloneTree(src, map, null);
			root.name = src.name + "(Clone)";
			Transform st = src.transform, rt = root.transform;
			rt.lpos = position ?? st.position;
			rt.lrot = rotation ?? st.rotation;
			foreach (KeyValuePair<Object, Object> kv in map)
			{
				if (!(kv.Key is Component c) || c is Transform) continue;
				if (c is Behaviour b) ((Behaviour)kv.Value).enabledFlag = b.enabledFlag;
				CopyFields(c, kv.Value, map);
			}
			Refresh(root);
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, Transform parent)
		{
			GameObject go = new GameObject(src.name, false);
			go.activeSelfFlag = src.activeSelfFlag;
			Transform st = src.transform, t = go.transform;
			map[src] = go;
			map[st] = t;
			t.lpos = st.lpos; t.lrot = st.lrot; t.lscale = st.lscale;
			if (parent != null) { t.parentT = parent; parent.children.Add(t); }
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				Attach(go, copy);
				map[c] = copy;
			}
			foreach (Transform child in st.children) CloneTree(child.gameObject, map, t);
			return go;
		}

		// Public and [SerializeField] fields of serializable types; references into the copied tree go to the copies.
		internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in InfoOf(src.GetType()).fields) f.SetValue(dst, CloneValue(f.GetValue(src), map, 0));
		}

		static object CloneValue(object v, Dictionary<Object, Object> map, int depth)
		{
			// A null field stays null in the copy, while Unity's serializer gives a serializable
			// class field a new instance.
			if (v == null) return null;
			if (v is Object o) return map != null && map.TryGetValue(o, out Object copy) ? copy : o;
			Type t = v.GetType();
			if (t.IsValueType || v is string) return v;
			if (v is Array a)
			{
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(CloneValue(a.GetValue(i), map, depth), i);
				return n;
			}
			if (v is IList list && t.IsGenericType)
			{
				IList n = (IList)Activator.CreateInstance(t);
				foreach (object e in list) n.Add(CloneValue(e, map, depth));
				return n;
			}
			if (depth > 7) return null;
			object inst = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
				? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
			foreach (FieldInfo f in InfoOf(t).fields) f.SetValue(inst, CloneValue(f.GetValue(v), map, depth + 1));
			return inst;
		}

		static bool IsSerialType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerialElement(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerialElement(t.GetGenericArguments()[0]);
			if (t.IsValueType && t.Namespace == "UnityEngine") return true;
			if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || (t.Namespace ?? "").StartsWith("System")) return false;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}
		static bool IsSerialElement(Type t) { return !t.IsArray && !t.IsGenericType && IsSerialType(t); }
	}
}
