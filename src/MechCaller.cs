/*
 * Holds the settings page and the stored options for the console. The mod class loads one
 * MechCaller_Settings instance when it is built. It then draws that instance's fields as
 * checkboxes and sliders each frame the page is open. The settings class saves and loads those
 * same fields. MechConsole reads this shared instance whenever it ticks or a summon is pressed, so
 * edits made here reach consoles already placed.
 */
using System;
using UnityEngine;
using Verse;

namespace MechCaller
{
    public class MechCaller : Mod
    {
        private MechCaller_Settings settings;

        public MechCaller(ModContentPack content) : base(content)
        {
            // Fills the fields from saved data through ExposeData, or keeps the field defaults
            // when nothing is stored; the page below edits this instance directly by ref and by
            // assignment.
            settings = GetSettings<MechCaller_Settings>();
        }

        public override void DoSettingsWindowContents(Rect inRect)
        {
            Listing_Standard listingStandard = new();
            listingStandard.Begin(inRect);

            listingStandard.CheckboxLabeled("Do you want time to prepare before the Mechanoid Raid arriving?", ref settings.Use_Raid_Delay);
            // The random and fixed delay options appear only while delay is on. A hidden option
            // keeps its last value, but it matters only when Use_Raid_Delay is on, because
            // MechConsole checks that flag first.
            if (settings.Use_Raid_Delay)
            {
                listingStandard.CheckboxLabeled("Random Mechanoid Raid arriving time?", ref settings.Use_Random_Raid_Delay);
                if (!settings.Use_Random_Raid_Delay && settings.Use_Raid_Delay)
                {
                    listingStandard.Label($"How much time you want to prepare before the Mechanoid Raid: {settings.Raid_Delay:F0} hour{(settings.Raid_Delay > 1d ? "s" : "")}.");
                    // Slider returns a float between 1 and 24; the int cast drops the fraction, so
                    // the stored delay is whole hours, e.g. 7.8 becomes 7.
                    settings.Raid_Delay = (int)listingStandard.Slider(settings.Raid_Delay, 1f, 24f);
                }
            }

            listingStandard.Label($"Cooldown time before beeing able to summon another Mechanoid Raid: {settings.Call_Raid_CoolDown:F1} hour{(settings.Call_Raid_CoolDown != 1 ? "s" : "")}.");
            // Multiplying by 10, truncating and dividing by 10 keeps one decimal place: 5.47 gives
            // 54, then 5.4 hours; the slider minimum of 0.1 keeps the cooldown above zero.
            settings.Call_Raid_CoolDown = (int)(listingStandard.Slider(settings.Call_Raid_CoolDown, 0.1f, 24f) * 10) / 10f;

            // Two empty labels add vertical space between the raid group and the cluster group.
            listingStandard.Label("");
            listingStandard.Label("");
            listingStandard.CheckboxLabeled("Do you want time to prepare before the cluster arriving?", ref settings.Use_Cluster_Delay);
            if (settings.Use_Cluster_Delay)
            {
                listingStandard.CheckboxLabeled("Random Mechanoid Cluster arriving time?", ref settings.Use_Random_Cluster_Delay);
                if (!settings.Use_Random_Cluster_Delay && settings.Use_Cluster_Delay)
                {
                    listingStandard.Label($"How much time you want to prepare before the Mechanoid Cluster: {settings.Cluster_Delay:F0} hour{(settings.Cluster_Delay > 1d ? "s" : "")}.");
                    // Same whole-hour truncation as the raid delay, within 1 to 24 hours.
                    settings.Cluster_Delay = (int)listingStandard.Slider(settings.Cluster_Delay, 1f, 24f);
                }
            }

            listingStandard.Label($"Cooldown time before beeing able to summon another Mechanoid Cluster: {settings.Call_Cluster_CoolDown:F1} hour{(settings.Call_Cluster_CoolDown != 1 ? "s" : "")}.");
            // Same one-decimal truncation as the raid cooldown, with the same 0.1 hour minimum.
            settings.Call_Cluster_CoolDown = (int)(listingStandard.Slider(settings.Call_Cluster_CoolDown, 0.1f, 24f) * 10) / 10f;

            listingStandard.Label("");
            listingStandard.Label("");
            // These only decide whether MechConsole sets its reminder flag and shows the message;
            // the cooldown runs either way.
            listingStandard.CheckboxLabeled("Recive notification when the Raid Summoning abilities are off-cooldown?", ref settings.Set_Raid_Reminder);
            listingStandard.CheckboxLabeled("Recive notification when the Cluster Summoning abilities are off-cooldown?", ref settings.Set_Cluster_Reminder);

            listingStandard.End();
            base.DoSettingsWindowContents(inRect);
        }

        public override string SettingsCategory()
        {
            return "Mech Caller";
        }
    }

    public class MechCaller_Settings : ModSettings
    {
        /// <summary>
        /// Defaults here match the defaults passed to Scribe_Values.Look, so a fresh install and a
        /// missing saved key end up with the same values.
        /// </summary>
        public bool Use_Raid_Delay = true, Use_Random_Raid_Delay = false, Set_Raid_Reminder = true;
        public bool Use_Cluster_Delay = true, Use_Random_Cluster_Delay = false, Set_Cluster_Reminder = true;

        /// <summary>
        /// Delays and cooldowns are in in-game hours; MechConsole turns them into ticks with
        /// GenDate.TicksPerHour.
        /// </summary>
        public float Raid_Delay = 12f, Call_Raid_CoolDown = 12f;
        public float Cluster_Delay = 12f, Call_Cluster_CoolDown = 12f;

        public override void ExposeData()
        {
            Scribe_Values.Look(ref Use_Raid_Delay, "Use_Raid_Delay", true);
            // The saved key string is what identifies the value and differs here from the field
            // name; changing a key drops the stored value and the default is used instead.
            Scribe_Values.Look(ref Use_Random_Raid_Delay, "Random_Raid_Delay", false);
            Scribe_Values.Look(ref Set_Raid_Reminder, "Set_Raid_Reminder", true);
            Scribe_Values.Look(ref Raid_Delay, "Raid_Delay", 12f);
            Scribe_Values.Look(ref Call_Raid_CoolDown, "Call_Raid_CoolDown", 12f);

            Scribe_Values.Look(ref Use_Cluster_Delay, "Use_Cluster_Delay", true);
            Scribe_Values.Look(ref Use_Random_Cluster_Delay, "Random_Cluster_Delay", false);
            Scribe_Values.Look(ref Set_Cluster_Reminder, "Set_Cluster_Reminder", true);
            Scribe_Values.Look(ref Cluster_Delay, "Cluster_Delay", 12f);
            Scribe_Values.Look(ref Call_Cluster_CoolDown, "Call_Cluster_CoolDown", 12f);

            base.ExposeData();
        }
    }
}
