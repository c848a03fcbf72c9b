/*
 * A stand-in for the game, not the game: Unity's and RimWorld's types with only the members that the
 * mod calls, doing their work in plain text on the console. Start.cs loads the mod folder and takes
 * typed commands.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RimWorld;
using UnityEngine;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Rect carries a position and a size, but this one has no fields, so the area handed
    /// to the settings window means nothing here and rows just print in order.
    /// </summary>
    public struct Rect
    {
    }

    public class Texture2D
    {
    }
}

namespace Verse
{
    public class ModContentPack
    {
        public string RootDir;
    }

    public abstract class Mod
    {
        // Where the game keeps each mod's saved settings.
        public static string ConfigFolder = "Config";
        public ModContentPack Content;
        private ModSettings modSettings;

        public Mod(ModContentPack content)
        {
            Content = content;
        }

        private string SettingsFile => Path.Combine(ConfigFolder, $"Mod_{GetType().Name}.xml");

        // Makes T once; a saved file fills it through ExposeData, else it keeps its field defaults.
        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (modSettings == null)
            {
                modSettings = new T();
                if (File.Exists(SettingsFile))
                {
                    Scribe_Values.Expose(modSettings, XElement.Load(SettingsFile), false);
                }
            }
            return (T)modSettings;
        }

        // The game calls this when the settings window closes.
        public void WriteSettings()
        {
            var root = new XElement("ModSettings");
            Scribe_Values.Expose(modSettings, root, true);
            Directory.CreateDirectory(ConfigFolder);
            root.Save(SettingsFile);
        }

        public virtual void DoSettingsWindowContents(Rect inRect)
        {
        }

        public virtual string SettingsCategory()
        {
            return "";
        }
    }

    public class ModSettings
    {
        public virtual void ExposeData()
        {
        }
    }

    public static class Scribe_Values
    {
        private static XElement node;
        private static bool saving;

        internal static void Expose(ModSettings settings, XElement root, bool save)
        {
            node = root;
            saving = save;
            settings.ExposeData();
        }

        // Saving adds the value under its key; loading reads it back, or the default when the key is missing.
        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            if (saving)
            {
                // Every value is written, even one equal to its default, whereas RimWorld's
                // Scribe_Values.Look leaves a value equal to its default out of the file unless
                // forceSave is set.
                node.Add(new XElement(label, value));
            }
            else
            {
                var saved = node.Element(label);
                value = saved == null ? defaultValue : (T)Convert.ChangeType(saved.Value, typeof(T), CultureInfo.InvariantCulture);
            }
        }
    }

    // Draws each row as a numbered line of text; the start sets the click or drag that the next draw takes.
    public class Listing_Standard
    {
        public static int ClickRow, SlideRow;
        public static float SlideTo;
        private int row;

        public void Begin(Rect rect)
        {
            row = 0;
        }

        public void End()
        {
            ClickRow = SlideRow = 0;
        }

        public void Label(string label)
        {
            Console.WriteLine($"{++row}. {label}");
        }

        public void CheckboxLabeled(string label, ref bool checkOn)
        {
            if (++row == ClickRow)
            {
                checkOn = !checkOn;
            }
            Console.WriteLine($"{row}. [{(checkOn ? "X" : " ")}] {label}");
        }

        public float Slider(float val, float min, float max)
        {
            if (++row == SlideRow)
            {
                val = Math.Max(min, Math.Min(max, SlideTo));
            }
            Console.WriteLine($"{row}. slider {val} ({min} to {max})");
            return val;
        }
    }

    public static class LoadedModManager
    {
        public static List<Mod> Mods = new List<Mod>();

        public static T GetMod<T>() where T : Mod
        {
            return Mods.OfType<T>().First();
        }
    }

    public class Def
    {
        public string defName;
    }

    public class ThingDef : Def
    {
        public Type thingClass;
        public string tickerType;
    }

    public class Building
    {
        public ThingDef def;

        public virtual void Tick()
        {
        }

        public virtual IEnumerable<Gizmo> GetGizmos()
        {
            yield break;
        }
    }

    public class Gizmo
    {
        public bool disabled;
        public string disabledReason;

        public void Disable(string reason)
        {
            disabled = true;
            disabledReason = reason;
        }
    }

    public class Command_Action : Gizmo
    {
        public string defaultLabel, defaultDesc;
        public Texture2D icon;
        public Action action;
    }

    public static class ContentFinder<T> where T : class, new()
    {
        public static T Get(string itemPath)
        {
            if (LoadedModManager.Mods.Any(mod => File.Exists(Path.Combine(mod.Content.RootDir, "Textures", itemPath + ".png"))))
            {
                // Only checks that a png of that path exists under some mod's Textures folder and
                // returns an empty T, where the game loads the texture itself.
                return new T();
            }
            Log.Error($"Could not load {typeof(T).Name} at {itemPath}");
            return null;
        }
    }

    public class Map
    {
        public float threatPoints = 35f;
        public List<Building> buildings = new List<Building>();
    }

    public class TickManager
    {
        public int TicksGame;
    }

    public static class Find
    {
        public static Map CurrentMap;
        public static Storyteller Storyteller;
        public static TickManager TickManager;
    }

    public static class ModsConfig
    {
        public static bool RoyaltyActive;
    }

    public class MessageTypeDef : Def
    {
    }

    public static class Messages
    {
        public static void Message(string text, MessageTypeDef def)
        {
            Console.WriteLine($"[message] {text}");
        }
    }

    public static class Log
    {
        public static void Message(string text)
        {
            Console.WriteLine($"[log] {text}");
        }

        public static void Error(string text)
        {
            Console.WriteLine($"[error] {text}");
        }
    }
}

namespace RimWorld
{
    using Verse;

    public static class GenDate
    {
        public const int TicksPerHour = 2500;
    }

    public class IncidentDef : Def
    {
    }

    public class IncidentCategoryDef : Def
    {
    }

    public class RaidStrategyDef : Def
    {
    }

    public class PawnsArrivalModeDef : Def
    {
    }

    public static class IncidentDefOf
    {
        public static IncidentDef RaidEnemy = new IncidentDef { defName = "RaidEnemy" };
        public static IncidentDef MechCluster = new IncidentDef { defName = "MechCluster" };
    }

    public static class IncidentCategoryDefOf
    {
        public static IncidentCategoryDef ThreatBig = new IncidentCategoryDef { defName = "ThreatBig" };
    }

    public static class RaidStrategyDefOf
    {
        public static RaidStrategyDef ImmediateAttack = new RaidStrategyDef { defName = "ImmediateAttack" };
    }

    public static class PawnsArrivalModeDefOf
    {
        public static PawnsArrivalModeDef EdgeWalkIn = new PawnsArrivalModeDef { defName = "EdgeWalkIn" };
    }

    public static class MessageTypeDefOf
    {
        public static MessageTypeDef NeutralEvent = new MessageTypeDef { defName = "NeutralEvent" };
    }

    public class Faction
    {
        public static Faction OfMechanoids = new Faction { name = "Mechanoid" };
        public string name;
    }

    public class IncidentParms
    {
        public float points;
        public Faction faction;
        public bool forced;
        public RaidStrategyDef raidStrategy;
        public PawnsArrivalModeDef raidArrivalMode;
    }

    public static class StorytellerUtility
    {
        public static IncidentParms DefaultParmsNow(IncidentCategoryDef incCat, Map target)
        {
            // Only the points are filled, straight from the map's threatPoints, while the game's
            // version works the threat points out for the target map and also sets the target.
            return new IncidentParms { points = target.threatPoints };
        }
    }

    public class Storyteller
    {
        public IncidentQueue incidentQueue = new IncidentQueue();
    }

    public class IncidentQueue
    {
        private readonly List<(IncidentDef def, int fireTick, IncidentParms parms)> queued = new List<(IncidentDef, int, IncidentParms)>();

        public void Add(IncidentDef def, int fireTick, IncidentParms parms)
        {
            queued.Add((def, fireTick, parms));
        }

        // Fires each incident whose tick the game has reached.
        public void IncidentQueueTick()
        {
            foreach (var (def, fireTick, parms) in queued.Where(q => q.fireTick <= Find.TickManager.TicksGame).ToList())
            {
                queued.Remove((def, fireTick, parms));
                // Firing only prints the parms; no incident worker runs, so nothing arrives on the
                // map.
                Console.WriteLine($"[incident] {def.defName}: faction {parms.faction?.name}, points {parms.points}, forced {parms.forced}, strategy {parms.raidStrategy?.defName}, arrival {parms.raidArrivalMode?.defName}");
            }
        }
    }
}
