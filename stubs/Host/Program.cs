// Stand-in of the game and its .NET script hook, not the game: sets the episode, constructs every
// script class of the scripts' assembly, then plays the game's part from the commands read on
// standard input, one a line (see README.md). Run it from the repository root, which stands for
// the game's folder that the scripts' paths start from.
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GTA;

namespace Host
{
    static class Program
    {
        static readonly List<Script> scripts = new List<Script>();
        static Vehicle last;
        static int frame;

        static void Main(string[] _args)
        {
            Game.CurrentEpisode = (GameEpisode)Enum.Parse(typeof(GameEpisode), _args.Length > 0 ? _args[0] : "GTAIV", true);
            foreach (Type type in typeof(RealLife.Main).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Script))))
                Run(() => scripts.Add((Script)Activator.CreateInstance(type, true)));

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 0)
                    Run(() => Command(words));
            }
        }

        static void Command(string[] _words)
        {
            switch (_words[0])
            {
                case "step":
                    for (int n = _words.Length > 1 ? int.Parse(_words[1]) : 1; n > 0; n--)
                    {
                        frame++;
                        // Unlike the game's real-time clock, a step stands for 100 ms, and a
                        // script ticks when the step's 100 ms span holds a multiple of its
                        // Interval. For example, Interval 250 ticks at steps 3, 5, 8 and 10, and
                        // Interval 0 or less ticks every step.
                        foreach (Script script in scripts.Where(s => frame * 100 % Math.Max(s.Interval, 1) < 100))
                            Run(script.RaiseTick);
                        // A key counts as pressed for one step only, unlike the game, where it
                        // stays down until released.
                        Game.HeldKeys.Clear();
                    }
                    break;
                case "draw":
                    GraphicsEventArgs e = new GraphicsEventArgs();
                    foreach (Script script in scripts)
                        Run(() => script.RaisePerFrameDrawing(e));
                    break;
                case "key":
                    Game.HeldKeys.Add((Keys)Enum.Parse(typeof(Keys), _words[1], true));
                    break;
                case "drive":
                    last = World.CreateVehicle(new Model(_words[1], _words[2]), Position(_words, 3));
                    Game.LocalPlayer.Character.CurrentVehicle = last;
                    break;
                case "ped":
                    World.CreatePed(new Model("ped"), Position(_words, 2), (RelationshipGroup)Enum.Parse(typeof(RelationshipGroup), _words[1], true));
                    break;
                case "set":
                    object target = new object[] { last, Game.LocalPlayer, Game.LocalPlayer.Character }
                        .First(t => t != null && t.GetType().GetProperty(_words[1]) != null);
                    PropertyInfo property = target.GetType().GetProperty(_words[1]);
                    property.SetValue(target, Convert.ChangeType(_words[2], property.PropertyType, CultureInfo.InvariantCulture));
                    break;
                case "time":
                    World.CurrentDayTime = TimeSpan.Parse(_words[1], CultureInfo.InvariantCulture);
                    break;
                case "save":
                    Game.SaveCompleted = true;
                    break;
                case "show":
                    Console.WriteLine("Money $" + Game.LocalPlayer.Money + ", wanted level " + Game.LocalPlayer.WantedLevel);
                    foreach (BlipType type in Enum.GetValues(typeof(BlipType)))
                        foreach (Blip blip in Blip.GetAllBlipsOfType(type))
                            Console.WriteLine(blip);
                    break;
                default:
                    Console.WriteLine("? step [N], draw, key NAME, drive MODEL car|bike|heli|boat X Y Z, ped GROUP X Y Z, set NAME VALUE, time H:MM, save, show");
                    break;
            }
        }

        static Vector3 Position(string[] _words, int _first)
        {
            float[] xyz = _words.Skip(_first).Take(3).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(xyz[0], xyz[1], xyz[2]);
        }

        // An exception from a script is printed, and the game goes on.
        static void Run(Action _action)
        {
            try
            {
                _action();
            }
            catch (Exception ex)
            {
                Console.WriteLine("! " + (ex is TargetInvocationException ? ex.InnerException : ex).Message);
            }
        }
    }
}
