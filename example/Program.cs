// The start: hands a mod folder to the stand-in of the game, which loads it as the game does, builds a small
// colony, fires a week, plays its days and shows what a player would see; then saves the game and loads it back.
// Usage: dotnet run --project example -- [modFolder] [WeekDefName] [days]
using System;
using System.IO;
using System.Linq;
using MoonWeeks;
using RimWorld;
using UnityEngine;
using Verse;

static class Program
{
    static void Main(string[] args)
    {
        // An empty first argument also falls back to the search, so a week name or a day count can
        // be given without a folder; the folder search climbs from the build output to the nearest
        // directory holding About/About.xml.
        string folder = Path.GetFullPath(args.Length > 0 && args[0].Length > 0 ? args[0] : FindRoot());
        // int.Parse throws on a day count that is not a whole number; with no third argument eight
        // days are played.
        int days = args.Length > 2 ? int.Parse(args[2]) : 8;
        Host.Out = Console.Out;
        // Mod.GetSettings and Mod.WriteSettings build their file path from ConfigFolder when they
        // run, so setting it before LoadMod puts every settings file of this run under the temp
        // folder.
        LoadedModManager.ConfigFolder = Path.Combine(Path.GetTempPath(), "MoonWeeksExample", "Config");

        Console.WriteLine($"== Loading the mod from {folder}");
        Host.LoadMod(folder);

        Console.WriteLine("\n== A new colony");
        Map map = Host.NewColony();
        foreach (var pawn in map.mapPawns.AllPawnsSpawned)
            Console.WriteLine($"  {pawn.Name}: {pawn.kindDef.label}, {pawn.gender}, {pawn.Faction?.def.label ?? "no faction"}");

        // Without a second argument the week is left to the mod to choose.
        IncidentDef week = args.Length > 1 ? DefDatabase<IncidentDef>.GetNamed(args[1]) : MoonWeek_Utils.GetRandomMoonWeekDef();
        Console.WriteLine($"\n== The storyteller fires {week.defName}");
        // Worker.TryExecute goes straight to the worker's execution, so CanFireNow is never asked
        // and the week runs even where that check would refuse it.
        bool fired = week.Worker.TryExecute(StorytellerUtility.DefaultParmsNow(week.category, map));
        Console.WriteLine("Fired: " + fired);
        // Any window the week opened is drawn and closed before time moves on, so its text shows
        // up ahead of the first day.
        DrawWindows();

        for (int day = 1; day <= days; day++)
        {
            // 60000 ticks make one in-game day, the same figure as GenDate.TicksPerDay.
            Host.Tick(60000);
            Console.WriteLine($"-- day {day} is over; active: {string.Join(", ", map.gameConditionManager.ActiveConditions.Select(c => c.LabelCap))}");
            DrawWindows();
        }

        Console.WriteLine("\n== The colony at the end");
        foreach (var pawn in map.mapPawns.AllPawnsSpawned)
        {
            // Only humanlike pawns get a mood and a story, so for the deer and the mechanoid the
            // null-conditional paths fall back to empty lists.
            Console.WriteLine($"  {pawn.Name.ToStringShort}: hediffs [{string.Join(", ", pawn.health.hediffSet.hediffs)}]"
                + $", thoughts [{string.Join(", ", pawn.needs.mood?.thoughts.memories.Memories.Select(m => m.LabelCap) ?? new string[0])}]"
                + $", traits [{string.Join(", ", pawn.story?.traits.allTraits.Select(t => t.LabelCap) ?? new string[0])}]"
                + $", inspiration {pawn.mindState.inspirationHandler.curInspiration?.label ?? "none"}"
                + $", mental state {pawn.mindState.mentalState?.label ?? "none"}");
        }
        Console.WriteLine($"  Weather: {map.weatherManager.curWeather.label}; gatherings: [{string.Join(", ", map.gatherings)}]");
        foreach (var condition in map.gameConditionManager.ActiveConditions)
        {
            Console.WriteLine($"  {condition.LabelCap}: animals x{condition.AnimalDensityFactor(map)}, plants x{condition.PlantDensityFactor(map)}"
                + $", electricity {(condition.ElectricityDisabled ? "off" : "on")}, sky {condition.SkyTarget(map)?.ToString() ?? "unchanged"} at {condition.SkyTargetLerpFactor(map)}");
            Console.WriteLine("\n== Its tooltip\n" + condition.TooltipString);
        }

        Console.WriteLine("\n== The conditions list; a click on the first row");
        var listRect = new Rect(0f, 0f, 300f, 400f);
        // UI.drawn collects what the next draw records; clearing it first means the search below
        // sees only what the conditions list drew.
        UI.drawn.Clear();
        map.gameConditionManager.DoConditionsUI(listRect);
        // The first drawn label is taken as the first row; if no label was drawn, the click is
        // skipped.
        UI.Drawn row = UI.drawn.FirstOrDefault(d => d.kind == "label");
        if (row != null)
        {
            UI.ClickAt(row.rect.center);
            // The list is drawn once more after the click, the same click-then-redraw order
            // DrawWindows uses for its Close button.
            map.gameConditionManager.DoConditionsUI(listRect);
        }
        DrawWindows();

        Console.WriteLine("\n== The mod settings");
        // mods[0] is the first Mod class found in the mod's assemblies, so this needs at least
        // one; its category then picks that mod back out in OpenModSettings.
        Host.OpenModSettings(LoadedModManager.mods[0].SettingsCategory());
        DrawWindows();

        string save = Path.Combine(Path.GetTempPath(), "MoonWeeksExample", "colony.xml");
        Console.WriteLine($"\n== Saving to {save} and loading it back");
        Host.SaveGame(save);
        // LoadGame also reruns Init on each condition, so what is printed next is a condition as a
        // reload rebuilds it.
        Host.LoadGame(save);
        foreach (var condition in map.gameConditionManager.ActiveConditions.OfType<GameCondition_MoonWeek>())
            Console.WriteLine($"Loaded: {condition.LabelCap}\n{condition.wiredStory}{condition.GetAffectorsTooltip(condition.weekParams)}");
        DrawWindows();
    }

    /// <summary>Draws each open window as the game would, prints what it drew, then clicks its Close button.</summary>
    static void DrawWindows()
    {
        // Each pass draws the open windows, clicks Close, then draws again so the click is
        // handled; the loop goes on until the stack is empty.
        while (Find.WindowStack.Windows.Any())
        {
            UI.drawn.Clear();
            Find.WindowStack.WindowStackOnGUI();
            foreach (var item in UI.drawn) Console.WriteLine("  draws " + item);
            UI.ClickOn("Close");
            Find.WindowStack.WindowStackOnGUI();
        }
    }

    static string FindRoot()
    {
        // Each step moves to the parent directory; past the root GetDirectoryName gives null, and
        // the current directory is used instead.
        string dir = AppContext.BaseDirectory;
        while (dir != null && !File.Exists(Path.Combine(dir, "About", "About.xml"))) dir = Path.GetDirectoryName(dir);
        return dir ?? Directory.GetCurrentDirectory();
    }
}
