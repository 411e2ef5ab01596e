// Stand-in for the Unity engine (UnityEngine): the frame loop and the script messages, called as Unity calls them.
// Engine.Step runs one frame: FixedUpdate steps (and the physics stand-in), Start, Update, Invoke, coroutines,
// LateUpdate, then end-of-frame destroys and scene loads. The start calls it in real time; tests with fixed steps.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new();
        internal static readonly List<MonoBehaviour> behaviours = new();
        internal static bool buildingAsset;
        internal static int loading;
        static readonly List<(Object obj, float at)> pendingDestroy = new();
        internal static readonly List<Action> endOfFrame = new();
        static float fixedAccumulator;
        public static bool InFrame { get; private set; }

        internal sealed class Invocation
        {
            public readonly string method; public float at; public readonly float repeat;
            public Invocation(string method, float at, float repeat) { this.method = method; this.at = at; this.repeat = repeat; }
        }

        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new();
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name);
            return methodCache[(type, name)] = m;
        }

        /// <summary>Calls a script message; an exception is logged and the frame goes on, as in Unity.</summary>
        internal static object Call(MonoBehaviour b, string message, params object[] args)
        {
            var m = FindMethod(b.GetType(), message);
            if (m == null) return null;
            try
            {
                var ps = m.GetParameters();
                return m.Invoke(b, ps.Length == 0 ? null : args.Take(ps.Length).ToArray());
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }
        internal static void CallAsset(Object asset, string message)
        {
            for (var t = asset.GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                var m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (m == null) continue;
                try { m.Invoke(asset, null); } catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                return;
            }
        }
        static void CallStart(MonoBehaviour b)
        {
            b.started = true;
            if (Call(b, "Start") is System.Collections.IEnumerator routine) b.StartCoroutine(routine);
        }

        internal static void SendMessage(GameObject go, string message, object value)
        {
            foreach (var b in go.components.OfType<MonoBehaviour>().ToArray()) if (!b.destroyed) Call(b, message, value);
        }

        /// <summary>Awake and OnEnable for each script of an object that has just become active (deferred while a scene loads).</summary>
        internal static void Activate(GameObject root)
        {
            if (root.asset || loading > 0) return;
            foreach (var go in root.Walk(false).ToArray())
                foreach (var b in go.components.OfType<MonoBehaviour>().ToArray())
                {
                    if (b.destroyed || !go.activeInHierarchy) continue;
                    if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
                    if (b.enabled && !b.enabledCalled && !b.destroyed && go.activeInHierarchy) { b.enabledCalled = true; Call(b, "OnEnable"); }
                }
        }
        internal static void Deactivate(GameObject root)
        {
            if (root.asset) return;
            foreach (var go in Subtree(root))
                foreach (var b in go.components.OfType<MonoBehaviour>().ToArray())
                {
                    b.StopAllCoroutines();
                    if (b.enabledCalled) { b.enabledCalled = false; Call(b, "OnDisable"); }
                }
        }
        static IEnumerable<GameObject> Subtree(GameObject go) => new[] { go }.Concat(go.transform.children.ToArray().SelectMany(c => Subtree(c.gameObject)));
        internal static void SetEnabled(MonoBehaviour b, bool value)
        {
            if (b.gameObject.asset || loading > 0) return;
            if (value && !b.awoken) { Activate(b.gameObject); return; }
            if (value && !b.enabledCalled) { b.enabledCalled = true; Call(b, "OnEnable"); }
            else if (!value && b.enabledCalled) { b.enabledCalled = false; Call(b, "OnDisable"); }
        }

        /// <summary>An object put under a prefab asset becomes part of the asset: it leaves the scene and the loop.</summary>
        internal static void MakeAsset(GameObject root)
        {
            foreach (var go in Subtree(root))
            {
                go.asset = true;
                objects.Remove(go);
                foreach (var c in go.components) if (c is MonoBehaviour b) behaviours.Remove(b);
            }
        }

        /// <summary>Runs a scene or prefab builder as Unity's loader would: fields are set before Awake and OnEnable run.</summary>
        public static void Load(Action build)
        {
            var before = new HashSet<GameObject>(objects);
            loading++;
            try { build(); }
            finally { loading--; }
            if (loading == 0)
                foreach (var go in objects.ToArray())
                    if (!before.Contains(go) && !go.destroyed && (go.transform.parent == null || before.Contains(go.transform.parent.gameObject)) && go.activeInHierarchy) Activate(go);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            // An object inside an asset is destroyed at once here, whereas Unity refuses Destroy
            // on an asset, logs an error and removes assets only through DestroyImmediate with
            // allowDestroyingAssets set.
            if (obj is GameObject g && g.asset || obj is Component c && c.gameObject != null && c.gameObject.asset) { DestroyNow(obj); return; }
            pendingDestroy.Add((obj, Time.time + t));
        }
        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                foreach (var g in Subtree(go).Reverse().ToArray())
                {
                    foreach (var b in g.components.OfType<MonoBehaviour>().ToArray())
                        if (b.awoken) Call(b, "OnDestroy");
                    foreach (var comp in g.components) { comp.destroyed = true; (comp as MonoBehaviour)?.StopAllCoroutines(); }
                    g.destroyed = true;
                    objects.Remove(g);
                }
                go.transform.parentTransform?.children.Remove(go.transform);
                go.transform.parentTransform = null;
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b)
                {
                    if (b.enabledCalled) { b.enabledCalled = false; Call(b, "OnDisable"); }
                    b.StopAllCoroutines();
                    if (b.awoken) Call(b, "OnDestroy");
                }
                c.destroyed = true;
                c.gameObject?.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static IEnumerable<MonoBehaviour> Live()
        {
            behaviours.RemoveAll(b => b.destroyed);
            return behaviours.ToArray();
        }
        static bool Runs(MonoBehaviour b) => !b.destroyed && b.awoken && b.enabled && b.gameObject.activeInHierarchy;
        static void Starts() { foreach (var b in Live()) if (Runs(b) && !b.started) CallStart(b); }
        static void EngineComponents(bool fixedStep, float dt)
        {
            foreach (var go in objects.ToArray())
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (var c in go.components.ToArray())
                        if (!c.destroyed && (c is not Behaviour be || be.enabled)) { if (fixedStep) c.EngineFixedUpdate(dt); else c.EngineUpdate(dt); }
        }

        /// <summary>Runs one frame of deltaTime seconds (unscaled).</summary>
        public static void Step(float deltaTime)
        {
            InFrame = true;
            try
            {
                Time.BeginFrame(deltaTime);
                Starts();
                fixedAccumulator += Time.deltaTime;
                while (fixedAccumulator >= Time.fixedDeltaTime)
                {
                    fixedAccumulator -= Time.fixedDeltaTime;
                    Time.fixedTime += Time.fixedDeltaTime;
                    Time.inFixedStep = true;
                    foreach (var b in Live()) if (Runs(b) && b.started) Call(b, "FixedUpdate");
                    EngineComponents(true, Time.fixedDeltaTime);
                    Physics.Step();
                    Time.inFixedStep = false;
                    Coroutine.RunAll(Coroutine.Phase.FixedUpdate);
                }
                Starts();
                foreach (var b in Live()) if (Runs(b) && b.started) Call(b, "Update");
                EngineComponents(false, Time.deltaTime);
                foreach (var b in Live()) if (Runs(b)) RunInvokes(b);
                Coroutine.RunAll(Coroutine.Phase.Update);
                foreach (var b in Live()) if (Runs(b) && b.started) Call(b, "LateUpdate");
                Coroutine.RunAll(Coroutine.Phase.EndOfFrame);
                EndFrame();
            }
            finally { InFrame = false; }
        }

        static void RunInvokes(MonoBehaviour b)
        {
            foreach (var inv in b.invokes.ToArray())
            {
                if (Time.time < inv.at) continue;
                if (inv.repeat >= 0) inv.at += Math.Max(inv.repeat, 0.0001f); else b.invokes.Remove(inv);
                Call(b, inv.method);
            }
        }

        static void EndFrame()
        {
            var due = pendingDestroy.Where(p => p.at <= Time.time).ToList();
            pendingDestroy.RemoveAll(p => p.at <= Time.time);
            foreach (var (obj, _) in due) DestroyNow(obj);
            var actions = endOfFrame.ToArray();
            endOfFrame.Clear();
            foreach (var a in actions) a();
        }

        /// <summary>Destroys every object and resets time: a clean engine for the next test.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
            objects.Clear(); behaviours.Clear(); pendingDestroy.Clear(); endOfFrame.Clear();
            fixedAccumulator = 0;
            Time.Reset();
        }
    }
}
