/*
 * Checks what the player sees of a week: the tooltip built from its label, dates and affector
 * reports under both settings, the report string of single affectors, and the story window.
 * UI.drawn records what the patched conditions list and the windows draw, so clicks can be aimed
 * at the recorded rectangles and the drawn text checked. The last test drives the mod settings
 * window and then builds the mod again to show that its settings were saved.
 */
using System;
using System.Linq;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

namespace MoonWeeks.Tests
{
    public class ScreenTests : GameTest
    {
        [Fact]
        public void TheTooltip_ShowsLabelDateTimeLastedDescriptionAndEffects()
        {
            Fire("MW_WeekOfPlenty");
            // One day plus 2500 ticks, one in-game hour, gives the 1 days 1 hours shown as lasted.
            Host.Tick(60000 + 2500);
            var week = Weeks.Single();
            // Split on both line break forms, since parts of the tooltip may use either.
            string[] lines = week.TooltipString.Split(new[] { Environment.NewLine, "\n" }, StringSplitOptions.None);

            Assert.Equal(week.LabelCap, lines[0]);
            // The start date uses tick 0 and the map tile's longitude and latitude.
            Assert.Equal("Started: " + GenDate.DateFullStringAt(0, Find.WorldGrid.LongLatOf(map.Tile)), lines[2]);
            Assert.Equal("Lasted: " + "1 days 1 hours".Colorize(ColoredText.DateTimeColor), lines[3]);
            Assert.Contains(week.Description, lines);
            Assert.Contains("##  Thoughts (once):", lines);
            Assert.Contains("  - calmed by moonlight", lines);
            // With debug output off the week points are not shown.
            Assert.DoesNotContain($"({week.weekParams.weekPoints})", week.TooltipString);

            MoonWeek_Settings.detailedWeekDescriptions = false;
            MoonWeek_Settings.showDebugOutput = true;
            lines = week.TooltipString.Split(new[] { Environment.NewLine, "\n" }, StringSplitOptions.None);
            Assert.Equal($"({week.weekParams.weekPoints})", lines[1]);
            Assert.Equal(new[] { "- Moods", "- Inspirations", "- Map effects", "- New traits", "- Incidents" }, lines.Where(l => l.StartsWith("- ")));
        }

        [Fact]
        public void DetailedReports_ListOnlyWhatApplies()
        {
            var hediffs = Named<IncidentDef>("MW_WeekOfShadows").GetModExtension<WeekParams>().affectors[0];
            // The report gives the effect list with stage labels, then the pick rule and the
            // affected pawns.
            Assert.Equal("##  Hediffs (every 12~24 hours):\n  - flu (serious)\n  - poison (mild)\nPicked: by the scale by colony age\nAffects: one random every colonist",
                hediffs.GetReportString().Replace(Environment.NewLine, "\n"));
            var thought = new WeekAffector_Thought
            {
                excecutionType = ExecutionType.Permanent,
                effectDefs = new System.Collections.Generic.List<ThoughtDefItem> { new ThoughtDefItem { effectDef = Named<ThoughtDef>("MoonDread"), stage = 9 } },
                isAffectAnimals = false,
                allowPawnDefs = new System.Collections.Generic.List<PawnKindDef> { Named<PawnKindDef>("Raider") },
            };
            // An affector restricted by allowPawnDefs lists those kinds in its Affects line.
            Assert.Equal("##  Thoughts (all week long):\n  - uneasy under the moon\nAffects: one random every non-animal of the kinds (raider ) ",
                thought.GetReportString().Replace(Environment.NewLine, "\n"));
            var map = new WeekAffector_Map { affectPlants = true, plantsMultiplier = 0.5f, targetSky = new SkyTarget() };
            // Only the effects set are listed: plant density with two decimals and a sky change
            // line, with no population line.
            Assert.Equal("##  Map effects (once):\nPlant density: 0.50\nThe sky changes", map.GetReportString().Replace(Environment.NewLine, "\n"));
        }

        [Fact]
        public void ClickingTheWeeksRow_OpensItsStoryWindow()
        {
            // With auto-open off, only a click can open the week's window.
            MoonWeek_Settings.autoOpenWeekWindow = false;
            // An unrelated condition shares the list, so its row must not open the week's window.
            map.GameConditionManager.RegisterCondition(GameConditionMaker.MakeCondition(new GameConditionDef { defName = "Eclipse", label = "eclipse" }, 60000));
            Fire("MW_WeekOfPlenty");
            var week = Weeks.Single();
            var list = new Rect(0f, 0f, 300f, 300f);

            UI.drawn.Clear();
            map.GameConditionManager.DoConditionsUI(list);
            // The click is handled on the next DoConditionsUI call, which is why the list is drawn
            // again after each click.
            UI.ClickAt(UI.drawn.Single(d => d.text == "Eclipse").rect.center);
            map.GameConditionManager.DoConditionsUI(list);
            Assert.Empty(Find.WindowStack.Windows);
            UI.ClickAt(UI.drawn.Last(d => d.text == week.LabelCap).rect.center);
            map.GameConditionManager.DoConditionsUI(list);
            // Clicking the week's row opens exactly one Dialog_MoonWeek.
            Assert.IsType<Dialog_MoonWeek>(Find.WindowStack.Windows.Single());

            UI.drawn.Clear();
            Find.WindowStack.WindowStackOnGUI();
            Assert.Equal("Storytellers/BlankPortrait ScaleAndCrop", UI.drawn.Single(d => d.kind == "texture").text);
            Assert.Equal(Color.yellow, UI.drawn.Single(d => d.text == week.Label).color);
            string story = UI.drawn.Last(d => d.kind == "label").text;
            // The story label joins description, story and affector tooltip, each indented and
            // ending with a space.
            Assert.Equal($"     {week.Description} \n     {week.wiredStory} \n     {week.GetAffectorsTooltip(week.weekParams)}", story);
            // The label's height matches the text height computed at a width of 348.
            Assert.Equal(Text.CalcHeight(story, 348f), UI.drawn.Last(d => d.kind == "label").rect.height);
        }

        [Fact]
        public void TheSettingsWindow_FlipsResetsAndSavesForTheNextStart()
        {
            var window = Host.OpenModSettings("Moon weeks");
            UI.drawn.Clear();
            Find.WindowStack.WindowStackOnGUI();
            // The settings window draws four checkboxes and a Reset button.
            Assert.Equal(4, UI.drawn.Count(d => d.kind == "checkbox"));
            Assert.Contains(UI.drawn, d => d.kind == "button" && d.text == "Reset");

            UI.ClickOn("Show debug output");
            Find.WindowStack.WindowStackOnGUI();
            UI.ClickOn("Detailed week descriptions");
            Find.WindowStack.WindowStackOnGUI();
            Assert.True(MoonWeek_Settings.showDebugOutput);
            UI.ClickOn("Reset");
            Find.WindowStack.WindowStackOnGUI();
            // Reset restores the defaults, turning debug output off and detailed descriptions on.
            Assert.Equal((false, true), (MoonWeek_Settings.showDebugOutput, MoonWeek_Settings.detailedWeekDescriptions));

            UI.ClickOn("Start a new week when one ends");
            Find.WindowStack.WindowStackOnGUI();
            // Closing the window writes the settings; the field is then set back to false so that
            // only the saved file can make it true again.
            window.Close();
            MoonWeek_Settings.refireAfterWeekEnds = false;

            // The next start reads the file; it patches again, so the extra patch is taken off after.
            new MoonWeek_Mod(LoadedModManager.GetMod<MoonWeek_Mod>().Content);
            // Building the mod again applies the patches once more, so the transpiler is taken off
            // and added again.
            new Harmony("modauthor.moonweeks.condmanpatch").UnpatchAll("modauthor.moonweeks.condmanpatch");
            new Harmony("modauthor.moonweeks.condmanpatch").PatchAll(typeof(MoonWeek_Mod).Assembly);
            Assert.True(MoonWeek_Settings.refireAfterWeekEnds);
            Assert.Same(MoonWeek_Settings.Get(), LoadedModManager.GetMod<MoonWeek_Mod>().GetSettings<MoonWeek_Settings>());
        }
    }
}
