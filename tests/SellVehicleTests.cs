/*
 * Each test sets the vehicle and player state, ticks the market once per case and reads back what
 * that tick printed and the money paid. The refusal test clears one cause at a time, so its
 * messages fix the order of the checks: mission, fire, wanted level, speed, then a missing price.
 */
using GTA;
using Xunit;

namespace RealLife.Tests
{
    // The rules of VehiclesBlackMarket.SellVehicle, for a car at a ground spot priced 10000.
    public class SellVehicleTests : GameFolder
    {
        readonly VehiclesBlackMarket market;
        readonly Vehicle car;

        public SellVehicleTests()
        {
            SettingsVBM("[GROUND_VEHICLE]", "ADMIRAL=10000");
            market = new VehiclesBlackMarket();
            car = Drive("ADMIRAL", "car", GroundSpot);
        }

        /// <summary>
        /// Output from before is drained first, so only this tick's lines are returned.
        /// </summary>
        string Tick()
        {
            Printed();
            market.RaiseTick();
            return Printed();
        }

        [Fact]
        public void RefusalsShowTheFirstFailingReason()
        {
            car.isRequiredForMission = true;
            car.isOnFire = true;
            Player.WantedLevel = 1;
            car.Speed = 3;
            Assert.Contains("Couldn't sell that vehicle, it's needed for a mission!", Tick());
            car.isRequiredForMission = false;
            Assert.Contains("Couldn't sell a burning vehicle!", Tick());
            car.isOnFire = false;
            Assert.Contains("Can't sell a vehicle while wanted by the cops!", Tick());
            Player.WantedLevel = 0;
            Assert.Contains("Park the vehicle!", Tick());
            // The player moves to a model with no price in the INI, so the last refusal is the
            // missing value.
            Drive("BANSHEE", "car", GroundSpot);
            Assert.Contains("No value has been set for this vehicle, check the INI file!", Tick());
            Assert.Equal(0, Player.Money);
        }

        [Fact]
        public void DamageCutsStackAndAWreckIsWorthless()
        {
            car.Health = 150;
            Assert.Contains("Can't sell a wrecked vehicle!", Tick());
            Assert.Equal(0, Player.Money);

            // Health, engine and tank at 800 each take the 10000 price down to $38.
            car.Health = 800;
            car.EngineHealth = 800;
            car.PetrolTankHealth = 800;
            Assert.Contains("You sold a Car for $38!", Tick());
            Assert.Equal(38, Player.Money);
        }
    }
}
