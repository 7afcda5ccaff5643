/*
 * Shows a phone overlay with the black-market sale totals. The tick handler toggles the phone with
 * a configured key and starts the use or put-away phone task. The per-frame handler paints the
 * phone textures and text only while the phone is toggled on and the player is in a calm state.
 * The totals arrive through the SendStats script command, which the constructor binds to
 * GetVBMStats under this script's GUID; VehiclesBlackMarket sends its Stats array to that GUID on
 * every tick.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using GTA;
using GTA.Native;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using Font = GTA.Font;

using RealLife;

namespace RealLife
{
    public class Main : GTA.Script
    {
        /// <summary>
        /// Helper object; its iniSettings supplies the phone key and the two image file names read
        /// in the constructor.
        /// </summary>
        public Functions f = new Functions();

        /// <summary>
        /// Read once in the constructor from the Phone section, falling back to Tab.
        /// </summary>
        Keys phoneKey;
        public Texture phone;
        // png textures for scripted hud elements
        public Texture pbg_1;


        /// <summary>
        /// True while the phone is out; only UpdateFlow flips it, and DrawStats reads it.
        /// </summary>
        bool phoneToggle = false;
        /// <summary>
        /// Set by GetVBMStats; indices 0 to 3 are cars, bikes, helicopters and boats sold, and 4 is
        /// the total money gained, matching VehiclesBlackMarket.Stats.
        /// </summary>
        public int[] vbmStats;


        public Font title = new Font("Arial", 16, FontScaling.Pixel, false, false);
        public Font title2 = new Font("Arial", 14, FontScaling.Pixel, true, false);
        public Font content = new Font("Lucida Console", 12, FontScaling.Pixel, false, false);
        public Font contentBold = new Font("Lucida Console", 12, FontScaling.Pixel, true, false);
        public Font time = new Font("Lucida Console", 7, FontScaling.Pixel, false, false);

        /// <summary>
        /// Both the device and background sprites get this same position and size, so the two
        /// images overlap exactly.
        /// </summary>
        float p_center_x = 125.0f;
        float p_center_y = 225.0f;

        // script constructor
        public Main()
        {
            f.StartMod(2000, false);
            f.iniSettings.Load();
            phoneKey = f.iniSettings.GetValueKey("PhoneKey", "Phone", Keys.Tab);

            // creating textures from png file references, we'll draw these on screen during PerFrameDrawing
            phone = new Texture(File.ReadAllBytes("scripts/CrimeCity/Images/Phone/" + f.iniSettings.GetValueString("PhoneDeviceImage", "Phone", "phone.png")));
            // Both image files must exist under scripts/CrimeCity/Images/Phone, or
            // File.ReadAllBytes throws and the constructor does not finish.
            pbg_1 = new Texture(File.ReadAllBytes("scripts/CrimeCity/Images/Phone/" + f.iniSettings.GetValueString("PhoneBackgroundImage", "Phone", "phone_bg1.png")));
            // VehiclesBlackMarket addresses SendScriptCommand to this same GUID string, so the two
            // must change together or the stats stop arriving.
            GUID = new Guid("5401624e-efd5-4e52-8846-6cca81d4d915");
            BindScriptCommand("SendStats", GetVBMStats);

            // Ticks every 100 ms, so the phone key is polled about ten times a second.
            Interval = 100;
            Tick += new EventHandler(UpdateFlow);
            PerFrameDrawing += new GraphicsEventHandler(DrawStats);
        }

        /// <summary>
        /// Replaces vbmStats with the first command parameter converted to int[]; DrawStats uses it
        /// on the following frames.
        /// </summary>
        private void GetVBMStats(Script sender, ObjectCollection p)
        {
            vbmStats = p.Convert<int[]>(0);
        }

        /// <summary>
        /// A key press flips phoneToggle and starts the matching phone task, so the drawn overlay
        /// and the character's animation stay in step.
        /// </summary>
        private void UpdateFlow(object sender, EventArgs e)
        {
            // player controls
            if (Game.isKeyPressed(phoneKey))
            {
                if (phoneToggle)
                {
                    phoneToggle = false;
                    Player.Character.Task.PutAwayMobilePhone();
                }
                    
                else
                {
                    phoneToggle = true;
                    Player.Character.Task.UseMobilePhone();
                }
                Wait(500);  // small debounce to prevent toggling back and forth too rapidly
            }
        }

        /// <summary>
        /// Runs every frame. If any listed player state applies, it draws nothing but leaves
        /// phoneToggle as it is, so the overlay comes back once the state ends.
        /// </summary>
        private void DrawStats(object sender, GraphicsEventArgs e)
        {
            Ped playerChar = Player.Character;
            string minutes;
            string clock;
            
            // only check for drawing of phone texture if our phone is upen
            // only drawn when user is alive and not in any animation state to prevent the phone from disappearing when it shouldn't
            if (phoneToggle && playerChar.isAlive && !playerChar.isGettingIntoAVehicle && !playerChar.isGettingUp &&
                !playerChar.isInAir && !playerChar.isInCombat && !playerChar.isInWater && !playerChar.isOnFire &&
                !playerChar.isRagdoll && !playerChar.isShooting && !playerChar.isSwimming)
            {
                // draw the phone device texture
                e.Graphics.DrawSprite(phone, p_center_x, p_center_y, 200, 392, 0);
                // The background uses the same rectangle and is drawn after the device, so it is
                // painted on top.
                e.Graphics.DrawSprite(pbg_1, p_center_x, p_center_y, 200, 392, 0);

                // Returns after the textures while Exists does not report vbmStats, which leaves
                // the phone screen empty.
                if (!Exists(vbmStats))
                    return;

                // Top row of the text block: the heading sits at index + 20, and each line after
                // it is 15 pixels lower.
                int index = 90;

                // Pads single-digit minutes, so 9 hours 7 minutes shows as 9:07; hours are not
                // padded.
                if (World.CurrentDayTime.Minutes.ToString().Length == 1)
                    minutes = "0" + World.CurrentDayTime.Minutes;
                else 
                    minutes = World.CurrentDayTime.Minutes.ToString();

                clock = World.CurrentDayTime.Hours.ToString() + ':' + minutes;

                e.Graphics.DrawText(clock, 191, 82, Color.FromArgb(255, 5, 162, 212), time);   

                e.Graphics.DrawText(Game.CurrentEpisode.ToString().ToUpper(), 45, index, Color.WhiteSmoke, title);  

                e.Graphics.DrawText("Vehicles BlackMarket", 45, index + 20, Color.DimGray, title2);
                // Reads vbmStats[0] through vbmStats[4], so the received array must hold at least
                // five values.
                e.Graphics.DrawText("Car  Sold: " + vbmStats[0], 45, index + 35, Color.WhiteSmoke, content);
                e.Graphics.DrawText("Bike Sold: " + vbmStats[1], 45, index + 50, Color.WhiteSmoke, content);
                e.Graphics.DrawText("Heli Sold: " + vbmStats[2], 45, index + 65, Color.WhiteSmoke, content);
                e.Graphics.DrawText("Boat Sold: " + vbmStats[3], 45, index + 80, Color.WhiteSmoke, content);
                e.Graphics.DrawText("Total Gain:", 45, index + 95, Color.WhiteSmoke, content);
                e.Graphics.DrawText("$" + vbmStats[4], 45, index + 110, Color.WhiteSmoke, content);

                e.Graphics.DrawText("Prostitution Ring", 45, index + 125, Color.DimGray, title2);
                // These prostitution figures are fixed literals and are not read from any stats.
                e.Graphics.DrawText("Hired Pimps: " + 0, 45, index + 140, Color.WhiteSmoke, content);
                e.Graphics.DrawText("Hired Girls: " + 0, 45, index + 155, Color.WhiteSmoke, content);
                e.Graphics.DrawText("Dead  Girls: " + 0, 45, index + 170, Color.WhiteSmoke, content);
                e.Graphics.DrawText("Daily Salary:", 45, index + 185, Color.WhiteSmoke, content);
                e.Graphics.DrawText("$0", 45, index + 200, Color.WhiteSmoke, content);
                e.Graphics.DrawText("Total Gain:", 45, index + 215, Color.WhiteSmoke, content);
                e.Graphics.DrawText("$0", 45, index + 230, Color.WhiteSmoke, content);
            }
        }
    }
}
