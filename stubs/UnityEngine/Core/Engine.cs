// Stand-in for the Unity player loop: object registry, lifecycle messages, frames, scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>The engine's runtime state and Unity's rules for lifecycle, coroutines and destruction.</summary>
    internal static class Engine
    {
        internal sealed class PendingInvoke
        {
            internal string method;
            internal float due;
            internal float repeat;
        }

        sealed class Messages
        {
            internal MethodInfo awake, start, update, lateUpdate, onGUI, onEnable, onDisable, onDestroy;
            internal int order;
        }

        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float due)> _pendingDestroy = new List<(Object, float)>();
        static readonly Dictionary<Type, Messages> _messages = new Dictionary<Type, Messages>();
        static readonly Dictionary<(Type, string), MethodInfo> _namedMethods = new Dictionary<(Type, string), MethodInfo>();
        static readonly List<Scene> _scenes = new List<Scene>();
        static int _nextSceneHandle = 1;
        static bool _objectsDirty;

        internal static Type RectTransformType => typeof(RectTransform);
        internal static Scene ActiveScene;
        internal static Scene DontDestroyScene;
        internal static Scene SceneForNewObjects => ActiveScene;
        internal static string PendingScene;
        internal static LoadSceneMode PendingMode;
        internal static Func<string, bool> SceneBuilder;
        internal static IReadOnlyList<Scene> LoadedScenes => _scenes;

        // ---- registry ----

        internal static void Register(GameObject go) => _objects.Add(go);

        /// <summary>
        /// Takes a new, bare object out of every scene as a prefab asset: Find and scene loads never see
        /// it and its components get no messages; Instantiate gives an active copy in the scene.
        /// </summary>
        internal static GameObject MakeAsset(GameObject go)
        {
            _objects.Remove(go);
            go.sceneField = default;
            go.isAsset = true;
            return go;
        }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            foreach (GameObject go in _objects.ToArray())
                if (!go.destroyed)
                    yield return go;
        }

        internal static int RootIndex(Transform t)
        {
            int i = 0;
            foreach (GameObject go in _objects)
            {
                if (go.transform == t)
                    return i;
                if (!go.destroyed && go.transform.parentInternal == null)
                    i++;
            }
            return -1;
        }

        internal static List<T> FindAll<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (GameObject go in _objects.ToArray())
            {
                if (go.destroyed || (!includeInactive && !go.activeInHierarchy))
                    continue;
                if (go is T g)
                {
                    list.Add(g);
                    continue;
                }
                foreach (Component c in go.components)
                    if (!c.destroyed && c is T t)
                        list.Add(t);
            }
            return list;
        }

        internal static Component SwapInRectTransform(GameObject go)
        {
            var rt = (Transform)Activator.CreateInstance(RectTransformType);
            rt.gameObject = go;
            go.transform.MoveInto(rt);
            go.components[0] = rt;
            go.transform.destroyed = true;
            go.transform = rt;
            return rt;
        }

        // ---- lifecycle ----

        static Messages MessagesOf(Type type)
        {
            if (_messages.TryGetValue(type, out Messages m))
                return m;
            m = new Messages
            {
                awake = FindMethod(type, "Awake"),
                start = FindMethod(type, "Start"),
                update = FindMethod(type, "Update"),
                lateUpdate = FindMethod(type, "LateUpdate"),
                onGUI = FindMethod(type, "OnGUI"),
                onEnable = FindMethod(type, "OnEnable"),
                onDisable = FindMethod(type, "OnDisable"),
                onDestroy = FindMethod(type, "OnDestroy"),
            };
            var order = (DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder), true);
            m.order = order?.order ?? 0;
            _messages[type] = m;
            return m;
        }

        /// <summary>Finds a message method by name on the type or its bases, public or not.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int maxParams = 0)
        {
            // The parameter limit is never below one, so a Start, Update or other message declared
            // with one parameter is still found and then called with null. Unity reports that such
            // a message cannot take parameters.
            if (_namedMethods.TryGetValue((type, name), out MethodInfo found))
                return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public |
                                                      BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (mi.Name == name && mi.GetParameters().Length <= Math.Max(maxParams, 1) && !mi.IsAbstract)
                    {
                        found = mi;
                        break;
                    }
                }
                if (found != null)
                    break;
            }
            _namedMethods[(type, name)] = found;
            return found;
        }

        static object Call(MonoBehaviour mb, MethodInfo mi, object arg = null)
        {
            if (mi == null)
                return null;
            try
            {
                return mi.Invoke(mb, mi.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static void InvokeMessage(MonoBehaviour mb, string method, object arg)
        {
            object result = Call(mb, FindMethod(mb.GetType(), method, 1), arg);
            if (result is IEnumerator routine)
                mb.StartCoroutine(routine);
        }

        internal static void ComponentAdded(Component c)
        {
            c.OnComponentAdded();
            if (c is MonoBehaviour mb)
            {
                _behaviours.Add(mb);
                if (c.gameObject.activeInHierarchy)
                {
                    CallAwake(mb);
                    if (mb.enabled && !mb.destroyed)
                        CallEnable(mb);
                }
            }
            else if (c is Behaviour b && c.gameObject.activeInHierarchy)
            {
                b.awoken = true;
                b.enabledState = b.enabled;
            }
        }

        static void CallAwake(MonoBehaviour mb)
        {
            if (mb.awoken)
                return;
            mb.awoken = true;
            Call(mb, MessagesOf(mb.GetType()).awake);
        }

        internal static void CallEnable(Behaviour b)
        {
            if (b.enabledState || b.destroyed)
                return;
            b.enabledState = true;
            if (b is MonoBehaviour mb)
                Call(mb, MessagesOf(mb.GetType()).onEnable);
        }

        internal static void CallDisable(Behaviour b)
        {
            if (!b.enabledState)
                return;
            b.enabledState = false;
            if (b is MonoBehaviour mb)
                Call(mb, MessagesOf(mb.GetType()).onDisable);
        }

        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            var order = new List<GameObject>();
            Collect(go.transform, order);
            foreach (GameObject g in order)
            {
                if (g.destroyed || (active && !g.activeInHierarchy))
                    continue;
                foreach (Component c in g.components.ToArray())
                {
                    if (!(c is Behaviour b) || c.destroyed)
                        continue;
                    if (active)
                    {
                        if (b is MonoBehaviour mb)
                            CallAwake(mb);
                        else
                            b.awoken = true;
                        if (b.enabled)
                            CallEnable(b);
                    }
                    else
                    {
                        CallDisable(b);
                        if (b is MonoBehaviour mb)
                            foreach (Coroutine co in mb.coroutines.ToArray())
                                co.Stop();
                    }
                }
            }
        }

        static void Collect(Transform t, List<GameObject> into)
        {
            into.Add(t.gameObject);
            foreach (Transform c in t.children.ToArray())
                Collect(c, into);
        }

        // ---- destruction ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            float due = delay > 0f ? Time.time + delay : float.NegativeInfinity;
            _pendingDestroy.Add((obj, due));
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj))
                return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    c.gameObject.components.Remove(c);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            var order = new List<GameObject>();
            Collect(go.transform, order);
            foreach (GameObject g in order)
                foreach (Component c in g.components.ToArray())
                    if (c is Behaviour b && !c.destroyed)
                        CallDisable(b);
            foreach (GameObject g in order)
            {
                foreach (Component c in g.components.ToArray())
                    DestroyComponent(c);
                g.destroyed = true;
            }
            Transform parent = go.transform.parentInternal;
            if (parent != null)
                parent.children.Remove(go.transform);
            _objectsDirty = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed)
                return;
            if (c is Behaviour b)
                CallDisable(b);
            if (c is MonoBehaviour mb)
            {
                foreach (Coroutine co in mb.coroutines.ToArray())
                    co.Stop();
                mb.invokes.Clear();
                bool awoken = mb.awoken;
                if (awoken)
                    Call(mb, MessagesOf(mb.GetType()).onDestroy);
                _behaviours.Remove(mb);
            }
            c.OnComponentRemoved();
            c.destroyed = true;
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null)
                return;
            if (go.transform.parentInternal != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.sceneField = DontDestroyScene;
        }

        // ---- cloning ----

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original is GameObject go)
                return CloneGameObject(go, parent, worldPositionStays, position, rotation);
            if (original is Component c)
            {
                GameObject copy = CloneGameObject(c.gameObject, parent, worldPositionStays, position, rotation);
                return copy.components[c.gameObject.components.IndexOf(c)];
            }
            Object o = original.ShallowCopy();
            o.ResetIdentityAfterCopy();
            o.name = original.name + "(Clone)";
            return o;
        }

        static GameObject CloneGameObject(GameObject original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<Object, Object>();
            var created = new List<(Component src, Component dst)>();
            GameObject copy = CopyTree(original, map, created);
            copy.name = original.name + "(Clone)";
            foreach ((Component src, Component dst) in created)
                CopyFields(src, dst, map);
            Transform t = copy.transform;
            t.localPosition = original.transform.localPosition;
            t.localRotation = original.transform.localRotation;
            t.localScale = original.transform.localScale;
            if (parent != null)
                t.SetParent(parent, worldPositionStays);
            if (position.HasValue)
                t.position = position.Value;
            if (rotation.HasValue)
                t.rotation = rotation.Value;
            foreach ((Component src, Component dst) in created)
                ComponentAdded(dst);
            return copy;
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> created)
        {
            bool rect = src.transform is RectTransform;
            var dst = new GameObject(src.name, rect ? new[] { RectTransformType } : null);
            map[src] = dst;
            map[src.transform] = dst.transform;
            dst.layer = src.layer;
            dst.tag = src.tag;
            if (!src.activeSelf)
                dst.SetActive(false);
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed)
                    continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.gameObject = dst;
                n.name = dst.name;
                dst.components.Add(n);
                map[c] = n;
                created.Add((c, n));
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject childCopy = CopyTree(child.gameObject, map, created);
                childCopy.transform.parentInternal = dst.transform;
                dst.transform.children.Add(childCopy.transform);
                childCopy.transform.localPosition = child.localPosition;
                childCopy.transform.localRotation = child.localRotation;
                childCopy.transform.localScale = child.localScale;
            }
            return dst;
        }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            // This copies every instance field, including private fields that are not serialized.
            // References to plain objects and collections are shared with the original, and only
            // Unity objects inside the cloned tree are remapped through map. Unity's Instantiate
            // copies only serialized fields and gives the clone its own copies of serializable
            // classes and lists.
            for (Type t = src.GetType(); t != null && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public |
                                                    BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly && t == typeof(MonoBehaviour))
                        continue;
                    object v = f.GetValue(src);
                    if (v is Object o && map.TryGetValue(o, out Object mapped))
                        v = mapped;
                    if (!f.IsInitOnly || !(v is ICollection))
                        f.SetValue(dst, v);
                }
            }
            if (src is Behaviour sb && dst is Behaviour db && !sb.enabled)
                db.enabled = false;
        }

        // ---- coroutines and Invoke ----

        internal static void StartCoroutine(Coroutine co)
        {
            _coroutines.Add(co);
            Step(co);
        }

        static void Step(Coroutine co)
        {
            co.waitingOn = null;
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.Stop();
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        co.Stop();
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                switch (y)
                {
                    case WaitForSeconds w:
                        co.waitingOn = w;
                        co.waitUntil = Time.time + w.seconds;
                        return;
                    case CustomYieldInstruction custom:
                        if (!custom.keepWaiting)
                            continue;
                        co.waitingOn = custom;
                        return;
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    default:
                        co.waitingOn = y;
                        return;
                }
            }
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            switch (co.waitingOn)
            {
                case WaitForEndOfFrame _:
                    return endOfFrame;
                case WaitForSeconds _:
                    return !endOfFrame && Time.time >= co.waitUntil;
                case CustomYieldInstruction custom:
                    return !endOfFrame && !custom.keepWaiting;
                case Coroutine other:
                    return !endOfFrame && other.done;
                default:
                    return !endOfFrame;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in _coroutines.ToArray())
            {
                if (co.done)
                    continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy)
                {
                    co.Stop();
                    continue;
                }
                if (Ready(co, endOfFrame))
                    Step(co);
            }
            _coroutines.RemoveAll(c => c.done);
        }

        internal static void AddInvoke(MonoBehaviour mb, string method, float delay, float repeat) =>
            mb.invokes.Add(new PendingInvoke { method = method, due = Time.time + delay, repeat = repeat });

        static void RunInvokes()
        {
            foreach (MonoBehaviour mb in _behaviours.ToArray())
            {
                if (mb.invokes.Count == 0 || mb.destroyed)
                    continue;
                foreach (PendingInvoke inv in mb.invokes.ToArray())
                {
                    if (Time.time < inv.due || !mb.invokes.Contains(inv))
                        continue;
                    if (inv.repeat > 0f)
                        inv.due += inv.repeat;
                    else
                        mb.invokes.Remove(inv);
                    if (mb.gameObject.activeInHierarchy)
                        InvokeMessage(mb, inv.method, null);
                }
            }
        }

        // ---- frame ----

        static List<MonoBehaviour> Runnable()
        {
            var list = new List<MonoBehaviour>();
            foreach (MonoBehaviour mb in _behaviours)
                if (!mb.destroyed && mb.enabledState && mb.gameObject.activeInHierarchy)
                    list.Add(mb);
            // Stable sort by execution order.
            var ordered = new List<MonoBehaviour>(list.Count);
            var keyed = new List<(int order, int index, MonoBehaviour mb)>();
            for (int i = 0; i < list.Count; i++)
                keyed.Add((MessagesOf(list[i].GetType()).order, i, list[i]));
            keyed.Sort((a, b) => a.order != b.order ? a.order.CompareTo(b.order) : a.index.CompareTo(b.index));
            foreach (var k in keyed)
                ordered.Add(k.mb);
            return ordered;
        }

        static bool Live(MonoBehaviour mb) => !mb.destroyed && mb.enabledState && mb.gameObject.activeInHierarchy;

        internal static void RunFrame(float unscaledDelta)
        {
            Time.Advance(unscaledDelta);
            InputSystem.InputHost.BeginFrame();
            EventSystems.EventSystemHost.BeginFrame();

            foreach (MonoBehaviour mb in Runnable())
            {
                if (mb.started || !Live(mb))
                    continue;
                mb.started = true;
                object r = Call(mb, MessagesOf(mb.GetType()).start);
                if (r is IEnumerator routine)
                    mb.StartCoroutine(routine);
            }
            foreach (MonoBehaviour mb in Runnable())
                if (mb.started && Live(mb))
                    Call(mb, MessagesOf(mb.GetType()).update);
            RunInvokes();
            RunCoroutines(false);
            foreach (MonoBehaviour mb in Runnable())
                if (mb.started && Live(mb))
                    Call(mb, MessagesOf(mb.GetType()).lateUpdate);
            PhysicsHost.AfterUpdate();

            GUIHost.BeginOnGUI();
            // OnGUI runs once per frame here for each live script that declares it. Unity calls it
            // at least twice per frame, for layout and repaint, and again for each input event.
            foreach (MonoBehaviour mb in Runnable())
            {
                MethodInfo onGui = MessagesOf(mb.GetType()).onGUI;
                if (onGui != null && Live(mb))
                    Call(mb, onGui);
            }
            GUIHost.EndOnGUI();

            RunCoroutines(true);
            EndOfFrame();
        }

        internal static void EndOfFrame()
        {
            for (int i = 0; i < _pendingDestroy.Count; i++)
            {
                (Object obj, float due) = _pendingDestroy[i];
                if (due > Time.time)
                    continue;
                _pendingDestroy.RemoveAt(i--);
                DestroyNow(obj);
            }
            if (_objectsDirty)
            {
                _objects.RemoveAll(g => g.destroyed);
                _objectsDirty = false;
            }
            if (PendingScene != null)
            {
                string name = PendingScene;
                PendingScene = null;
                LoadSceneNow(name, PendingMode);
            }
        }

        // ---- scenes ----

        internal static void LoadSceneNow(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in _objects.ToArray())
                    if (!go.destroyed && go.transform.parentInternal == null && go.sceneField.handle != DontDestroyScene.handle)
                        DestroyGameObject(go);
                _objects.RemoveAll(g => g.destroyed);
                foreach (var p in _pendingDestroy.ToArray())
                    if (Object.IsNull(p.obj))
                        _pendingDestroy.Remove(p);
                _scenes.RemoveAll(s => s.handle != DontDestroyScene.handle);
            }
            var scene = new Scene(name, _nextSceneHandle++, _scenes.Count - 1);
            _scenes.Add(scene);
            Scene previous = ActiveScene;
            ActiveScene = scene;
            if (mode == LoadSceneMode.Single)
                Time.LevelLoaded();
            // If the builder does not know a scene name, a Single load has already unloaded the
            // old scenes, and the new scene is still added and raised through sceneLoaded. In
            // Unity the load only logs the error and leaves the loaded scenes as they are.
            bool built = SceneBuilder != null && SceneBuilder(name);
            if (mode != LoadSceneMode.Single)
                ActiveScene = previous;
            if (!built)
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
            SceneManager.RaiseSceneLoaded(scene, mode);
        }

        internal static void Reset()
        {
            foreach (GameObject go in _objects.ToArray())
                if (!go.destroyed && go.transform.parentInternal == null)
                    DestroyGameObject(go);
            _objects.Clear();
            _behaviours.Clear();
            _coroutines.Clear();
            _pendingDestroy.Clear();
            _scenes.Clear();
            PendingScene = null;
            DontDestroyScene = new Scene("DontDestroyOnLoad", _nextSceneHandle++, -1);
            _scenes.Add(DontDestroyScene);
            ActiveScene = default;
            Time.Reset();
        }

        internal static void SendToAll(string message, object arg)
        {
            foreach (MonoBehaviour mb in _behaviours.ToArray())
                if (Live(mb))
                    InvokeMessage(mb, message, arg);
        }
    }
}
