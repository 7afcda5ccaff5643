/*
 * Marks living prostitutes with pink map blips, rescanning all peds on a countdown. Each 100 ms
 * tick lowers HookerUpdate by 100; at 0, GetAllHookers rebuilds Hookers and resets the countdown
 * to 1000, so a scan runs every eleventh tick.
 */
using System;

using GTA;
using GTA.Native;
using System.Windows.Forms;
using System.Drawing;

using RealLife;

namespace RealLife
{
    class ProstitutionRing : GTA.Script
    {
        /// <summary>
        /// Latest scan's matches, packed from index 0 with null in the unused slots.
        /// </summary>
        Ped[] Hookers = new Ped[0];

        int HookerUpdate = 0;
        public Functions f = new Functions();
        int[] Stats = new int[5];

        public ProstitutionRing()
        {
            Interval = 100;
            Tick += new EventHandler(UpdateFlow);
        }

        public void UpdateFlow(object sender, EventArgs a)
        {
            if(HookerUpdate == 0)
                GetAllHookers();
            else
                HookerUpdate -=100;
        }

        private void GetAllHookers()
        {
            Ped[] Allpeds;
            Allpeds = World.GetAllPeds();
            int cnt = 0;
            // The last scan's matches, which carry their blip already.
            Ped[] Marked = Hookers;

            Hookers = new Ped[Allpeds.Length];

            foreach (Ped ped in Allpeds)
            {
                if(ped.RelationshipGroup == RelationshipGroup.Prostitute && ped.isAliveAndWell)
                {
                   // Only peds missing from the previous scan get a blip, so a ped kept between
                   // scans is not blipped twice.
                   if(Array.IndexOf(Marked, ped) < 0)
                   {
                       Blip b = ped.AttachBlip();
                       b.Color = BlipColor.Pink;
                   }
                    Hookers[cnt] = ped;
                    cnt++;
                }
            }
            HookerUpdate = 1000;
        }
    }
}
