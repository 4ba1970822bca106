/*
 * Tests for moon weeks, driven through the GameTest harness: each test fires an incident by def
 * name, advances game ticks with Host.Tick and checks the map's active week condition, its
 * letters, messages, windows and affector ticks. A second week cannot start while one is active,
 * so tests that need a fresh week first clear the map's active game conditions. Some tests change
 * static settings or a def's letterDef.
 */
using System.Linq;
using System.Text.RegularExpressions;
using RimWorld;
using Verse;
using Xunit;

namespace MoonWeeks.Tests
{
    public class WeekTests : GameTest
    {
        /// <summary>
        /// Builds a regex alternation group from the key's words split on ';'. For words "red;blue"
        /// it yields "(red|blue)", so a label pattern accepts any one of them.
        /// </summary>
        static string Words(string key) => "(" + string.Join("|", MoonWeek_Utils.GetWords(key, ';')) + ")";

        [Fact]
        public void AWeekStarts_WithItsLabelTextDurationPointsAndLetter()
        {
            Assert.True(Fire("MW_WeekOfPlenty"));

            var week = Weeks.Single();
            IncidentDef def = Named<IncidentDef>("MW_WeekOfPlenty");
            Assert.Matches($"^{Words("MW_Label_A")} week of the {Words("MW_Label_D")}$", week.Label);
            // The week's description is the def description with its newlines removed.
            Assert.Equal(def.description.Replace("\n", ""), week.Description);
            // Three days of 60000 ticks each, so 180000 ticks.
            Assert.Equal(3 * 60000, week.Duration);
            Assert.Equal(StorytellerUtility.DefaultThreatPointsNow(map), week.weekParams.weekPoints);
            Letter letter = Find.LetterStack.letters.Single();
            Assert.Equal((week.Label, def.description), (letter.label, letter.text));
            Assert.Same(LetterDefOf.PositiveEvent, letter.def);
            Assert.IsType<Dialog_MoonWeek>(Find.WindowStack.Windows.Single());
        }

        [Fact]
        public void AWeekDoesNotStart_WhileAnotherIsActive()
        {
            Fire("MW_WeekOfPlenty");
            IncidentDef shadows = Named<IncidentDef>("MW_WeekOfShadows");

            // Unforced parms are rejected while a week runs. Forced parms pass CanFireNow, but
            // TryExecute still refuses, so only the first week remains.
            Assert.False(shadows.Worker.CanFireNow(StorytellerUtility.DefaultParmsNow(shadows.category, map)));
            Assert.False(Fire("MW_WeekOfShadows"));
            var forced = StorytellerUtility.DefaultParmsNow(shadows.category, map);
            forced.forced = true;
            Assert.True(shadows.Worker.CanFireNow(forced));
            Assert.False(shadows.Worker.TryExecute(forced));
            Assert.Single(Weeks);
        }

        [Fact]
        public void AWeekWithoutALabel_GetsAGeneratedOne_AndItsLetterComesByKindOrDef()
        {
            IncidentDef shadows = Named<IncidentDef>("MW_WeekOfShadows");
            Fire("MW_WeekOfShadows");
            Assert.Matches($"^{Words("MW_Label_A")} {Words("MW_Label_B")} of the {Words("MW_Label_C")} {Words("MW_Label_D")}$", Weeks.Single().Label);
            Assert.Same(LetterDefOf.ThreatBig, Find.LetterStack.letters.Last().def);

            // Clearing the active conditions ends the first week, so the second Fire can start a
            // new one.
            map.GameConditionManager.ActiveConditions.Clear();
            shadows.letterDef = LetterDefOf.NeutralEvent;
            // The finally block puts letterDef back to null even if Fire throws, so later tests
            // see the def unchanged.
            try { Fire("MW_WeekOfShadows"); }
            finally { shadows.letterDef = null; }
            Assert.Same(LetterDefOf.NeutralEvent, Find.LetterStack.letters.Last().def);
        }

        [Fact]
        public void AWeekRuns_ItsStoryAndItsAffectorsOnTheirSchedules()
        {
            MoonWeek_Settings.autoOpenWeekWindow = false;
            Fire("MW_WeekOfPlenty");
            var week = Weeks.Single();
            Assert.Empty(Find.WindowStack.Windows);
            Assert.Contains(map.mapPawns.FreeColonists, p => week.wiredStory.Contains(p.Name.ToStringShort));

            // Nothing applies for the first 9 ticks. On the 10th tick each free colonist gets a
            // MoonCalm memory, animal density rises from 1 to 1.5 and plant density becomes 1.2.
            Host.Tick(9);
            Assert.All(map.mapPawns.FreeColonists, p => Assert.Empty(p.needs.mood.thoughts.memories.Memories));
            Assert.Equal(1f, week.AnimalDensityFactor(map));
            Host.Tick(1);
            Assert.All(map.mapPawns.FreeColonists, p => Assert.Equal("MoonCalm", p.needs.mood.thoughts.memories.Memories.Single().def.defName));
            Assert.Equal(1.5f, week.AnimalDensityFactor(map));
            Assert.Equal(1.2f, week.PlantDensityFactor(map));

            // After 10 + 489 + 1 = 500 ticks, exactly one spawned pawn is inspired, and it is
            // female.
            Host.Tick(489);
            Assert.DoesNotContain(map.mapPawns.AllPawnsSpawned, p => p.Inspired);
            Host.Tick(1);
            Assert.Equal(Gender.Female, map.mapPawns.AllPawnsSpawned.Single(p => p.Inspired).gender);
        }

        [Fact]
        public void ExecutionTypes_RunOnTheirSchedules()
        {
            var once = new WeekAffector_Map { excecutionType = ExecutionType.Once };
            var delayed = new WeekAffector_Map { excecutionType = ExecutionType.Once, delayInTicks = 100 };
            var hourly = new WeekAffector_Map { excecutionType = ExecutionType.EveryXHours, reApplyEveryXHours = new IntRange(3, 3), delayInTicks = 500 };
            var permanent = new WeekAffector_Map { excecutionType = ExecutionType.Permanent };

            RunWeek(once, delayed, hourly, permanent);
            // RunWeek leaves the clock at tick 10. The once affector runs there and clears
            // mustBeExcecuted, while the delayed one waits.
            Assert.Equal((10, false), (once.lastExecutionTick, once.mustBeExcecuted));
            Assert.Equal(0, delayed.lastExecutionTick);
            Host.Tick(90);
            // Ninety more ticks reach tick 100, the delayed affector's delayInTicks.
            Assert.Equal(100, delayed.lastExecutionTick);
            Host.Tick(400);
            // At tick 500 the hourly affector first runs. Its next run is 500 + 3 hours × 2500
            // ticks + the 500-tick delay, which is 8500.
            Assert.Equal((500, 500 + 3 * 2500 + 500), (hourly.lastExecutionTick, hourly.nextExecutionTick));
            Host.Tick(7990);
            Assert.Equal(500, hourly.lastExecutionTick);
            Host.Tick(10);
            // At tick 8490 it has not rerun; at 8500 it does. The permanent affector also shows
            // 8500, so it ran on the latest tick, while once and delayed stay at 10 and 100.
            Assert.Equal(8500, hourly.lastExecutionTick);
            Assert.Equal((10, 100, 8500), (once.lastExecutionTick, delayed.lastExecutionTick, permanent.lastExecutionTick));
        }

        [Fact]
        public void AWeekEnds_WithItsMessage_AndTheNamedNextWeekFollows()
        {
            Fire("MW_WeekOfPlenty");
            string label = Weeks.Single().LabelCap;

            // One tick before three days the week is still active. The final tick posts "<label>
            // is over." and starts the next week, which uses MW_WeekOfShadows's WeekParams.
            Host.Tick(3 * 60000 - 1);
            Assert.Equal(label, Weeks.Single().LabelCap);
            Host.Tick(1);
            Assert.Contains(label + " is over.", Messages.messages);
            Assert.Same(Named<IncidentDef>("MW_WeekOfShadows").GetModExtension<WeekParams>(), Weeks.Single().weekParams);
        }

        [Fact]
        public void TheNextWeek_ComesByKind_ByRefire_OrNotAtAll()
        {
            Fire("MW_WeekOfShadows");
            // MW_WeekOfShadows lasts four days and is followed by a Good week.
            Host.Tick(4 * 60000);
            Assert.Equal(WeekKind.Good, Weeks.Single().weekParams.weekKind);

            map.GameConditionManager.ActiveConditions.Clear();
            var week = RunWeek();
            // With nextWeek set to MW_Party and nextWeekKind set to Bad, the test expects a Bad
            // week to follow.
            week.weekParams.nextWeek = Named<IncidentDef>("MW_Party");
            week.weekParams.nextWeekKind = WeekKind.Bad;
            Host.Tick(60000);
            Assert.Equal(WeekKind.Bad, Weeks.Single().weekParams.weekKind);

            map.GameConditionManager.ActiveConditions.Clear();
            Fire("MW_QuietMoon");
            Host.Tick(2 * 60000);
            // MW_QuietMoon ends with no successor unless refireAfterWeekEnds is on, which this
            // test leaves set.
            Assert.Empty(Weeks);

            MoonWeek_Settings.refireAfterWeekEnds = true;
            Fire("MW_QuietMoon");
            Host.Tick(2 * 60000);
            Assert.Single(Weeks);
        }
    }
}
