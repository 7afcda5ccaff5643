/*
 * Each test drives a script by hand rather than through the host. It writes the INI, text and
 * image files the script reads, constructs the script and calls RaiseTick and RaisePerFrameDrawing
 * itself. It then checks money, blips, Stats, files and printed lines. Printed drains the captured
 * output, so each check sees only what came after the last one. Nothing here clears Game.HeldKeys,
 * so a key once added stays pressed on every later tick.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA;
using Xunit;

namespace RealLife.Tests
{
    // One test a job of the scripts.
    public class JobTests : GameFolder
    {
        const string SavePath = "scripts/CrimeCity/Saves/Save_VBM_GTAIV.ini";

        [Fact]
        public void PhoneOpensWithTimeAndReceivedTotalsThenCloses()
        {
            Write("scripts/CrimeCity/Images/Phone/phone.png", "image");
            Write("scripts/CrimeCity/Images/Phone/phone_bg1.png", "image");
            VehiclesBlackMarket market = new VehiclesBlackMarket();
            Main phone = new Main();
            // The draw below expects Stats index 0 shown as the cars sold and index 4 as the
            // dollar total.
            market.Stats[0] = 3;
            market.Stats[4] = 1234;
            market.RaiseTick();
            World.CurrentDayTime = new TimeSpan(7, 5, 0);

            Game.HeldKeys.Add(Keys.Tab);
            phone.RaiseTick();
            phone.RaisePerFrameDrawing(new GraphicsEventArgs());
            string printed = Printed();
            Assert.Contains("Task.UseMobilePhone", printed);
            Assert.Contains("DrawText \"7:05\"", printed);
            Assert.Contains("DrawText \"Car  Sold: 3\"", printed);
            Assert.Contains("DrawText \"$1234\"", printed);

            // Tab is still held, so this tick sees it again and the phone closes; the draw after
            // it must print nothing.
            phone.RaiseTick();
            phone.RaisePerFrameDrawing(new GraphicsEventArgs());
            printed = Printed();
            Assert.Contains("Task.PutAwayMobilePhone", printed);
            Assert.DoesNotContain("Draw", printed);
        }

        [Fact]
        public void SellsAtEachKindOfSpotForItsSectionPriceAfterTheCooldown()
        {
            // Each kind of vehicle is priced in its own section, and CoolDownTime is what makes
            // the heli sale right after the car wait.
            SettingsVBM("[SETTINGS]", "CoolDownTime=2", "[GROUND_VEHICLE]", "ADMIRAL=5000",
                "[AIR_VEHICLE]", "MAVERICK=20000", "[SEA_VEHICLE]", "JETMAX=8000");
            VehiclesBlackMarket market = new VehiclesBlackMarket();
            Vehicle car = Drive("ADMIRAL", "car", GroundSpot);
            market.RaiseTick();
            Assert.Equal(5000, Player.Money);
            Assert.False(Player.Character.isInVehicle());
            Assert.Equal(DoorLock.CannotBeOpenedFromInsideOrOutside, car.DoorLock);
            Assert.Contains("You sold a Car for $5000!", Printed());

            Drive("MAVERICK", "heli", HeliSpot);
            market.RaiseTick();
            Assert.Contains("Wait 1 second(s) for selling an other vehicle!", Printed());
            Assert.Equal(5000, Player.Money);
            // Once off screen, the sold car is expected to be gone from the world after the ticks
            // below.
            car.isOnScreen = false;
            TickUntilPaid(market);
            Assert.DoesNotContain(car, World.GetAllVehicles());
            Assert.Equal(25000, Player.Money);

            Drive("JETMAX", "boat", BoatSpot);
            TickUntilPaid(market);
            // Index 0 counts the car, indexes 2 and 3 the heli and the boat, and index 1 stays 0.
            // Index 4 sums 5000 + 20000 + 8000 = 33000.
            Assert.Equal(new[] { 1, 0, 1, 1, 33000 }, market.Stats);
        }

        [Fact]
        public void SpotBlipsFollowTheEpisodeAndTheSwitch()
        {
            Write("scripts/CrimeCity/Texts/Text_VBM.ini", "[Text]", "HelicoBMText=Heli Chop");
            new VehiclesBlackMarket();
            // The spots are blipped through peds: 5 ground, 3 heli and 3 boat spots make 11, and
            // the heli name comes from the text file.
            Blip[] blips = Blip.GetAllBlipsOfType(BlipType.Ped);
            Assert.Equal(11, blips.Length);
            Assert.Equal(5, blips.Count(b => b.Color == BlipColor.Green && b.Icon == BlipIcon.Building_Garage && b.Name == "Vehicle BlackMarket"));
            Assert.Equal(3, blips.Count(b => b.Color == BlipColor.Blue && b.Icon == BlipIcon.Transport_Helicopter && b.Name == "Heli Chop"));
            Assert.Equal(3, blips.Count(b => b.Color == BlipColor.Red && b.Icon == BlipIcon.Transport_Boat && b.Name == "Boat BlackMarket"));
            // The first blip sits on the first ground spot, at GroundSpot's X.
            Assert.Equal(871.36f, blips[0].Position.X);

            // The reset drops the first market's blips but leaves the episode, which is why the
            // episode is set on both sides of the TLAD case.
            World.Reset();
            Game.CurrentEpisode = GameEpisode.TLAD;
            new VehiclesBlackMarket();
            Assert.Equal(-1745.182f, Blip.GetAllBlipsOfType(BlipType.Ped)[0].Position.X);

            World.Reset();
            Game.CurrentEpisode = GameEpisode.GTAIV;
            // With the switch at 0 there are no spot blips, and a priced car at a spot earns
            // nothing.
            SettingsVBM("[SETTINGS]", "VehiclesBlackMarket_Enabled=0", "[GROUND_VEHICLE]", "ADMIRAL=5000");
            VehiclesBlackMarket market = new VehiclesBlackMarket();
            Drive("ADMIRAL", "car", GroundSpot);
            market.RaiseTick();
            Assert.Empty(Blip.GetAllBlipsOfType(BlipType.Ped));
            Assert.Equal(0, Player.Money);
        }

        [Fact]
        public void TotalsAreWrittenOnACompletedSaveAndLoadedAtStart()
        {
            SettingsVBM("[GROUND_VEHICLE]", "ADMIRAL=5000");
            VehiclesBlackMarket market = new VehiclesBlackMarket();
            Drive("ADMIRAL", "car", GroundSpot);
            market.RaiseTick();
            Assert.False(File.Exists(SavePath));

            // The sale's autosave has completed by the next tick.
            market.RaiseTick();
            Assert.Contains("TotalCarSold=1", File.ReadAllLines(SavePath));
            Assert.Equal(new[] { 1, 0, 0, 0, 5000 }, new VehiclesBlackMarket().Stats);
        }

        [Fact]
        public void ProstitutionRingMarksOnlyLivingProstitutesPink()
        {
            // A living prostitute at x 1, a dead one at x 2 and a civilian at x 3; only the first
            // is expected to get a blip.
            World.CreatePed(new Model("ped"), new Vector3(1, 0, 0), RelationshipGroup.Prostitute);
            World.CreatePed(new Model("ped"), new Vector3(2, 0, 0), RelationshipGroup.Prostitute).Health = 0;
            World.CreatePed(new Vector3(3, 0, 0));
            // Built by type name through reflection; true lets a non-public constructor be called.
            Script ring = (Script)Activator.CreateInstance(typeof(Main).Assembly.GetType("RealLife.ProstitutionRing"), true);
            ring.RaiseTick();

            Blip blip = Assert.Single(Blip.GetAllBlipsOfType(BlipType.Ped));
            Assert.Equal(BlipColor.Pink, blip.Color);
            Assert.Equal(1f, blip.Position.X);

            // The rescan a second later leaves her with the one blip.
            for (int i = 0; i < 11; i++)
                ring.RaiseTick();
            Assert.Single(Blip.GetAllBlipsOfType(BlipType.Ped));
        }

        [Fact]
        public void CreateBlipTakesTheFirstTargetAndPedAroundLocationCountsTheBound()
        {
            Functions f = new Functions();
            Pickup pickup = Pickup.CreateMoneyPickup(new Vector3(4, 0, 0), 100);
            Vehicle vehicle = World.CreateVehicle(new Model("ADMIRAL", "car"), new Vector3(5, 0, 0));
            Ped ped = World.CreatePed(new Vector3(6, 0, 0));
            Vector3 point = new Vector3(7, 0, 0);
            // Given several targets, the first non-null of pickup, vehicle and ped gets the blip.
            Assert.Equal(BlipType.Pickup, f.CreateBlip(point, BlipColor.Red, BlipIcon.Building_Garage, "a", pickup, vehicle, ped).Type);
            Assert.Equal(BlipType.Vehicle, f.CreateBlip(point, BlipColor.Red, BlipIcon.Building_Garage, "a", null, vehicle, ped).Type);
            Blip onPed = f.CreateBlip(point, BlipColor.Red, BlipIcon.Building_Garage, "a", null, null, ped);
            Assert.Equal(BlipType.Ped, onPed.Type);
            Assert.False(onPed.ShowOnlyWhenNear);
            // With no target the blip marks the point and, unlike a blip on an entity, shows only
            // when near.
            Blip atPoint = f.CreateBlip(point, BlipColor.Red, BlipIcon.Building_Garage, "a");
            Assert.Equal(7f, atPoint.Position.X);
            Assert.True(atPoint.ShowOnlyWhenNear);

            // The ped at (6, 0, 0) is exactly 5 from (6, 3, 4), as 3*3 + 4*4 = 25. So 5 holds and
            // 4.9 fails: a distance equal to the bound counts as around.
            Assert.True(f.PedAroundLocation(ped, new Vector3(6, 3, 4), 5f));
            Assert.False(f.PedAroundLocation(ped, new Vector3(6, 3, 4), 4.9f));
        }

        void TickUntilPaid(VehiclesBlackMarket _market)
        {
            // At most 30 ticks, ending at the first change of money; whether a sale happened is
            // left to the caller's asserts.
            int money = Player.Money;
            for (int i = 0; i < 30 && Player.Money == money; i++)
                _market.RaiseTick();
        }
    }
}
