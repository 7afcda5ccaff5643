using System;
using System.Collections.Generic;
using GTA;
using GTA.Native;
using System.Windows.Forms;
using System.IO;

namespace RealLife
{
	public class Functions : Script
	{
		const string pathSettings = "scripts/CrimeCity/Settings";
		const string pathSaves = "scripts/CrimeCity/Saves";
		const string pathText = "scripts/CrimeCity/Texts";
		public SettingsFile iniSettings;
		public SettingsFile iniTextVBM;
		public SettingsFile iniSaveVBM;
		public SettingsFile iniSavePR;
		public SettingsFile iniSetVBM;
		public SettingsFile iniSetPR;
		public Ped[] createdPed;
		public Ped[] fetchedPed;
		public Vehicle[] createdVehicle;
		public Vehicle[] fetchedVehicle;
		public Blip[] createdBlip;
		public Blip[] fetchedBlip;
		public Pickup[] createdPickup;
		public Random random = new Random();
		public List<Pickup> createdMoney = new List<Pickup>();

		public Functions()
		{
			iniSettings = SettingsFile.Open( Path.Combine(pathSettings, "Settings.ini") );
			iniTextVBM = SettingsFile.Open( Path.Combine(pathText, "Text_VBM.ini") );
			iniSetVBM = SettingsFile.Open( Path.Combine(pathSettings, "Settings_VBM.ini") );
			iniSetPR = SettingsFile.Open( Path.Combine(pathSettings, "Settings_PR.ini") );

			// Save files open only for these three episodes. Any other episode leaves iniSaveVBM
			// and iniSavePR null.
			if (Game.CurrentEpisode == GameEpisode.GTAIV)
			{
				iniSaveVBM = SettingsFile.Open(Path.Combine(pathSaves, "Save_VBM_GTAIV.ini"));
				iniSavePR = SettingsFile.Open(Path.Combine(pathSaves, "Save_PR_GTAIV.ini"));
			}
			if (Game.CurrentEpisode == GameEpisode.TBOGT)
			{
				iniSaveVBM = SettingsFile.Open(Path.Combine(pathSaves, "Save_VBM_TBOGT.ini"));
				iniSavePR = SettingsFile.Open(Path.Combine(pathSaves, "Save_PR_TBOGT.ini"));
			}
			if (Game.CurrentEpisode == GameEpisode.TLAD)
			{
				iniSaveVBM = SettingsFile.Open(Path.Combine(pathSaves, "Save_VBM_TLAD.ini"));
				iniSavePR = SettingsFile.Open(Path.Combine(pathSaves, "Save_PR_TLAD.ini"));
			}
		}

		public void StartMod(int _wait, bool _disableMaxAmmo)
		{
			Wait(_wait);
			World.UnlockAllIslands();
			Game.DisableMaxAmmoLimit = _disableMaxAmmo;
			// Loads the surroundings at the player's current position, after the wait.
			World.LoadEnvironmentNow(Player.Character.Position);
		}

		public void GetRandomMoney(int _min, int _max)
		{
			// The upper bound is exclusive: (100, 500) gives 100 to 499. Equal bounds always give
			// _min, and _min above _max throws.
			Player.Money += random.Next(_min, _max);
		}

		public void TeleportPlayer(Vector3 _position, float _heading)
		{
			Player.TeleportTo(_position);
			Player.Character.Heading = _heading;
		}
		public Ped[] FetchAllPed()
		{
			// Each call overwrites the previously fetched array.
			fetchedPed = World.GetAllPeds();
			return fetchedPed;
		}

		public Vehicle[] FetchAllVehicle()
		{
			fetchedVehicle = World.GetAllVehicles();
			return fetchedVehicle;
		}

		public Blip[] FetchAllBlip(BlipType _type)
		{
			fetchedBlip = Blip.GetAllBlipsOfType(_type);
			return fetchedBlip;
		}

		public bool PedAroundLocation(Ped _ped, Vector3 _position, float _distance)
		{
			// The bound is inclusive: a ped exactly _distance away counts as inside.
			if (_position.DistanceTo(_ped.Position) <= _distance)
				return true;
			return false;
		}

		public Ped CreatePed(Model _model, Vector3 _position, RelationshipGroup _relation, float _heading = 0f, int[] _info = null)
		{
			Ped _created = World.CreatePed(_model, _position, _relation);
			// Only a heading above zero is applied, so 0 or a negative value keeps the spawn
			// heading.
			if (_heading > 0)
				_created.Heading = _heading;
			// A non-empty array must hold at least three entries: health, armor and money, in that
			// order. Fewer throws IndexOutOfRangeException.
			if (_info != null && _info.Length > 0)
			{
				_created.Health = _info[0];
				_created.Armor = _info[1];
				_created.Money = _info[2];
			}
			return _created;
		}

		public Vehicle CreateVehicle(Model _model, Vector3 _position, float _heading = 0f, int[] _color = null)
		{
			Vehicle _created = World.CreateVehicle(_model, _position);
			// As with peds, a heading of zero or below is ignored.
			if (_heading > 0)
				_created.Heading = _heading;
			// A non-empty array must hold at least four entries: main, feature 1, feature 2 and
			// specular color.
			if (_color != null && _color.Length > 0)
			{
				_created.Color = (ColorIndex)_color[0];
				_created.FeatureColor1 = (ColorIndex)_color[1];
				_created.FeatureColor2 = (ColorIndex)_color[2];
				_created.SpecularColor =  (ColorIndex)_color[3];
			}

			return _created;
		}
		public Pickup CreateMoneyPickup(Vector3 _position, int _value)
		{
			Pickup _created = Pickup.CreateMoneyPickup(_position, _value);
			_created.AttachBlip();
			// Every money pickup is kept here and never removed by this class.
			createdMoney.Add(_created);
			return _created;
		}

		public GTA.Object CreateObject(Model _model, Vector3 _position)
		{
			GTA.Object _created = World.CreateObject(_model, _position);
			_created.AttachBlip();
			return _created;
		}

		public Pickup CreateWeaponPickup(Vector3 _position, Weapon _weapon, int _value)
		{
			return Pickup.CreateWeaponPickup(_position, _weapon, _value);
		}

		public Blip MakeBlip(Vector3 _position, BlipIcon _icon, string _name, BlipColor _color, float _less = 0f)
		{
			// The blip is carried by a hidden, frozen, invincible, non-colliding ped placed 2
			// units below the given point. The ped is not stored, so it stays in the world and
			// only the blip is returned.
			Vector3 _pos = new Vector3(_position.X, _position.Y, _position.Z - 2);
			GTA.Ped ped = World.CreatePed(_pos);
			ped.Visible = false;
			ped.FreezePosition = true;
			ped.Invincible = true;
			ped.BlockPermanentEvents = true;
			ped.PreventRagdoll = true;
			Function.Call("SET_CHAR_COLLISION", ped, false);
			GTA.Blip blip = ped.AttachBlip();
			blip.Icon = _icon;
			blip.Friendly = true;
			blip.Display = BlipDisplay.ArrowAndMap;
			blip.Color = _color;
			blip.ShowOnlyWhenNear = true;
			blip.Name = _name;
			return blip;
		}
		public Blip CreateBlip(Vector3 _position, BlipColor _color, BlipIcon _icon, string _name = null, Pickup _pickup = null, Vehicle _vehicle = null, Ped _ped = null)
		{
			Blip _created;
			// Only the first non-null target is used, in the order pickup, vehicle, ped. The
			// position matters only when all three are null.
			if (_pickup != null)
			{
				_created = Blip.AddBlip(_pickup);
				_created.Color = _color;
				_created.Icon = _icon;
				_created.Name = _name;
			}
			else if (_vehicle != null)
			{
				_created = Blip.AddBlip(_vehicle);
				_created.Color = _color;
				_created.Icon = _icon;
				_created.Name = _name;
			}
			else if (_ped != null)
			{
				_created = Blip.AddBlip(_ped);
				_created.Color = _color;
				_created.Icon = _icon;
				_created.Name = _name;
			}
			else
			{
				// Only position blips get the arrow display and the near-only flag.
				_created = Blip.AddBlip(_position);
				_created.Display = BlipDisplay.ArrowAndMap;
				_created.Color = _color;
				_created.Icon = _icon;
				_created.Name = _name;
				_created.ShowOnlyWhenNear = true;
			}
			return _created;
		}

		public void SetShowText(string _string, int _second = 3)
		{
			// The native takes milliseconds, so the default 3 seconds becomes 3000.
			Function.Call("PRINT_STRING_WITH_LITERAL_STRING_NOW", "STRING", _string, _second * 1000);
		}
	}

}
