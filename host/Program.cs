// The start: does the engine's part for the game. It registers the scenes that Scenes builds, loads the first one,
// runs the frame loop in real time and hands the typed device commands (see README) to the device stand-in.
using System;
using System.Collections.Concurrent;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string mode = args.Length > 0 ? args[0] : "";
            if (mode != "server" && mode != "client")
            {
                Console.Error.WriteLine("usage: Host server | client");
                return 2;
            }
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; Application.Quit(); };
            Start(mode, Console.WriteLine);

            var commands = new ConcurrentQueue<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) commands.Enqueue(line);
                commands.Enqueue("quit");
            }) { IsBackground = true };
            reader.Start();

            var clock = Stopwatch.StartNew();
            double last = 0;
            while (!Application.quitRequested)
            {
                // One typed line a frame, as input arrives: a scene that a line loads has run its first frame before the next.
                if (commands.TryDequeue(out var command)) Execute(command);
                double now = clock.Elapsed.TotalSeconds;
                Engine.Step((float)Math.Min(now - last, 0.1));
                last = now;
                Thread.Sleep(Math.Max(0, 16 - (int)((clock.Elapsed.TotalSeconds - now) * 1000)));
            }
            Engine.Reset();
            return 0;
        }

        /// <summary>Registers the scenes, sends logs and changed UI texts to output, and loads the first scene of a mode.</summary>
        public static void Start(string mode, Action<string> output)
        {
            Debug.LogMessage += (text, type) => output(type == LogType.Log ? text : $"{type}: {text}");
            TMP_Text.TextChanged += text => output($"[ui] {text.name}: {text.text}");
            Scenes.Register();
            SceneManager.LoadScene(mode == "server" ? Scenes.Server : Scenes.MainMenu);
        }

        /// <summary>
        /// The active control named NAME; "ROW/NAME" picks the one in a row (a list entry) that shows the text ROW,
        /// e.g. "MyLobby/Join" or "bob/Kick".
        /// </summary>
        static T Find<T>(string name) where T : Component
        {
            int slash = name.LastIndexOf('/');
            string row = slash > 0 ? name[..slash] : null, last = slash > 0 ? name[(slash + 1)..] : name;
            return Object.FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault(c => c.name == last
                && (row == null || c.transform.parent != null && c.transform.parent.GetComponentsInChildren<TMP_Text>().Any(t => t.text == row)));
        }

        /// <summary>Runs one typed command: click NAME, type NAME TEXT (an input field, a slider's value or a dropdown's option), press ACTION, hold ACTION [x y], release ACTION, quit.</summary>
        public static void Execute(string line)
        {
            var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return;
            string rest = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "click":
                    var button = Find<Button>(rest);
                    var toggle = Find<Toggle>(rest);
                    if (button != null) button.Press(); else if (toggle != null) toggle.Press(); else Debug.Log($"no button '{rest}'");
                    break;
                case "type":
                    var words = rest.Split(' ', 2);
                    string value = words.Length > 1 ? words[1] : "";
                    var field = Find<TMP_InputField>(words[0]);
                    var slider = Find<Slider>(words[0]);
                    var dropdown = Find<TMP_Dropdown>(words[0]);
                    if (field != null) field.Submit(value);
                    else if (slider != null && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float number)) slider.value = number;
                    else if (dropdown != null) dropdown.value = dropdown.options.FindIndex(o => o.text == value) is int i && i >= 0 ? i : int.TryParse(value, out int index) ? index : dropdown.value;
                    else Debug.Log($"no input field, slider or dropdown '{words[0]}'");
                    break;
                case "press": Device.Press(rest); break;
                case "release": Device.Release(rest); break;
                case "hold":
                    var tokens = rest.Split(' ');
                    if (tokens.Length >= 3 && float.TryParse(tokens[^2], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                        && float.TryParse(tokens[^1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
                        Device.Hold(string.Join(' ', tokens[..^2]), new Vector2(x, y));
                    else Device.Hold(rest);
                    break;
                case "quit": Application.Quit(); break;
                default: Debug.Log($"unknown command '{parts[0]}'"); break;
            }
        }
    }
}
