using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;

namespace Game.Tests
{
    /// <summary>
    /// One program as the start runs it (server or client), in its own load context so that several run side by side
    /// like separate processes: its own engine stand-in, game statics and sockets. Driven by the start's typed commands.
    /// </summary>
    public sealed class World : IDisposable
    {
        static readonly string[] Own = { "UnityEngine", "Game", "Host", "LiteNetLib" };
        readonly Context context;
        readonly MethodInfo step, execute;
        public readonly ConcurrentQueue<string> Output = new();
        public readonly string Name;

        sealed class Context : AssemblyLoadContext
        {
            public Context(string name) : base(name, isCollectible: true) { }
            protected override Assembly Load(AssemblyName name) =>
                Own.Contains(name.Name) ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
        }

        /// <summary>Held by a server world: one server at a time on port 7777, across test processes too.</summary>
        FileStream portLock;

        public World(string mode, string name, string prefs = null)
        {
            var waitLock = Stopwatch.StartNew();
            while (mode == "server" && portLock == null)
                try { portLock = new FileStream(Path.Combine(Path.GetTempPath(), "game-port-7777.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
                catch (IOException) when (waitLock.Elapsed.TotalMinutes < 20) { Thread.Sleep(200); }
            Name = name;
            context = new Context(name);
            var engine = context.LoadFromAssemblyName(new AssemblyName("UnityEngine"));
            var host = context.LoadFromAssemblyName(new AssemblyName("Host"));
            engine.GetType("UnityEngine.PlayerPrefs").GetField("FilePath").SetValue(null, prefs ?? Path.Combine(Path.GetTempPath(), $"prefs-{name}-{Guid.NewGuid():N}.txt"));
            step = engine.GetType("UnityEngine.Engine").GetMethod("Step");
            execute = host.GetType("Host.Program").GetMethod("Execute");
            host.GetType("Host.Program").GetMethod("Start").Invoke(null, new object[] { mode, (Action<string>)Output.Enqueue });
        }

        /// <summary>The live objects of a type of this world (by full name), as FindObjectsByType gives them.</summary>
        public dynamic[] All(string typeName)
        {
            var type = context.Assemblies.Select(a => a.GetType(typeName)).First(t => t != null);
            var find = context.Assemblies.First(a => a.GetName().Name == "UnityEngine").GetType("UnityEngine.Object").GetMethods()
                .First(m => m.Name == "FindObjectsByType" && m.GetParameters().Length == 1).MakeGenericMethod(type);
            return ((Array)find.Invoke(null, new object[] { 0 })).Cast<object>().Select(o => (dynamic)o).ToArray();
        }
        /// <summary>A Vector3 of this world.</summary>
        public dynamic Vector(float x, float y, float z) => Activator.CreateInstance(context.Assemblies.First(a => a.GetName().Name == "UnityEngine").GetType("UnityEngine.Vector3"), x, y, z);
        /// <summary>An object of a type of this world (by full name), made with the constructor of that many arguments; an int
        /// passed for an enum parameter is that enum's value.</summary>
        public dynamic New(string typeName, params object[] args)
        {
            var ctor = context.Assemblies.Select(a => a.GetType(typeName)).First(t => t != null).GetConstructors().First(c => c.GetParameters().Length == args.Length);
            return ctor.Invoke(ctor.GetParameters().Select((p, i) => p.ParameterType.IsEnum ? Enum.ToObject(p.ParameterType, args[i]) : args[i]).ToArray());
        }
        /// <summary>A field of an object of this world, private ones too.</summary>
        public static object Field(object target, string name)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
                if (t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f) return f.GetValue(target);
            throw new MissingFieldException(target.GetType().Name, name);
        }

        public void Step(float dt = 0.02f) => step.Invoke(null, new object[] { dt });
        public void Do(string command) => execute.Invoke(null, new object[] { command });
        public bool Saw(string text, int from = 0) => Output.Skip(from).Any(l => l.Contains(text));

        /// <summary>Opens the online scene, types a nickname and connects, as a player would.</summary>
        public void Connect(string nickname, params World[] others)
        {
            Do("click Online");
            Step();
            Do($"type Nickname {nickname}");
            Do("click Connect");
            Until(() => Saw($"updated from 'UNKNOWN_PLAYER' to '{nickname}'"), nickname + " connects", others.Append(this).Distinct().ToArray());
        }

        /// <summary>After the server's start, each client connects under its world's name; the first creates the lobby and the
        /// others join it.</summary>
        public static void Lobby(string name, int capacity, World server, World[] clients, params World[] all)
        {
            Until(() => server.Saw("Server started"), "server start", server);
            foreach (var client in clients) client.Connect(client.Name, all);
            foreach (var command in new[] { $"type LobbyName {name}", $"type LobbyCapacity {capacity}", "click Create" }) clients[0].Do(command);
            foreach (var client in clients.Skip(1)) client.Join(name, clients[0], all);
        }
        /// <summary>The captain starts the match, the server's room spawners are switched off as soon as the map is
        /// built (a job that needs an enemy releases it), and every player is ready.</summary>
        public static void StartMatch(World server, World captain, params World[] all)
        {
            captain.Do("click Start");
            Until(() => server.Saw("Sending packet : [InitiateGame"), "game start", all);
            foreach (var spawner in server.All("Enemy_Spawner")) spawner.enabled = false;
            Until(() => server.Saw("Every player is ready to play !"), "ready check", all);
        }
        /// <summary>Joins a listed lobby from its row; done once the captain and this client see each other in it.</summary>
        public void Join(string lobby, World captain, params World[] all)
        {
            Until(() => Saw($"[ui] RowLobbyName: {lobby}"), "lobby listed", all);
            Do($"click {lobby}/Join");
            Until(() => captain.Saw("[ui] RowPlayerName: " + Name) && Saw("[ui] RowPlayerName: " + captain.Name), Name + " joins", all);
        }
        /// <summary>This client's id, from the server's welcome.</summary>
        public string Id => Output.First(l => l.Contains("Received packet : [WelcomePlayer : id=")).Split("id=")[1].TrimEnd(']');
        /// <summary>A player's moving body in this world, by nickname.</summary>
        public dynamic Body(string nickname) => All("Online.Shared.Game.Player_Movement").First(m => m.transform.parent.name == nickname);
        /// <summary>Sets a field of an object of this world, private ones too; an int given for an enum field is that enum's value.</summary>
        public static void SetField(object target, string name, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
                if (t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f)
                { f.SetValue(target, f.FieldType.IsEnum ? Enum.ToObject(f.FieldType, value) : value); return; }
        }

        /// <summary>Steps every world in real time until the condition holds; fails after the timeout.</summary>
        public static void Until(Func<bool> condition, string what, params World[] worlds)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > 30)
                {
                    foreach (var w in worlds) File.WriteAllLines(Path.Combine(Path.GetTempPath(), $"world-{w.Name}.log"), w.Output);
                    throw new TimeoutException($"{what}; whole output in {Path.GetTempPath()}world-*.log; last lines: " + string.Join(" | ", worlds.SelectMany(w => w.Output.TakeLast(6).Select(l => w.Name + ": " + l))));
                }
                foreach (var w in worlds) w.Step();
                Thread.Sleep(5);
            }
        }
        /// <summary>Steps every world a number of frames (0.02 s each), letting packets through between them.</summary>
        public static void Frames(int count, params World[] worlds)
        {
            for (int i = 0; i < count; i++) { foreach (var w in worlds) w.Step(); Thread.Sleep(2); }
        }
        /// <summary>Steps every world for a while in real time.</summary>
        public static void Run(float seconds, params World[] worlds)
        {
            var clock = Stopwatch.StartNew();
            Until(() => clock.Elapsed.TotalSeconds >= seconds, "run", worlds);
        }

        public void Dispose()
        {
            // The process would end here and free its socket: the server's and client's NetManager are stopped instead.
            var game = context.Assemblies.First(a => a.GetName().Name == "Game");
            const BindingFlags any = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var (type, field) in new[] { ("Online.Server.NetworkServer", "instance"), ("Online.Client.NetworkClient", "Instance") })
            {
                var t = game.GetType(type);
                var owner = t.GetField(field, any).GetValue(null);
                var net = owner == null ? null : t.GetField("net", any).GetValue(owner);
                net?.GetType().GetMethod("Stop", Type.EmptyTypes).Invoke(net, null);
            }
            context.Assemblies.First(a => a.GetName().Name == "UnityEngine").GetType("UnityEngine.Engine").GetMethod("Reset").Invoke(null, null);
            context.Unload();
            portLock?.Dispose();
        }
    }
}
