// The host: the part of the Unity player that the game's scripts do not hold. It registers a builder
// for each scene the code loads (Scenes.cs), loads "Start", runs frames at a fixed step and reads
// commands from standard input, one a line:
//   press TYPE METHOD [ARG]   calls a public method of the active component of that type (a button)
//   axis NAME VALUE           sets an input axis        button NAME   presses an input button
//   wait SECONDS              runs frames               show          prints the scene
//   quit
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Runs everything on the main thread: the reader thread only queues input lines, and both
    /// frame steps and command handling happen inside the loop below, one at a time.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            // Builders are registered before the first LoadLevel, so the "Start" builder is known
            // when that scene is loaded.
            Scenes.Register();
            Application.LoadLevel("Start");

            // Console reads block, so a background thread feeds lines into this queue while the
            // main thread keeps running frames. IsBackground lets the process exit even while the
            // reader is still blocked.
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    lines.Add(line);
                // End of input marks the queue complete. IsCompleted turns true only once the
                // remaining queued lines have also been taken, so those lines still run.
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            while (!lines.IsCompleted)
            {
                string line;
                // When no command is waiting, one frame of Engine.FrameStep seconds is run, so the
                // game keeps advancing while idle.
                if (!lines.TryTake(out line))
                {
                    Engine.Run(Engine.FrameStep);
                    continue;
                }
                try
                {
                    if (!Execute(line.Trim()))
                        break;
                }
                catch (Exception e)
                {
                    // Reflection calls wrap an exception thrown by the invoked method in an outer
                    // one, so the inner message is printed when there is one. A failing command is
                    // reported and the loop goes on.
                    Console.WriteLine("error: " + (e.InnerException ?? e).Message);
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns false only for "quit". Blank lines and unknown commands return true. A missing
        /// argument, such as "wait" with no number, throws IndexOutOfRangeException, which Main
        /// prints.
        /// </summary>
        static bool Execute(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return true;
            switch (words[0])
            {
                case "quit":
                    return false;
                case "wait":
                    // Numbers are parsed with the invariant culture, so "0.5" always takes a dot.
                    Engine.Run(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case "axis":
                    Input.SetAxis(words[1], float.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case "button":
                    Input.PressButton(words[1]);
                    break;
                case "press":
                    // Words after the method name are rejoined with single spaces. For example,
                    // "press Foo Bar a  b" passes "a b", because Split dropped the empty entry.
                    Press(words[1], words[2], words.Length > 3 ? string.Join(" ", words.Skip(3)) : null);
                    break;
                case "show":
                    Console.WriteLine("scene " + Application.loadedLevelName);
                    foreach (var root in Engine.Roots)
                        Show(root.transform, "");
                    break;
                default:
                    Console.WriteLine("unknown command: " + words[0]);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Resolves the type by short or full name across every loaded assembly. It takes the first
        /// instance whose GameObject is active in the hierarchy, then the first public method of
        /// that name with no parameters (no arg) or one parameter (with arg). Any First that
        /// matches nothing throws, and Main reports it.
        /// </summary>
        static void Press(string strType, string strMethod, string arg)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .First(t => typeof(Component).IsAssignableFrom(t) && (t.Name == strType || t.FullName == strType));
            var target = Find(type).First(c => c.gameObject.activeInHierarchy);
            MethodInfo method = type.GetMethods().First(m => m.Name == strMethod && m.GetParameters().Length == (arg == null ? 0 : 1));
            object[] args = arg == null ? new object[0] : new[] { Convert(arg, method.GetParameters()[0].ParameterType) };
            method.Invoke(target, args);
            Console.WriteLine("pressed " + target.name + "." + strMethod);
        }

        static Component[] Find(Type type)
        {
            // The generic FindObjectsOfType is found by reflection because the component type is
            // only known at run time. It is closed over that type and invoked with no arguments.
            var find = typeof(UnityEngine.Object).GetMethods().First(m => m.Name == "FindObjectsOfType" && m.IsGenericMethod);
            return ((Array)find.MakeGenericMethod(type).Invoke(null, new object[0])).Cast<Component>().ToArray();
        }

        /// <summary>
        /// Enums are parsed by member name. A component parameter resolves to the first found
        /// component whose GameObject has that name. Anything else goes through ChangeType, so "3"
        /// becomes 3 for an int parameter.
        /// </summary>
        static object Convert(string arg, Type type)
        {
            if (type.IsEnum)
                return Enum.Parse(type, arg);
            if (typeof(Component).IsAssignableFrom(type))
                return Find(type).First(c => c.name == arg);
            return System.Convert.ChangeType(arg, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        static void Show(Transform t, string strParent)
        {
            // An object deactivated on itself is skipped together with its whole subtree.
            if (!t.gameObject.activeSelf)
                return;
            // Paths accumulate from the root, for example "/Canvas/Panel/Label".
            string path = strParent + "/" + t.name;
            string line = path;
            var text = t.GetComponent<Text>();
            if (text != null)
                line += "  text=\"" + text.text + "\"";
            var image = t.GetComponent<Image>();
            if (image != null)
                line += "  fill=" + image.fillAmount.ToString("0.00");
            var group = t.GetComponent<CanvasGroup>();
            if (group != null)
                line += "  alpha=" + group.alpha.ToString("0.00");
            Console.WriteLine(line);
            for (int i = 0; i < t.childCount; ++i)
                Show(t.GetChild(i), path);
        }
    }
}
