/*
 * Drives the plug-in from a text script. Each line of standard input is split on spaces, and its
 * first word picks an action that either feeds input to EngineLoop or changes the World started at
 * the beginning. Only the frame command moves time forward, in fixed steps, and it prints after
 * every step. Unknown or malformed commands are echoed with a leading question mark and reading
 * goes on. Both end of input and quit leave the loop and call Quit.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Runs the plug-in in the example host: one command a line on standard input; each frame
    /// prints what the IMGUI drew and the minimap panel's state.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Each frame step is this fixed sixtieth of a second, not measured time.
        /// </summary>
        private const float FrameTime = 1f / 60f;

        public static void Main()
        {
            World world = World.Start();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                // Only format, argument and index errors are caught. For example, "key" with no
                // name fails on words[1] and prints "? key (message)", then reading goes on. Any
                // other exception ends the program without reaching Quit.
                try
                {
                    if (!Run(world, words)) break;
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
                {
                    Console.WriteLine("? " + line + " (" + e.Message + ")");
                }
            }
            world.Quit();
        }

        private static bool Run(World world, string[] words)
        {
            switch (words[0])
            {
                case "key": EngineLoop.Press(Key(words[1])); break;
                case "hold": EngineLoop.Hold(Key(words[1]), true); break;
                case "release": EngineLoop.Hold(Key(words[1]), false); break;
                // Numbers parse with the invariant culture, so "mouse 10.5 20" needs a dot as the
                // decimal mark whatever the machine's locale; z is always 0.
                case "mouse": Input.mousePosition = new Vector3(Number(words[1]), Number(words[2]), 0f); break;
                case "wheel": EngineLoop.Scroll(Number(words[1])); break;
                case "click": EngineLoop.Click(int.Parse(words[1])); break;
                case "set": EngineLoop.Set(int.Parse(words[1]), words[2]); break;
                case "move":
                    Vector3 p = world.Player.transform.position;
                    // Height is kept: "move 3 4" puts the player at x 3 and z 4 with its old y.
                    world.Player.transform.position = new Vector3(Number(words[1]), p.y, Number(words[2]));
                    break;
                case "map": world.Game._MapID = int.Parse(words[1]); break;
                // Unlike key names, which ignore case, state names must match the enum's case
                // exactly.
                case "state": GameManager.State.Current = Enum.Parse<GameState.EGameState>(words[1]); break;
                case "server": world.Runner.IsServer = words[1] == "on"; break;
                case "frame":
                    // With no count, one frame runs; "frame 0" or a negative count runs none and
                    // prints nothing.
                    int frames = words.Length > 1 ? int.Parse(words[1]) : 1;
                    for (int i = 0; i < frames; i++)
                    {
                        EngineLoop.Frame(FrameTime);
                        Console.Write(EngineLoop.GuiText);
                        Console.WriteLine(world.MinimapState());
                    }
                    break;
                case "quit": return false;
                default: Console.WriteLine("? " + string.Join(" ", words)); break;
            }
            return true;
        }

        private static KeyCode Key(string name) => Enum.Parse<KeyCode>(name, true);

        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
    }
}
