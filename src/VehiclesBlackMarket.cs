/*
 * Runs a vehicle black market: the player drives a car, bike, helicopter or boat to one of the
 * blipped spots for its kind and sells it for a price from the settings INI. The constructor loads
 * settings, texts and saved totals, and places the spots, but subscribes UpdateFlow only when the
 * market is enabled. Each tick, UpdateFlow sends Stats to the phone script, saves them after a
 * completed game save, runs down the cooldown and calls SellVehicle when the player is at a spot.
 * SellVehicle refuses or applies damage cuts, then takes the vehicle, pays and restarts the
 * cooldown that CheckTimer reads.
 */
using System;

using GTA;
using GTA.Native;
using System.Windows.Forms;

using RealLife;

namespace RealLife
{
    public class VehiclesBlackMarket : GTA.Script
    {
        /// <summary>
        /// Helper holding the three INI handles used here: settings and prices, texts, and saved
        /// totals.
        /// </summary>
        public Functions f = new Functions();
        /// <summary>
        /// Sizes of the three spot arrays; the ground count is also the bound of the count guard in
        /// all three passes.
        /// </summary>
        private const int spotCount = 5;
        private const int helispotCount = 3;
        private const int boatspotCount = 3;

        /// <summary>
        /// Seconds between sales, from SETTINGS with a default of 60; SellVehicle converts it to
        /// milliseconds for timer, and 0 means no wait.
        /// </summary>
        private int CoolDownTime;
        private string MissionText;
        private string BurningText;
        private string WantedText;
        private string NoWorthText;
        private string NoValueText;
        private string Wait1Text;
        private string Wait2Text;
        private string ParkText;
        private string VehiculeBMtext;
        private string HelicoBMText;
        private string BoatBMText;
        private string YouSoldText;
        private string YouSoldForText;

        /// <summary>
        /// Only 1 enables the market; any other value leaves the script idle, with no texts, blips,
        /// loaded totals or tick handler.
        /// </summary>
        private int VehiclesBlackMarket_Enabled;
        /// <summary>
        /// When 1, Game.DoAutoSave runs after each completed sale.
        /// </summary>
        private int AutoSaveEnabled;

        private Ped currentPlayer;

        private Vehicle currentVehicle;
        /// <summary>
        /// Last sold vehicle; UpdateFlow deletes it once it is off screen while the cooldown is
        /// still running.
        /// </summary>
        private Vehicle lastVehicle;

        /// <summary>
        /// Type names for the sale message: 0 car, 1 bike, 2 helicopter, 3 boat.
        /// </summary>
        private string[] VehicleTypeText = new string[4];
        /// <summary>
        /// Totals: 0 cars, 1 bikes, 2 helicopters, 3 boats sold, 4 money gained; loaded from and
        /// saved to the Stats section and sent to the phone script.
        /// </summary>
        public int[] Stats = new int[5];

        private Vector3[] spots = new Vector3[spotCount];
        private Blip[] spotBlips = new Blip[spotCount];

        private Vector3[] helispots = new Vector3[helispotCount];
        private Blip[] helispotBlips = new Blip[helispotCount];

        private Vector3[] boatspots = new Vector3[boatspotCount];
        private Blip[] boatspotBlips = new Blip[boatspotCount];

        /// <summary>
        /// Cooldown left in milliseconds; a sale sets it to CoolDownTime * 1000 and each tick
        /// lowers it by 100, so 60 seconds gives 60000 and reaches 0 after 600 ticks.
        /// </summary>
        private int timer = 0;
        private int count = 0;

        public VehiclesBlackMarket()
        {
            f.StartMod(1000, false);
            f.iniSetVBM.Load();
            CoolDownTime = f.iniSetVBM.GetValueInteger("CoolDownTime", "SETTINGS", 60);
            AutoSaveEnabled = f.iniSetVBM.GetValueInteger("AutoSaveAfterJob", "SETTINGS", 1);

            VehiclesBlackMarket_Enabled = f.iniSetVBM.GetValueInteger("VehiclesBlackMarket_Enabled", "SETTINGS", 1);

            if (VehiclesBlackMarket_Enabled == 1)
            {
                f.iniTextVBM.Load();
                MissionText = f.iniTextVBM.GetValueString("MissionText", "Text", "Couldn't sell that vehicle, it's needed for a mission!");
                BurningText = f.iniTextVBM.GetValueString("BurningText", "Text", "Couldn't sell a burning vehicle!");
                WantedText = f.iniTextVBM.GetValueString("WantedText", "Text", "Can't sell a vehicle while wanted by the cops!");
                NoWorthText = f.iniTextVBM.GetValueString("NoWorthText", "Text", "Can't sell a wrecked vehicle!");
                NoValueText = f.iniTextVBM.GetValueString("NoValueText", "Text", "No value has been set for this vehicle, check the INI file!");
                YouSoldText = f.iniTextVBM.GetValueString("YouSoldText", "Text", "You sold a");
                Wait1Text = f.iniTextVBM.GetValueString("Wait1Text", "Text", "Wait");
                Wait2Text = f.iniTextVBM.GetValueString("Wait2Text", "Text", "second(s) for selling an other vehicle!");
                ParkText = f.iniTextVBM.GetValueString("ParkText", "Text", "Park the vehicle!");
                VehiculeBMtext = f.iniTextVBM.GetValueString("VehiculeBMtext", "Text", "Vehicle BlackMarket");
                HelicoBMText = f.iniTextVBM.GetValueString("HelicoBMText", "Text", "Helicopter BlackMarket");
                BoatBMText = f.iniTextVBM.GetValueString("BoatBMText", "Text", "Boat BlackMarket");
                YouSoldForText = f.iniTextVBM.GetValueString("SoldFor", "Text", "for $");
                VehicleTypeText[0] = f.iniTextVBM.GetValueString("Car", "Text", "Car");
                VehicleTypeText[1] = f.iniTextVBM.GetValueString("Bike", "Text", "Bike");
                VehicleTypeText[2] = f.iniTextVBM.GetValueString("Helicopter", "Text", "Helicopter");
                VehicleTypeText[3] = f.iniTextVBM.GetValueString("Boat", "Text", "Boat");

                // Missing keys default to 0, so without saved totals counting starts from zero.
                f.iniSaveVBM.Load();
                Stats[0] = f.iniSaveVBM.GetValueInteger("TotalCarSold", "Stats", 0);
                Stats[1] = f.iniSaveVBM.GetValueInteger("TotalBikeSold", "Stats", 0);
                Stats[2] = f.iniSaveVBM.GetValueInteger("TotalHelicoSold", "Stats", 0);
                Stats[3] = f.iniSaveVBM.GetValueInteger("TotalBoatSold", "Stats", 0);
                Stats[4] = f.iniSaveVBM.GetValueInteger("TotalMoneyGain", "Stats", 0);

                // The blips carry the loaded text names, so the texts must be read before this
                // point.
                SetGroundSpotPosition(VehiculeBMtext);
                SetHelicoSpotPosition(HelicoBMText);
                SetSeaSpotPosition(BoatBMText);

                Interval = 100;
                Tick += new EventHandler(UpdateFlow);
            }

        }
        public void UpdateFlow(object sender, EventArgs a)
        {
            // Sends the whole Stats array every tick to the GUID under which Main binds SendStats.
            this.SendScriptCommand("5401624e-efd5-4e52-8846-6cca81d4d915", "SendStats", Stats);

            currentPlayer = Player.Character;

            // Totals reach the save INI only when the native reports a completed save, so sales
            // since the last save stay unwritten until the next one.
            if (Function.Call<bool>("DID_SAVE_COMPLETE_SUCCESSFULLY"))
            {
                f.iniSaveVBM.SetValue("TotalCarSold", "Stats", Stats[0]);
                f.iniSaveVBM.SetValue("TotalBikeSold", "Stats", Stats[1]);
                f.iniSaveVBM.SetValue("TotalHelicoSold", "Stats", Stats[2]);
                f.iniSaveVBM.SetValue("TotalBoatSold", "Stats", Stats[3]);
                f.iniSaveVBM.SetValue("TotalMoneyGain", "Stats", Stats[4]);
                f.iniSaveVBM.Save();
            }

            // Without arguments, CheckTimer only reports whether timer is still above 0 and shows
            // no message.
            if (CheckTimer())
            {
                timer -= 100;

                // The sold vehicle is removed only while the cooldown runs and only when it is off
                // screen; after timer reaches 0 it is left in the world.
                if (Exists(lastVehicle))
                    if (!lastVehicle.isOnScreen)
                        lastVehicle.Delete();
            }

            // count is reset before each ground, air and sea pass; the count < spotCount guard
            // never trips for these arrays of 5 and 3 spots.
            count = 0;

            // A player on foot skips every spot check.
            if (currentPlayer.isInVehicle())
            {
                int vehiclePrice = 0;
                currentVehicle = currentPlayer.CurrentVehicle;

                if (currentVehicle.Model.isCar || currentVehicle.Model.isBike)
                {
                    foreach (Vector3 spot in spots)
                    {
                        if (count < spotCount)
                        {
                            // The settings INI is reloaded for every spot, so price edits made
                            // while the game runs apply on the next tick.
                            f.iniSetVBM.Load();
                            // Prices are keyed by the model's string form in GROUND_VEHICLE; a
                            // missing key gives 0, which SellVehicle answers with NoValueText.
                            vehiclePrice = f.iniSetVBM.GetValueInteger(currentVehicle.Model.ToString(), "GROUND_VEHICLE", 0);

                            // Within range of a spot, CheckTimer(true) shows the wait and blocks
                            // the sale while timer is above 0 and CoolDownTime is positive;
                            // otherwise the vehicle is offered for sale.
                            if (f.PedAroundLocation(currentPlayer, spot, 5f))
                                if (!CheckTimer(true))
                                    SellVehicle(currentVehicle, vehiclePrice);

                            count++;
                        }
                        else
                            count = 0;
                    }
                }

                // Helicopters are priced from AIR_VEHICLE and checked against the three helipad
                // spots.
                if (currentVehicle.Model.isHelicopter)
                {
                    foreach (Vector3 spot in helispots)
                    {
                        if (count < spotCount)
                        {
                            f.iniSetVBM.Load();
                            vehiclePrice = f.iniSetVBM.GetValueInteger(currentVehicle.Model.ToString(), "AIR_VEHICLE", 0);

                            if (f.PedAroundLocation(currentPlayer, spot, 5f))
                                if (!CheckTimer(true))
                                    SellVehicle(currentVehicle, vehiclePrice);

                            count++;
                        }
                        else
                            count = 0;
                    }
                }


                // Boats are priced from SEA_VEHICLE and checked against the three boat spots.
                if (currentVehicle.Model.isBoat)
                {
                    foreach (Vector3 spot in boatspots)
                    {
                        if (count < spotCount)
                        {
                            f.iniSetVBM.Load();
                            vehiclePrice = f.iniSetVBM.GetValueInteger(currentVehicle.Model.ToString(), "SEA_VEHICLE", 0);

                            if (f.PedAroundLocation(currentPlayer, spot, 5f))
                                if (!CheckTimer(true))
                                    SellVehicle(currentVehicle, vehiclePrice);

                            count++;
                        }
                        else
                            count = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the five ground spots for the running episode and gives each a green garage blip.
        /// Only one episode matches, so the blocks never overlap; for any other episode the spots
        /// keep their zero default.
        /// </summary>
        private void SetGroundSpotPosition(string _name)
        {
            bool customVehicleSpotsEnabled = false;

            if (Game.CurrentEpisode == GameEpisode.TLAD)
            {
                spots[0] = new Vector3(-1745.182f, 334.0883f, 25.5127f);      // Rancho Blvd
                spots[1] = new Vector3(-281.4264f, 1555.404f, 19.9528f);     // Mt. Jassad
                spots[2] = new Vector3(475.1837f, 1325.739f, 2.2203f);       // Bay City Ave
                spots[3] = new Vector3(-3.346f, -184.8962f, 14.1361f);       // Ulsa Blvd
                spots[4] = new Vector3(1668.311f, 597.6592f, 29.2024f);      // south of dingy burger
            }

            if (Game.CurrentEpisode == GameEpisode.TBOGT)
            {
                spots[0] = new Vector3(-420.4937f, 1381.117f, 14.8863f);      // Stoutcalf Rd
                spots[1] = new Vector3(-1399.429f, -277.8431f, 2.3069f);     // Beachside Blvd
                spots[2] = new Vector3(475.1837f, 1325.739f, 2.2203f);       // Bay City Ave
                spots[3] = new Vector3(-3.346f, -184.8962f, 14.1361f);       // Ulsa Blvd
                spots[4] = new Vector3(1668.311f, 597.6592f, 29.2024f);      // south of dingy burger
            }

            // customVehicleSpotsEnabled is a local fixed at false, so this block applies only for
            // GTAIV.
            if (Game.CurrentEpisode == GameEpisode.GTAIV || customVehicleSpotsEnabled)
            {  // lc
                spots[0] = new Vector3(871.36f, -510.8016f, 14.4663f);       // Underground Street
                spots[1] = new Vector3(-281.4264f, 1555.404f, 19.9528f);     // Mt. Jassad
                spots[2] = new Vector3(475.1837f, 1325.739f, 2.2203f);       // Bay City Ave
                spots[3] = new Vector3(-3.346f, -184.8962f, 14.1361f);       // Ulsa Blvd
                spots[4] = new Vector3(-1399.429f, -277.8431f, 2.3069f);     // Beachside Blvd
            }

            // Blips follow the same index order as the spots, so spotBlips[i] marks spots[i].
            spotBlips[0] = f.MakeBlip(spots[0], BlipIcon.Building_Garage, _name, BlipColor.Green);
            spotBlips[1] = f.MakeBlip(spots[1], BlipIcon.Building_Garage, _name, BlipColor.Green);
            spotBlips[2] = f.MakeBlip(spots[2], BlipIcon.Building_Garage, _name, BlipColor.Green);
            spotBlips[3] = f.MakeBlip(spots[3], BlipIcon.Building_Garage, _name, BlipColor.Green);
            spotBlips[4] = f.MakeBlip(spots[4], BlipIcon.Building_Garage, _name, BlipColor.Green);
        }

        /// <summary>
        /// The three helipads are the same in every episode, each with a blue helicopter blip.
        /// </summary>
        private void SetHelicoSpotPosition(string _name)
        {
            helispots[0] = new Vector3(97.794f, 1416.414f, 9.0675f);        // Heliport SE Algonquin
            helispotBlips[0] = f.MakeBlip(helispots[0], BlipIcon.Transport_Helicopter, _name, BlipColor.Blue);

            helispots[1] = new Vector3(2785.924f, 423.8642f, 5.8126f);
            helispotBlips[1] = f.MakeBlip(helispots[1], BlipIcon.Transport_Helicopter, _name, BlipColor.Blue);

            helispots[2] = new Vector3(-1209.075f, 1884.542f, 18.7807f);     // Reservoir
            helispotBlips[2] = f.MakeBlip(helispots[2], BlipIcon.Transport_Helicopter, _name, BlipColor.Blue);
        }

        /// <summary>
        /// The three boat spots are also fixed, each with a red boat blip.
        /// </summary>
        private void SetSeaSpotPosition(string _name)
        {
            boatspots[0] = new Vector3(-944.7957f, 476.6265f, -0.6811f);    // Marina
            boatspotBlips[0] = f.MakeBlip(boatspots[0], BlipIcon.Transport_Boat, _name, BlipColor.Red);

            boatspots[1] = new Vector3(-51.8203f, -971.9933f, -0.8555f);    // Francis Int.
            boatspotBlips[1] = f.MakeBlip(boatspots[1], BlipIcon.Transport_Boat, _name, BlipColor.Red);

            boatspots[2] = new Vector3(1651.769f, 1183.575f, -0.5023f);     // PI-2
            boatspotBlips[2] = f.MakeBlip(boatspots[2], BlipIcon.Transport_Boat, _name, BlipColor.Red);
        }

        /// <summary>
        /// Runs its checks in a fixed order, and the first one that fails shows its message and
        /// ends the call: mission vehicle, burning, wanted level, a moving car or bike, then a
        /// price of 0. Helicopters and boats skip the speed check.
        /// </summary>
        private void SellVehicle(Vehicle _vehicle, int _vehicleValue)
        {
            if (_vehicle.isRequiredForMission)
            {
                f.SetShowText(MissionText, 3);
            }
            else
                if (_vehicle.isOnFire)
                {
                    f.SetShowText(BurningText, 3);
                }
                else
                    if (Player.WantedLevel > 0)
                    {
                        f.SetShowText(WantedText, 3);
                    }
                    else
                        if (_vehicle.Speed > 0 && (_vehicle.Model.isCar || _vehicle.Model.isBike))
                        {
                            f.SetShowText(ParkText, 3);
                        }
                        else
                            if (_vehicleValue > 0)
                            {
                                // Each damaged part cuts what is left, so the cuts stack: a price
                                // of 10000 with all three below 850 becomes 2500, then 250, then
                                // 38 (integer division).
                                if (_vehicle.Health < 850f)
                                    _vehicleValue -= (_vehicleValue * 75) / 100;

                                if (_vehicle.EngineHealth < 850f)
                                    _vehicleValue -= (_vehicleValue * 90) / 100;

                                if (_vehicle.PetrolTankHealth < 850f)
                                    _vehicleValue -= (_vehicleValue * 85) / 100;

                                // After the cuts, a sale needs at least $10 and every health value
                                // at 200 or more; a price of 30 with only body health below 850
                                // drops to 30 - 22 = 8 and is refused as worthless.
                                if (_vehicleValue >= 10 && _vehicle.Health >= 200f && _vehicle.EngineHealth >= 200f && _vehicle.PetrolTankHealth >= 200f)
                                {
                                    if (_vehicle.Model.isCar)
                                        Stats[0]++;
                                    if (_vehicle.Model.isBike)
                                        Stats[1]++;
                                    if (_vehicle.Model.isHelicopter)
                                        Stats[2]++;
                                    if (_vehicle.Model.isBoat)
                                        Stats[3]++;                                   

                                    // The cooldown starts before the waits, so UpdateFlow sees it
                                    // on its next tick.
                                    timer = CoolDownTime * 1000;
                                    lastVehicle = _vehicle;
                                    // The waits in this method add up to 3650 ms within one call,
                                    // spacing out stopping, engine off, leaving, locking and the
                                    // final pause.
                                    Wait(250);

                                    _vehicle.Speed = 0f;
                                    Wait(200);

                                    _vehicle.EngineRunning = false;
                                    Wait(100);

                                    currentPlayer.LeaveVehicle();
                                    Wait(100);

                                    _vehicle.CloseAllDoors();
                                    // Locking the doors from inside and outside stops the sold
                                    // vehicle from being used again.
                                    _vehicle.DoorLock = DoorLock.CannotBeOpenedFromInsideOrOutside;

                                    // Both the player's money and the running total get the price
                                    // after damage cuts.
                                    Player.Money += _vehicleValue;
                                    Stats[4] += _vehicleValue;

                                    // With the default texts this shows, for example, "You sold a
                                    // Car for $2500!".
                                    if (_vehicle.Model.isCar)
                                        f.SetShowText(YouSoldText + ' ' + VehicleTypeText[0] + ' ' + YouSoldForText + _vehicleValue + '!', 3);

                                    if (_vehicle.Model.isBike)
                                        f.SetShowText(YouSoldText + ' ' + VehicleTypeText[1] + ' ' + YouSoldForText + _vehicleValue + '!', 3);

                                    if (_vehicle.Model.isHelicopter)
                                        f.SetShowText(YouSoldText + ' ' + VehicleTypeText[2] + ' ' + YouSoldForText + _vehicleValue + '!', 3);

                                    if (_vehicle.Model.isBoat)
                                        f.SetShowText(YouSoldText + ' ' + VehicleTypeText[3] + ' ' + YouSoldForText + _vehicleValue + '!', 3);

                                    Function.Call("SET_PHONE_HUD_ITEM", 8);
                                    Wait(3000);

                                    // The auto-save runs only after the 3000 ms pause, and only
                                    // when AutoSaveAfterJob is 1.
                                    if (AutoSaveEnabled == 1)
                                        Game.DoAutoSave();
                                }
                                else
                                    f.SetShowText(NoWorthText, 3);
                            }
                            else
                                f.SetShowText(NoValueText, 3);
        }

        /// <summary>
        /// With inZone true, it returns true and shows the seconds left only while timer and
        /// CoolDownTime are both above 0, and returns false otherwise. With inZone false, it
        /// returns true while timer is above 0. Seconds use integer division, so 59900 ms shows as
        /// 59.
        /// </summary>
        private bool CheckTimer(bool inZone = false)
        {
            if (timer > 0 && inZone && CoolDownTime > 0)
            {
                f.SetShowText(Wait1Text + ' ' + timer / 1000 + ' ' + Wait2Text, 3);
                return true;
            }
            else if (timer <= 0 || inZone)
                return false;
            else
                return true;
        }
    }
}
