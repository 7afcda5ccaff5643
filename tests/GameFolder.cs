using System;
using System.IO;
using GTA;
using Xunit;

// The tests change the current folder and the stand-in's static world.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RealLife.Tests
{
    // Each test plays in a new temporary folder that stands for the game's folder, in an empty
    // world of the GTAIV episode, with what the scripts print captured.
    public abstract class GameFolder : IDisposable
    {
        protected static readonly Vector3 GroundSpot = new Vector3(871.36f, -510.8016f, 14.4663f);
        protected static readonly Vector3 HeliSpot = new Vector3(97.794f, 1416.414f, 9.0675f);
        protected static readonly Vector3 BoatSpot = new Vector3(-944.7957f, 476.6265f, -0.6811f);

        readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly string oldFolder = Directory.GetCurrentDirectory();
        readonly TextWriter oldOut = Console.Out;
        readonly StringWriter output = new StringWriter();

        protected GameFolder()
        {
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
            World.Reset();
            Game.CurrentEpisode = GameEpisode.GTAIV;
            Console.SetOut(output);
        }

        public void Dispose()
        {
            Console.SetOut(oldOut);
            Directory.SetCurrentDirectory(oldFolder);
            Directory.Delete(folder, true);
        }

        protected Player Player
        {
            get { return Game.LocalPlayer; }
        }

        protected void Write(string _path, params string[] _lines)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllLines(_path, _lines);
        }

        protected void SettingsVBM(params string[] _lines)
        {
            Write("scripts/CrimeCity/Settings/Settings_VBM.ini", _lines);
        }

        protected Vehicle Drive(string _model, string _kind, Vector3 _position)
        {
            Vehicle vehicle = World.CreateVehicle(new Model(_model, _kind), _position);
            Player.Character.CurrentVehicle = vehicle;
            return vehicle;
        }

        // What the scripts printed since the last call.
        protected string Printed()
        {
            string printed = output.ToString();
            output.GetStringBuilder().Clear();
            return printed;
        }
    }
}
