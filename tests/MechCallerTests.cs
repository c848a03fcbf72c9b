/*
 * One test a job, then the rules the jobs rest on. Each test loads the mod folder through the
 * stand-in game's start, with no saved settings, and drives it by the start's typed commands.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Verse;
using Xunit;

/// <summary>
/// Each test starts with the settings folder deleted, console output captured and the mod freshly
/// loaded without Royalty, then asserts on the text its commands print. The game's state is static,
/// so Game.Load inside a test gives a new map, tick count and mod instance, while settings written
/// by close survive in the file. Tick counts are hours times 2500: one tick short of the due tick
/// prints nothing, and the next one fires or reminds.
/// </summary>
public class MechCallerTests
{
    /// <summary>
    /// Four folders above the test assembly's folder; Load expects About, Assemblies and Defs under
    /// it.
    /// </summary>
    private static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
    private readonly StringWriter output = new StringWriter();

    public MechCallerTests()
    {
        // Emptying this folder first means GetSettings finds no file, so every test starts from
        // the field defaults.
        Mod.ConfigFolder = Path.Combine(Path.GetTempPath(), "MechCallerTests");
        if (Directory.Exists(Mod.ConfigFolder))
        {
            Directory.Delete(Mod.ConfigFolder, true);
        }
        Console.SetOut(output);
        Game.Load(Root, false);
    }

    // Runs the typed commands and returns what the last one printed.
    private string Run(params string[] lines)
    {
        foreach (var line in lines)
        {
            // Cleared before each command, so earlier commands' text never reaches the asserts.
            output.GetStringBuilder().Clear();
            Game.Run(line);
        }
        return output.ToString();
    }

    [Fact]
    public void SettingsPageShowsItsOptionsAndEditsTheSettingsThatConsolesRead()
    {
        var page = Run("settings");
        Assert.StartsWith("Mech Caller", page);
        Assert.Contains("3. How much time you want to prepare before the Mechanoid Raid: 12 hours.", page);
        Assert.Contains("18. [X] Recive notification when the Cluster Summoning abilities are off-cooldown?", page);
        // click 1 turns the preparation delay off (it starts on); the button then queues the raid
        // with no warning and the next tick fires it.
        Assert.Contains("1. [ ] Do you want time to prepare before the Mechanoid Raid arriving?", Run("build", "click 1"));
        Assert.DoesNotContain("[message]", Run("press Mechanoid Raid"));
        Assert.Contains("[incident] RaidEnemy", Run("tick 1"));
    }

    [Fact]
    public void SettingsSurviveARestart()
    {
        // Row 12 is the Cluster delay slider and row 2 the random Raid switch; close writes them,
        // and Load then makes a new mod instance that reads the file back.
        Run("settings", "slide 12 5", "click 2", "close");
        Game.Load(Root, false);
        var page = Run("settings");
        Assert.Contains("2. [X] Random Mechanoid Raid arriving time?", page);
        Assert.Contains("before the Mechanoid Cluster: 5 hours.", page);
    }

    [Fact]
    public void ConsoleIsBuiltFromItsThingDefAndShowsItsCommandsWithIcons()
    {
        Game.Load(Root, true);
        var commands = Run("build", "gizmos");
        Assert.Contains("Mechanoid Raid: Imitate a mech distress beacon! Enemy reinforcements will be here soon! (icon found)", commands);
        Assert.Contains("Mechanoid Cluster: Hack a mechanoid ship to send a Mechanoid Cluster! Be prepared (icon found)", commands);
    }

    [Fact]
    public void RaidIsQueuedAfterTheFixedDelayAndArrivesAtItsTick()
    {
        // Row 4 is the Raid delay slider: 2 hours is 5000 ticks, so 4999 ticks pass quietly and
        // the 5000th fires.
        Assert.Contains("[message] A Mechanoid Raid will arrive in 2 hours! Be prepared!", Run("settings", "slide 4 2", "build", "press Mechanoid Raid"));
        Assert.DoesNotContain("[incident]", Run("tick 4999"));
        // The map's default 35 threat points come out as 80, while RaidPointsAboveTheFloorAreKept
        // shows 200 passing unchanged.
        Assert.Contains("[incident] RaidEnemy: faction Mechanoid, points 80, forced True, strategy ImmediateAttack, arrival EdgeWalkIn", Run("tick 1"));
    }

    [Fact]
    public void ClusterIsOfferedOnlyWithRoyaltyAndUsesTheClusterSettings()
    {
        Assert.DoesNotContain("Mechanoid Cluster", Run("build", "gizmos"));
        Game.Load(Root, true);
        Run("settings", "slide 12 3");
        Assert.Contains("[message] A Mechanoid Cluster will arrive in 3 hours! Be prepared!", Run("build", "press Mechanoid Cluster"));
        // 3 hours is 7500 ticks; the Cluster keeps the map's 35 points and sets no raid strategy
        // or arrival mode.
        Assert.DoesNotContain("[incident]", Run("tick 7499"));
        Assert.Contains("[incident] MechCluster: faction Mechanoid, points 35, forced True, strategy , arrival ", Run("tick 1"));
    }

    [Fact]
    public void CooldownDisablesTheCommandUntilZeroAndRemindsOnce()
    {
        Run("build", "press Mechanoid Raid");
        Assert.Contains("disabled: On Cooldown!", Run("gizmos"));
        // The default Raid cooldown of 12 hours is 30000 ticks; the reminder comes on the tick it
        // ends, and ten more ticks bring no second one.
        Assert.DoesNotContain("off-cooldown", Run("tick 29999"));
        Assert.Contains("[message] Mechanoid Raid ability is off-cooldown!", Run("tick 1"));
        Assert.DoesNotContain("off-cooldown", Run("tick 10"));
        Assert.DoesNotContain("disabled", Run("gizmos"));
    }

    [Theory]
    [InlineData(1, "Raid")]
    [InlineData(9, "Cluster")]
    public void DelayOptionsShowOnlyWhileTheirSwitchAllowsAndKeepTheirValueWhileHidden(int row, string kind)
    {
        // For each kind, row is its delay switch, row + 1 its random switch and row + 3 its
        // fixed-delay slider: Raid uses 1, 2 and 4, Cluster 9, 10 and 12.
        var randomOn = Run("settings", $"slide {row + 3} 5", $"click {row + 1}");
        Assert.DoesNotContain($"before the Mechanoid {kind}:", randomOn);
        // Turning the delay off hides the random switch too; turning it back on shows that switch
        // still set, and clearing it brings back the slider at the 5 hours it kept while hidden.
        Assert.DoesNotContain($"Random Mechanoid {kind}", Run($"click {row}"));
        Assert.Contains($"[X] Random Mechanoid {kind} arriving time?", Run($"click {row}"));
        Assert.Contains($"before the Mechanoid {kind}: 5 hours.", Run($"click {row + 1}"));
    }

    [Theory]
    [InlineData(4, "Raid")]
    [InlineData(12, "Cluster")]
    public void SlidersKeepWholeHoursForDelaysAndOneDecimalAboveZeroForCooldowns(int delaySlider, string kind)
    {
        Run("settings");
        // 7.8 shows as 7 and 5.47 as 5.4, so extra digits are dropped rather than rounded, and 0
        // is lifted to 0.1; each cooldown slider sits two rows below its delay slider.
        Assert.Contains($"before the Mechanoid {kind}: 7 hours.", Run($"slide {delaySlider} 7.8"));
        Assert.Contains($"another Mechanoid {kind}: 5.4 hours.", Run($"slide {delaySlider + 2} 5.47"));
        Assert.Contains($"another Mechanoid {kind}: 0.1 hours.", Run($"slide {delaySlider + 2} 0"));
    }

    [Fact]
    public void SettingsLoadFromTheirExposeDataKeysAndMissingKeysTakeTheDefaults()
    {
        Directory.CreateDirectory(Mod.ConfigFolder);
        // Only two keys are saved; the rest take their defaults, such as the 12.0 hour Raid
        // cooldown and the Raid reminder left on.
        File.WriteAllText(Path.Combine(Mod.ConfigFolder, "Mod_MechCaller.xml"), "<ModSettings><Random_Raid_Delay>true</Random_Raid_Delay><Call_Cluster_CoolDown>2.5</Call_Cluster_CoolDown></ModSettings>");
        Game.Load(Root, false);
        var page = Run("settings");
        Assert.Contains("2. [X] Random Mechanoid Raid arriving time?", page);
        Assert.Contains("another Mechanoid Cluster: 2.5 hours.", page);
        Assert.Contains("another Mechanoid Raid: 12.0 hours.", page);
        Assert.Contains("[X] Recive notification when the Raid", page);
    }

    [Theory]
    [InlineData("Raid", 1, "RaidEnemy")]
    [InlineData("Cluster", 9, "MechCluster")]
    public void WithoutDelayTheSummonFiresAtOnceAndARandomDelayLogsItsHours(string kind, int delayRow, string incident)
    {
        Game.Load(Root, true);
        Run("build", "settings", $"click {delayRow}");
        Assert.DoesNotContain("[message]", Run($"press Mechanoid {kind}"));
        Assert.Contains($"[incident] {incident}", Run("tick 1"));

        // A second build makes the new console the last building, the one commands act on, so the
        // first console's cooldown does not block this press; the two clicks turn the delay back
        // on and pick a random delay.
        var pressed = Run("build", $"click {delayRow}", $"click {delayRow + 1}", $"press Mechanoid {kind}");
        Assert.Contains($"[message] A Mechanoid {kind} will arrive within the next 24 hours! Be prepared!", pressed);
        // 'hours?' matches 'hour' for one as well as 'hours' for more, and the due tick is 2500
        // times that count.
        int hours = int.Parse(Regex.Match(pressed, $@"\[log\] A Mechanoid {kind} will arrive in (\d+) hours?!").Groups[1].Value);
        Assert.InRange(hours, 1, 24);
        Assert.DoesNotContain("[incident]", Run($"tick {2500 * hours - 1}"));
        Assert.Contains($"[incident] {incident}", Run("tick 1"));
    }

    [Fact]
    public void RaidPointsAboveTheFloorAreKept()
    {
        // With the delay off the raid fires on the next tick, so the 200 map points show whether
        // the mod keeps them.
        Run("settings", "click 1", "build", "points 200", "press Mechanoid Raid");
        Assert.Contains("points 200,", Run("tick 1"));
    }

    [Theory]
    [InlineData("Raid", 6, 17)]
    [InlineData("Cluster", 14, 18)]
    public void EachCooldownRunsAloneAndItsReminderWaitsForItsSetting(string kind, int cooldownSlider, int reminderRow)
    {
        Game.Load(Root, true);
        // Rows 6 and 14 are the cooldown sliders and rows 17 and 18 the reminder switches; 0.5
        // hours is 1250 ticks, and only the pressed command shows On Cooldown.
        Run("settings", $"slide {cooldownSlider} 0.5", "build", $"press Mechanoid {kind}");
        Assert.Single(Regex.Matches(Run("gizmos"), "On Cooldown!"));
        Run($"click {reminderRow}");
        // With the reminder off the cooldown ends within 1250 ticks and no message appears;
        // turning it back on lets the next tick give the reminder that was held back.
        Assert.DoesNotContain("off-cooldown", Run("tick 1250"));
        Assert.DoesNotContain("disabled", Run("gizmos"));
        Run($"click {reminderRow}");
        Assert.Contains($"[message] Mechanoid {kind} ability is off-cooldown!", Run("tick 1"));

        // Pressed while reminders are off, the flag is not set, so turning them on later shows nothing.
        Run($"click {reminderRow}", $"press Mechanoid {kind}", $"click {reminderRow}");
        Assert.DoesNotContain("off-cooldown", Run("tick 1300"));
    }
}
