using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MoonWeeks;
using RimWorld;
using Verse;
using Xunit;

// The stand-in's state is static, as the game's is, and the mod patches with Harmony when it is made: one load, no parallel tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MoonWeeks.Tests
{
    /// <summary>Loads the repository's mod folder once, as the game does, and gives each test a new colony.</summary>
    public abstract class GameTest
    {
        public static readonly string Root = FindRoot();
        public static readonly string ConfigFolder = Path.Combine(Path.GetTempPath(), "MoonWeeksTests-" + Guid.NewGuid().ToString("N"));
        protected readonly Map map;

        static GameTest()
        {
            LoadedModManager.ConfigFolder = ConfigFolder;
            Host.LoadMod(Root);
        }

        protected GameTest()
        {
            MoonWeek_Settings.showDebugOutput = false;
            MoonWeek_Settings.refireAfterWeekEnds = false;
            MoonWeek_Settings.autoOpenWeekWindow = true;
            MoonWeek_Settings.detailedWeekDescriptions = true;
            Find.WindowStack.Windows.Clear();
            map = Host.NewColony();
        }

        protected static T Named<T>(string defName) where T : Def => DefDatabase<T>.GetNamed(defName);

        protected Pawn P(string name) => map.mapPawns.AllPawnsSpawned.First(p => p.Name.ToStringShort == name);

        protected List<GameCondition_MoonWeek> Weeks => map.GameConditionManager.ActiveConditions.OfType<GameCondition_MoonWeek>().ToList();

        /// <summary>The week's incident fires as the storyteller fires it.</summary>
        protected bool Fire(string defName)
        {
            IncidentDef def = Named<IncidentDef>(defName);
            return def.Worker.TryExecute(StorytellerUtility.DefaultParmsNow(def.category, map));
        }

        /// <summary>A week of one day with these affectors starts on the map and runs 10 ticks.</summary>
        protected GameCondition_MoonWeek RunWeek(params WeekAffector[] affectors)
        {
            var condition = (GameCondition_MoonWeek)GameConditionMaker.MakeCondition(MoonWeeks_DefOF.MoonWeekCondition, 60000);
            condition.weekLabel = "Test week";
            condition.weekParams = new WeekParams { weekDurationInDays = 1, affectors = affectors.ToList() };
            map.GameConditionManager.RegisterCondition(condition);
            Host.Tick(10);
            return condition;
        }

        static string FindRoot()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "About", "About.xml"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }
}
