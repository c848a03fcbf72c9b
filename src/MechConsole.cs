/*
 * Implements the console building that queues enemy mechanoid raids and, with Royalty active,
 * mechanoid clusters. GetGizmos builds one command per summon type. Pressing a command builds
 * incident parameters and queues the incident either now, after a fixed delay, or after a random 1
 * to 24 hours. It then starts a cooldown in ticks and may set a reminder flag. Tick counts both
 * cooldowns down by one per game tick and posts a single message when a flagged cooldown reaches
 * zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Verse;
using RimWorld;

namespace MechCaller
{
    public class MechConsole : Building
    {
        /// <summary>
        /// Remaining cooldown in game ticks, where zero means the summon is available; Tick never
        /// takes them below zero.
        /// </summary>
        public int Raid_Cooldown = 0, Cluster_Cooldown = 0;
        /// <summary>
        /// Set when a summon starts with reminders on; cleared only by Tick once the message has
        /// been shown.
        /// </summary>
        public bool Remind_Raid = false, Remind_Cluster = false;

        /// <summary>
        /// The same instance the settings page edits, so changed options apply to this console
        /// immediately.
        /// </summary>
        private readonly MechCaller_Settings settings = LoadedModManager.GetMod<MechCaller>().GetSettings<MechCaller_Settings>();

        /// <summary>
        /// Turns hour settings into ticks; at RimWorld's 2500 ticks per hour, a 12 hour cooldown is
        /// 30000 ticks.
        /// </summary>
        public const float TicksPerHour = GenDate.TicksPerHour;


        public override void Tick()
        {
            // The counters go down before the reminder checks, so the message appears on the same
            // tick a cooldown reaches zero.
            if (Raid_Cooldown > 0)
            {
                Raid_Cooldown--;
            }

            if (Cluster_Cooldown > 0)
            {
                Cluster_Cooldown--;
            }

            // If the reminder setting is switched off while the flag is set, the flag stays set,
            // and the message appears later once the setting is back on and the cooldown is zero.
            if(Remind_Raid && Raid_Cooldown == 0 && settings.Set_Raid_Reminder)
            {
                Messages.Message("Mechanoid Raid ability is off-cooldown!", MessageTypeDefOf.NeutralEvent);
                Remind_Raid = false;
            }

            if (Remind_Cluster && Cluster_Cooldown == 0 && settings.Set_Cluster_Reminder)
            {
                Messages.Message("Mechanoid Cluster ability is off-cooldown!", MessageTypeDefOf.NeutralEvent);
                Remind_Cluster = false;
            }
        }

        public override IEnumerable<Gizmo> GetGizmos()
        {
            foreach (var gizmo in base.GetGizmos())
            {
                yield return gizmo;
            }

            // The action runs when the player presses the button and writes this console's own
            // fields, so each console keeps its own cooldown.
            var commandActionRaid = new Command_Action
            {
                defaultLabel = "Mechanoid Raid",
                defaultDesc = "Imitate a mech distress beacon! Enemy reinforcements will be here soon!",
                icon = ContentFinder<Texture2D>.Get("UI/Raid"),
                action = delegate
                {
                    var parms = StorytellerUtility.DefaultParmsNow(IncidentCategoryDefOf.ThreatBig, Find.CurrentMap);
                    parms.faction = Faction.OfMechanoids;
                    parms.forced = true;
                    parms.raidStrategy = RaidStrategyDefOf.ImmediateAttack;
                    parms.raidArrivalMode = PawnsArrivalModeDefOf.EdgeWalkIn;
                    // Gives the raid at least 80 points even when the storyteller's default points
                    // are lower.
                    parms.points = Math.Max(parms.points, 80f);

                    if (!settings.Use_Raid_Delay)
                    {
                        // Queued for the current tick, so it fires with no advance warning
                        // message.
                        Find.Storyteller.incidentQueue.Add(IncidentDefOf.RaidEnemy, Find.TickManager.TicksGame, parms);
                    }
                    else if (!settings.Use_Random_Raid_Delay)
                    {
                        // The delay is truncated to whole hours before multiplying, which matches
                        // the whole-hour values the settings slider stores.
                        Find.Storyteller.incidentQueue.Add(IncidentDefOf.RaidEnemy, Find.TickManager.TicksGame + (int)TicksPerHour * (int)settings.Raid_Delay, parms);
                        Messages.Message($"A Mechanoid Raid will arrive in {(int)settings.Raid_Delay} hour{(settings.Raid_Delay > 1d ? "s" : "")}! Be prepared!", MessageTypeDefOf.NeutralEvent);
                    }
                    else
                    {
                        // Next excludes its upper bound, so the delay is 1 to 24 hours. The exact
                        // value only goes to the log, while the player sees a general warning.
                        int hours = new System.Random().Next(1, 25);
                        Find.Storyteller.incidentQueue.Add(IncidentDefOf.RaidEnemy, Find.TickManager.TicksGame + (int)TicksPerHour * hours, parms);
                        Messages.Message("A Mechanoid Raid will arrive within the next 24 hours! Be prepared!", MessageTypeDefOf.NeutralEvent);
                        Log.Message($"A Mechanoid Raid will arrive in {hours} hour{(hours > 1 ? "s" : "")}!");
                    }

                    // The cooldown starts when the summon is queued, not when it arrives; 0.5
                    // hours gives TicksPerHour * 0.5 ticks, truncated to an int.
                    Raid_Cooldown = (int)(TicksPerHour * settings.Call_Raid_CoolDown);
                    Remind_Raid = settings.Set_Raid_Reminder;
                }
            };
            // The command is disabled rather than left out, so the button shows the reason while
            // the cooldown runs; it becomes usable again once Tick brings the counter to zero.
            if (Raid_Cooldown > 0)
            {
                commandActionRaid.Disable("On Cooldown!");
            }
            yield return commandActionRaid;

            // The cluster command is added only while the Royalty expansion is active; otherwise
            // the console offers just the raid command.
            if (ModsConfig.RoyaltyActive)
            {
                var commandActionCluster = new Command_Action
                {
                    defaultLabel = "Mechanoid Cluster",
                    defaultDesc = "Hack a mechanoid ship to send a Mechanoid Cluster! Be prepared",
                    icon = ContentFinder<Texture2D>.Get("UI/Cluster"),
                    action = delegate
                    {
                        // Unlike the raid, no strategy, arrival mode or point floor is set; apart
                        // from faction and forcing, the storyteller defaults are used as they are.
                        var parms = StorytellerUtility.DefaultParmsNow(IncidentCategoryDefOf.ThreatBig, Find.CurrentMap);
                        parms.faction = Faction.OfMechanoids;
                        parms.forced = true;

                        if (!settings.Use_Cluster_Delay)
                        {
                            Find.Storyteller.incidentQueue.Add(IncidentDefOf.MechCluster, Find.TickManager.TicksGame, parms);
                        }
                        else if (!settings.Use_Random_Cluster_Delay)
                        {
                            Find.Storyteller.incidentQueue.Add(IncidentDefOf.MechCluster, Find.TickManager.TicksGame + (int)TicksPerHour * (int)settings.Cluster_Delay, parms);
                            Messages.Message($"A Mechanoid Cluster will arrive in {(int)settings.Cluster_Delay} hour{(settings.Cluster_Delay > 1d ? "s" : "")}! Be prepared!", MessageTypeDefOf.NeutralEvent);
                        }
                        else
                        {
                            // Same 1 to 24 hour range as the raid, drawn independently on each
                            // press.
                            int hours = new System.Random().Next(1, 25);
                            Find.Storyteller.incidentQueue.Add(IncidentDefOf.MechCluster, Find.TickManager.TicksGame + (int)TicksPerHour * hours, parms);
                            Messages.Message("A Mechanoid Cluster will arrive within the next 24 hours! Be prepared!", MessageTypeDefOf.NeutralEvent);
                            Log.Message($"A Mechanoid Cluster will arrive in {hours} hour{(hours > 1 ? "s" : "")}!");
                        }

                        // Works like the raid cooldown but uses the cluster settings, so the two
                        // cooldowns run independently.
                        Cluster_Cooldown = (int)(TicksPerHour * settings.Call_Cluster_CoolDown);
                        Remind_Cluster = settings.Set_Cluster_Reminder;
                    }
                };
                if (Cluster_Cooldown > 0)
                {
                    commandActionCluster.Disable("On Cooldown!");
                }
                yield return commandActionCluster;
            }
        }
    }
}
