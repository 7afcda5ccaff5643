// Stand-in of the game's .NET script hook API (namespaces GTA and GTA.Native), not the hook
// itself: only what the scripts in src/ call, over plain in-memory game state that the host
// stand-in (stubs/Host) and the tests set. What the game would do on screen is printed, a line a
// call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace GTA
{
    public enum GameEpisode
    {
        GTAIV, TLAD, TBOGT
    }

    public enum RelationshipGroup
    {
        Civilian, Prostitute
    }

    public enum BlipType
    {
        Coordinate, Ped, Vehicle, Pickup, Object
    }

    public enum BlipColor
    {
        White, Red, Green, Blue, Pink
    }

    public enum BlipIcon
    {
        Misc_Destination, Building_Garage, Transport_Helicopter, Transport_Boat
    }

    public enum BlipDisplay
    {
        ArrowAndMap
    }

    public enum DoorLock
    {
        None, CannotBeOpenedFromInsideOrOutside
    }

    public enum FontScaling
    {
        Pixel
    }

    public enum ColorIndex
    {
    }

    public enum Weapon
    {
    }

    public delegate void GraphicsEventHandler(object sender, GraphicsEventArgs e);

    public delegate void ScriptCommandDelegate(Script sender, ObjectCollection parameter);

    public class Script
    {
        // Every script constructed, for SendScriptCommand.
        static readonly List<Script> scripts = new List<Script>();
        readonly Dictionary<string, ScriptCommandDelegate> commands = new Dictionary<string, ScriptCommandDelegate>();

        public event EventHandler Tick;
        public event GraphicsEventHandler PerFrameDrawing;

        public Script()
        {
            scripts.Add(this);
        }

        public int Interval { get; set; }
        public Guid GUID { get; protected set; }
        public Player Player
        {
            get { return Game.LocalPlayer; }
        }

        // The stand-in has no frames to let pass.
        public void Wait(int _milliseconds)
        {
        }

        public bool Exists(object _thing)
        {
            Entity entity = _thing as Entity;
            return _thing != null && (entity == null || entity.inWorld);
        }

        public void BindScriptCommand(string _name, ScriptCommandDelegate _handler)
        {
            commands[_name] = _handler;
        }

        public void SendScriptCommand(string _guid, string _name, params object[] _parameters)
        {
            Script target = scripts.LastOrDefault(s => s.GUID == new Guid(_guid) && s.commands.ContainsKey(_name));
            if (target != null)
                target.commands[_name](this, new ObjectCollection(_parameters));
        }

        // The hook's part: the host stand-in and the tests call these.
        public void RaiseTick()
        {
            if (Tick != null)
                Tick(this, EventArgs.Empty);
        }

        public void RaisePerFrameDrawing(GraphicsEventArgs _e)
        {
            if (PerFrameDrawing != null)
                PerFrameDrawing(this, _e);
        }
    }

    public class ObjectCollection
    {
        readonly object[] items;

        public ObjectCollection(object[] _items)
        {
            items = _items;
        }

        public T Convert<T>(int _index)
        {
            return (T)items[_index];
        }
    }

    public static class Game
    {
        public static GameEpisode CurrentEpisode { get; set; }
        public static bool DisableMaxAmmoLimit { get; set; }
        // Set by the host stand-in and the tests: the player, the keys held, whether a save completed.
        public static Player LocalPlayer = new Player();
        public static readonly List<Keys> HeldKeys = new List<Keys>();
        public static bool SaveCompleted { get; set; }

        public static bool isKeyPressed(Keys _key)
        {
            return HeldKeys.Contains(_key);
        }

        /// <summary>
        /// The save finishes at once here and SaveCompleted turns true; in the game an autosave is
        /// not finished when the call returns.
        /// </summary>
        public static void DoAutoSave()
        {
            Console.WriteLine("Game.DoAutoSave");
            SaveCompleted = true;
        }
    }

    public static class World
    {
        internal static List<Entity> entities = new List<Entity>();
        internal static List<Blip> blips = new List<Blip>();

        public static TimeSpan CurrentDayTime { get; set; }

        // An empty world and a new player, for the tests.
        public static void Reset()
        {
            entities.Clear();
            blips.Clear();
            CurrentDayTime = TimeSpan.Zero;
            Game.LocalPlayer = new Player();
            Game.HeldKeys.Clear();
            Game.SaveCompleted = false;
        }

        public static Ped[] GetAllPeds()
        {
            return entities.OfType<Ped>().ToArray();
        }

        public static Vehicle[] GetAllVehicles()
        {
            return entities.OfType<Vehicle>().ToArray();
        }

        public static Ped CreatePed(Vector3 _position)
        {
            return Add(new Ped { Position = _position });
        }

        /// <summary>
        /// The model is ignored and the ped gets only the position and group, while the hook spawns
        /// a ped of the given model.
        /// </summary>
        public static Ped CreatePed(Model _model, Vector3 _position, RelationshipGroup _group)
        {
            return Add(new Ped { Position = _position, RelationshipGroup = _group });
        }

        public static Vehicle CreateVehicle(Model _model, Vector3 _position)
        {
            return Add(new Vehicle { Model = _model, Position = _position });
        }

        /// <summary>
        /// The model is ignored here, unlike the hook, which creates an object of that model.
        /// </summary>
        public static Object CreateObject(Model _model, Vector3 _position)
        {
            return Add(new Object { Position = _position });
        }

        /// <summary>
        /// Does nothing here, while the hook unlocks all of the map's islands.
        /// </summary>
        public static void UnlockAllIslands()
        {
        }

        /// <summary>
        /// Does nothing here, while the hook loads the world around the position at once.
        /// </summary>
        public static void LoadEnvironmentNow(Vector3 _position)
        {
        }

        internal static T Add<T>(T _entity) where T : Entity
        {
            _entity.inWorld = true;
            entities.Add(_entity);
            return _entity;
        }
    }

    public class Player
    {
        public Ped Character { get; } = new Ped();
        public int Money { get; set; }
        public int WantedLevel { get; set; }

        public void TeleportTo(Vector3 _position)
        {
            Character.Position = _position;
        }
    }

    public class Entity
    {
        internal bool inWorld;

        public virtual Vector3 Position { get; set; }
        public float Heading { get; set; }

        public Blip AttachBlip()
        {
            return Blip.AddBlip(this);
        }
    }

    public class Ped : Entity
    {
        public int Health { get; set; } = 200;
        public int Armor { get; set; }
        public int Money { get; set; }
        public bool Visible { get; set; } = true;
        public bool FreezePosition { get; set; }
        public bool Invincible { get; set; }
        public bool BlockPermanentEvents { get; set; }
        public bool PreventRagdoll { get; set; }
        public RelationshipGroup RelationshipGroup { get; set; }
        public bool isGettingIntoAVehicle { get; set; }
        public bool isGettingUp { get; set; }
        public bool isInAir { get; set; }
        public bool isInCombat { get; set; }
        public bool isInWater { get; set; }
        public bool isOnFire { get; set; }
        public bool isRagdoll { get; set; }
        public bool isShooting { get; set; }
        public bool isSwimming { get; set; }
        public Vehicle CurrentVehicle { get; set; }
        public PedTasks Task { get; } = new PedTasks();

        public bool isAlive
        {
            get { return Health > 0; }
        }

        public bool isAliveAndWell
        {
            get { return isAlive; }
        }

        public override Vector3 Position
        {
            get { return CurrentVehicle != null ? CurrentVehicle.Position : base.Position; }
            set { base.Position = value; }
        }

        public bool isInVehicle()
        {
            return CurrentVehicle != null;
        }

        public void LeaveVehicle()
        {
            // The ped stays where the vehicle is.
            Position = Position;
            CurrentVehicle = null;
            Console.WriteLine("Ped.LeaveVehicle");
        }
    }

    public class PedTasks
    {
        public void UseMobilePhone()
        {
            Console.WriteLine("Task.UseMobilePhone");
        }

        public void PutAwayMobilePhone()
        {
            Console.WriteLine("Task.PutAwayMobilePhone");
        }
    }

    public class Vehicle : Entity
    {
        public Model Model { get; set; }
        public ColorIndex Color { get; set; }
        public ColorIndex FeatureColor1 { get; set; }
        public ColorIndex FeatureColor2 { get; set; }
        public ColorIndex SpecularColor { get; set; }
        public float Speed { get; set; }
        public int Health { get; set; } = 1000;
        public float EngineHealth { get; set; } = 1000;
        public float PetrolTankHealth { get; set; } = 1000;
        public bool isOnFire { get; set; }
        public bool isRequiredForMission { get; set; }
        public bool isOnScreen { get; set; } = true;
        public bool EngineRunning { get; set; } = true;
        public DoorLock DoorLock { get; set; }

        /// <summary>
        /// Does nothing here, while the hook closes the vehicle's doors.
        /// </summary>
        public void CloseAllDoors()
        {
        }

        public void Delete()
        {
            inWorld = false;
            World.entities.Remove(this);
            Console.WriteLine("Vehicle.Delete " + Model);
        }
    }

    public class Object : Entity
    {
    }

    public class Pickup : Entity
    {
        /// <summary>
        /// The amount is ignored and the pickup holds no money, unlike the hook's money pickup of
        /// that value.
        /// </summary>
        public static Pickup CreateMoneyPickup(Vector3 _position, int _value)
        {
            return World.Add(new Pickup { Position = _position });
        }

        /// <summary>
        /// The weapon and ammo are ignored here, unlike the hook, whose pickup gives that weapon.
        /// </summary>
        public static Pickup CreateWeaponPickup(Vector3 _position, Weapon _weapon, int _ammo)
        {
            return World.Add(new Pickup { Position = _position });
        }
    }

    public class Model
    {
        readonly string name;
        // "car", "bike", "heli" or "boat" for a vehicle's model.
        readonly string kind;

        public Model(string _name, string _kind = "")
        {
            name = _name;
            kind = _kind;
        }

        public bool isCar
        {
            get { return kind == "car"; }
        }

        public bool isBike
        {
            get { return kind == "bike"; }
        }

        public bool isHelicopter
        {
            get { return kind == "heli"; }
        }

        public bool isBoat
        {
            get { return kind == "boat"; }
        }

        public override string ToString()
        {
            return name;
        }
    }

    public class Blip
    {
        Entity target;
        Vector3 point;

        public BlipType Type { get; private set; }
        public BlipColor Color { get; set; }
        public BlipIcon Icon { get; set; }
        public string Name { get; set; }
        public BlipDisplay Display { get; set; }
        public bool Friendly { get; set; }
        public bool ShowOnlyWhenNear { get; set; }

        public Vector3 Position
        {
            get { return target != null ? target.Position : point; }
        }

        public static Blip AddBlip(Entity _target)
        {
            BlipType type = _target is Ped ? BlipType.Ped : _target is Vehicle ? BlipType.Vehicle
                : _target is Pickup ? BlipType.Pickup : BlipType.Object;
            return Add(new Blip { target = _target, Type = type });
        }

        public static Blip AddBlip(Vector3 _point)
        {
            return Add(new Blip { point = _point, Type = BlipType.Coordinate });
        }

        public static Blip[] GetAllBlipsOfType(BlipType _type)
        {
            return World.blips.Where(b => b.Type == _type).ToArray();
        }

        static Blip Add(Blip _blip)
        {
            World.blips.Add(_blip);
            return _blip;
        }

        public override string ToString()
        {
            return Type + " blip " + Color + " " + Icon + " \"" + Name + "\" at " + Position + (ShowOnlyWhenNear ? ", only when near" : "");
        }
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float _x, float _y, float _z)
        {
            X = _x;
            Y = _y;
            Z = _z;
        }

        public float DistanceTo(Vector3 _other)
        {
            float dx = X - _other.X, dy = Y - _other.Y, dz = Z - _other.Z;
            return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public override string ToString()
        {
            return X + " " + Y + " " + Z;
        }
    }

    // A real INI file: [section] lines, then name=value lines.
    public class SettingsFile
    {
        readonly string path;
        Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        SettingsFile(string _path)
        {
            path = _path;
        }

        public static SettingsFile Open(string _path)
        {
            return new SettingsFile(_path);
        }

        // Rereads the file; a missing file is empty.
        public void Load()
        {
            sections.Clear();
            if (!File.Exists(path))
                return;
            Dictionary<string, string> section = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = Section(line.Substring(1, line.Length - 2).Trim());
                else if (section != null && equals > 0 && !line.StartsWith(";"))
                    section[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, Dictionary<string, string>> section in sections)
            {
                lines.Add("[" + section.Key + "]");
                lines.AddRange(section.Value.Select(pair => pair.Key + "=" + pair.Value));
            }
            File.WriteAllLines(path, lines);
        }

        public string GetValueString(string _name, string _section, string _default)
        {
            Dictionary<string, string> section;
            string value;
            return sections.TryGetValue(_section, out section) && section.TryGetValue(_name, out value) ? value : _default;
        }

        public int GetValueInteger(string _name, string _section, int _default)
        {
            int value;
            return int.TryParse(GetValueString(_name, _section, null), out value) ? value : _default;
        }

        public Keys GetValueKey(string _name, string _section, Keys _default)
        {
            Keys value;
            return Enum.TryParse(GetValueString(_name, _section, null), true, out value) ? value : _default;
        }

        public void SetValue(string _name, string _section, object _value)
        {
            Section(_section)[_name] = _value.ToString();
        }

        Dictionary<string, string> Section(string _name)
        {
            if (!sections.ContainsKey(_name))
                sections[_name] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            return sections[_name];
        }
    }

    public class Texture
    {
        readonly int size;

        /// <summary>
        /// Only the byte count is kept for printing, while the hook decodes the bytes into an image
        /// it can draw.
        /// </summary>
        public Texture(byte[] _data)
        {
            size = _data.Length;
        }

        public override string ToString()
        {
            return "texture of " + size + " bytes";
        }
    }

    public class Font
    {
        readonly string name;
        readonly float height;

        /// <summary>
        /// Scaling, bold and italic are ignored and only name and height are kept for printing,
        /// unlike the hook's font, which renders with them.
        /// </summary>
        public Font(string _name, float _height, FontScaling _scaling, bool _bold, bool _italic)
        {
            name = _name;
            height = _height;
        }

        public override string ToString()
        {
            return name + " " + height;
        }
    }

    public class GraphicsEventArgs : EventArgs
    {
        public Graphics Graphics { get; } = new Graphics();
    }

    public class Graphics
    {
        public void DrawSprite(Texture _texture, float _x, float _y, float _width, float _height, float _rotation)
        {
            Console.WriteLine("DrawSprite " + _texture + " at " + _x + " " + _y + ", " + _width + "x" + _height);
        }

        public void DrawText(string _text, float _x, float _y, System.Drawing.Color _color, Font _font)
        {
            Console.WriteLine("DrawText \"" + _text + "\" at " + _x + " " + _y + ", " + _color.Name + ", " + _font);
        }
    }
}

namespace GTA.Native
{
    public static class Function
    {
        /// <summary>
        /// Only prints the call: no game native runs, so natives that would change the game have no
        /// effect here.
        /// </summary>
        public static void Call(string _name, params object[] _arguments)
        {
            Console.WriteLine("Function.Call " + _name + "(" + string.Join(", ", _arguments) + ")");
        }

        // DID_SAVE_COMPLETE_SUCCESSFULLY is the only native with an answer here.
        public static T Call<T>(string _name, params object[] _arguments)
        {
            if (_name == "DID_SAVE_COMPLETE_SUCCESSFULLY")
                return (T)(object)Game.SaveCompleted;
            Call(_name, _arguments);
            // Any native other than that one gives default(T) here (0, false or null), not the
            // game's answer.
            return default(T);
        }
    }
}
