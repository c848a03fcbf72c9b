/*
 * The start of the stand-in game, not the game: run in the mod's folder, it loads the mod as the game
 * does, then takes typed commands, one a line, until input ends. The argument "royalty" makes the
 * Royalty expansion active.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using RimWorld;
using UnityEngine;
using Verse;

/// <summary>
/// Keeps the mods, ThingDefs and open settings window in static fields that Load resets along with
/// the map, storyteller and ticks; commands act on the first mod, the first ThingDef and the last
/// building built, and each tick runs buildings before due incidents.
/// </summary>
public static class Game
{
    private const string Usage = "Commands: settings, click N, slide N V, close, build, gizmos, press LABEL, tick N, points N";
    private static readonly List<ThingDef> thingDefs = new List<ThingDef>();
    private static Mod window;

    public static void Main(string[] args)
    {
        Load(Directory.GetCurrentDirectory(), args.Contains("royalty"));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            try
            {
                Run(line);
            }
            catch (Exception e)
            {
                Log.Error($"{e.Message} {Usage}");
            }
        }
    }

    // Reads About.xml, makes each Mod subclass in Assemblies/ with its ModContentPack, and reads the
    // ThingDefs under Defs/, on a new map at tick 0.
    public static void Load(string root, bool royalty)
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        ModsConfig.RoyaltyActive = royalty;
        Find.CurrentMap = new Map();
        Find.Storyteller = new Storyteller();
        Find.TickManager = new TickManager();
        LoadedModManager.Mods.Clear();
        thingDefs.Clear();
        window = null;

        var content = new ModContentPack { RootDir = root };
        Console.WriteLine("Loaded " + XElement.Load(Path.Combine(root, "About", "About.xml")).Element("name").Value);
        foreach (var file in Directory.GetFiles(Path.Combine(root, "Assemblies"), "*.dll"))
        {
            foreach (var type in Assembly.LoadFrom(file).GetTypes().Where(t => t.IsSubclassOf(typeof(Mod))))
            {
                LoadedModManager.Mods.Add((Mod)Activator.CreateInstance(type, content));
            }
        }
        foreach (var def in Directory.GetFiles(Path.Combine(root, "Defs"), "*.xml", SearchOption.AllDirectories).SelectMany(f => XElement.Load(f).Elements("ThingDef")))
        {
            // Only defName, thingClass and tickerType are read from each ThingDef, and the class
            // name is looked up in every loaded assembly, the first match winning.
            thingDefs.Add(new ThingDef
            {
                defName = def.Element("defName").Value,
                thingClass = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(def.Element("thingClass").Value)).First(t => t != null),
                tickerType = (string)def.Element("tickerType"),
            });
        }
    }

    public static void Run(string line)
    {
        var words = line.Split(' ');
        var console = Find.CurrentMap.buildings.LastOrDefault();
        switch (words[0])
        {
            case "settings":
                window = LoadedModManager.Mods[0];
                Console.WriteLine(window.SettingsCategory());
                Draw();
                break;
            case "click":
                Listing_Standard.ClickRow = int.Parse(words[1]);
                Draw();
                break;
            case "slide":
                Listing_Standard.SlideRow = int.Parse(words[1]);
                Listing_Standard.SlideTo = float.Parse(words[2]);
                Draw();
                break;
            case "close":
                window.WriteSettings();
                window = null;
                break;
            case "build":
                var building = (Building)Activator.CreateInstance(thingDefs[0].thingClass);
                building.def = thingDefs[0];
                Find.CurrentMap.buildings.Add(building);
                Console.WriteLine("Built " + building.def.defName);
                break;
            case "gizmos":
                foreach (Command_Action command in console.GetGizmos())
                {
                    Console.WriteLine($"{command.defaultLabel}: {command.defaultDesc} (icon {(command.icon != null ? "found" : "missing")}){(command.disabled ? " disabled: " + command.disabledReason : "")}");
                }
                break;
            case "press":
                var pressed = console.GetGizmos().OfType<Command_Action>().First(c => c.defaultLabel == line.Substring(6));
                if (pressed.disabled)
                {
                    Console.WriteLine(pressed.disabledReason);
                }
                else
                {
                    pressed.action();
                }
                break;
            case "tick":
                for (int i = int.Parse(words[1]); i > 0; i--)
                {
                    Find.TickManager.TicksGame++;
                    foreach (var ticked in Find.CurrentMap.buildings.Where(b => b.def.tickerType == "Normal"))
                    {
                        ticked.Tick();
                    }
                    Find.Storyteller.incidentQueue.IncidentQueueTick();
                }
                Console.WriteLine("Tick " + Find.TickManager.TicksGame);
                break;
            case "points":
                Find.CurrentMap.threatPoints = float.Parse(words[1]);
                break;
            default:
                Console.WriteLine(Usage);
                break;
        }
    }

    // A click or drag is taken in one pass of the window, which is then drawn again to show it.
    private static void Draw()
    {
        var output = Console.Out;
        Console.SetOut(TextWriter.Null);
        window.DoSettingsWindowContents(new Rect());
        Console.SetOut(output);
        window.DoSettingsWindowContents(new Rect());
    }
}
