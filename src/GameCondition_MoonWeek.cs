/*
 * Runs a moon week as a game condition whose label, description, density factors, sky target and
 * electricity flag are plain fields set by the week-start incident and saved with the game. Init
 * creates a story if none is set, initialises each affector and may open the info dialog; on every
 * tenth tick the affectors flagged for execution act on this condition. End removes the condition
 * and, when the week parameters or settings ask for it, forces the next week's incident on the
 * same map.
 */
using RimWorld;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Verse;

namespace MoonWeeks
{
    public class GameCondition_MoonWeek : GameCondition
    {
        public WeekParams weekParams;

        public string weekLabel;
        public string weekDescription;

        /// <summary>
        /// Both factors default to 1, which leaves density unchanged unless a week sets them, and
        /// they are returned for any map.
        /// </summary>
        public float animalDensityFactor = 1f;
        public float plantDensityFactor = 1f;
        public float floraDensityFactor;

        public bool disableElectricity;

        /// <summary>
        /// Null means no sky override, and SkyTargetLerpFactor then returns 0.
        /// </summary>
        public SkyTarget? targetSky;

        public string wiredStory;

        public override string Label => weekLabel;
        public override string LabelCap => Label.CapitalizeFirst();
        public override string Description => weekDescription;

        public override float AnimalDensityFactor(Map map)
        {
            return animalDensityFactor;
        }

        public override float PlantDensityFactor(Map map)
        {
            return plantDensityFactor;
        }

        public override bool ElectricityDisabled
        {
            get { return disableElectricity; }
        }

        public override void GameConditionTick()
        {
            // Limits affector work to one call per 10 game ticks, for example at ticks 10, 20 and
            // 30.
            if (Find.TickManager.TicksGame % 10 == 0) ExecuteAffectors();
        }

        public override void Init()
        {
            base.Init();

            wiredStory = wiredStory ?? MoonWeek_Utils.GenerateWeekTale(Label);

            if (weekParams != null && weekParams.affectors.Any())
            {
                foreach (var weekAffector in weekParams.affectors) weekAffector.Init();
            }

            if (MoonWeek_Settings.autoOpenWeekWindow) 
                ConditionOnClick();

            // The reported next week follows the same priority as End: an explicit def first, then
            // a random week of a kind, then a fully random week when refiring is enabled.
            if (MoonWeek_Settings.showDebugOutput) 
            { 
                var nextWeek = "not set";

                if (weekParams.nextWeek != null)
                {
                    nextWeek = weekParams.nextWeek.defName;
                }
                else if (weekParams.nextWeekKind != null)
                {
                    nextWeek = $"random {weekParams.nextWeekKind.ToString().ToLower()}";
                }
                else if (MoonWeek_Settings.refireAfterWeekEnds)
                {
                    nextWeek = "full random";
                }
                Log.Message($"Week {Label} started. This week is {weekParams.weekKind}. Week duration is {weekParams.weekDurationInDays} days. Next week: {nextWeek}");
            }
        }

        /// <summary>
        /// Draws one random word from each of four semicolon-separated translation lists; the
        /// week-start incident fills label placeholders 0 to 3 with them in this order.
        /// </summary>
        public string[] GetWeekLabels()
        {
            return new []
            {
                MoonWeek_Utils.GetWords("MW_Label_A", ';').RandomElement(),
                MoonWeek_Utils.GetWords("MW_Label_B", ';').RandomElement(),
                MoonWeek_Utils.GetWords("MW_Label_C", ';').RandomElement(),
                MoonWeek_Utils.GetWords("MW_Label_D", ';').RandomElement()
            };
        }

        public override void End()
        {
            
            if (!suppressEndMessage && def.endMessage != null)
            {
                Messages.Message(Label + " " + def.endMessage, MessageTypeDefOf.NeutralEvent, true);
            }
            // The condition is removed before any follow-up starts, so the week-start worker's
            // check for an active moon week condition no longer sees this one.
            gameConditionManager.ActiveConditions.Remove(this);

            if (weekParams.nextWeek != null || weekParams.nextWeekKind != null || MoonWeek_Settings.refireAfterWeekEnds)
            {
                // Picks the next incident in priority order: nextWeek only if it is a registered
                // def handled by IncidentWorker_WeekStarts, otherwise a random def of
                // nextWeekKind, otherwise a fully random week when refiring is on. An invalid
                // nextWeek falls through to the later options, and the result can be null.
                var incidentDef =
                    (weekParams.nextWeek != null && DefDatabase<IncidentDef>.AllDefsListForReading.Contains(weekParams.nextWeek) && weekParams.nextWeek.workerClass == typeof(IncidentWorker_WeekStarts))
                        ? weekParams.nextWeek
                        : weekParams.nextWeekKind != null
                            ? MoonWeek_Utils.GetRandomByWeekKind((WeekKind)weekParams.nextWeekKind)
                            : MoonWeek_Settings.refireAfterWeekEnds
                                ? MoonWeek_Utils.GetRandomMoonWeekDef()
                                : null;

                if (incidentDef != null)
                {
                    Map map = gameConditionManager.ownerMap;

                    // Points-scaled incidents take their parameters from the storyteller's first
                    // on/off-cycle or random-main component; other incidents use the default
                    // parameters for the current moment.
                    var parms = incidentDef.pointsScaleable
                        ? Find.Storyteller.storytellerComps.First(
                                (StorytellerComp x) => x is StorytellerComp_OnOffCycle || x is StorytellerComp_RandomMain)
                            .GenerateParms(incidentDef.category, map)
                        : StorytellerUtility.DefaultParmsNow(incidentDef.category, map);


                    // Forcing lets the week-start worker skip its can-fire checks, so the next
                    // week starts even when the storyteller would not allow it.
                    parms.forced = true;
                    incidentDef.Worker.TryExecute(parms);
                }
            }
        }

        /// <summary>
        /// Builds a new dialog on each call and copies the current label, description, story and
        /// affector report into it, so later changes to the condition do not reach an open window.
        /// </summary>
        public virtual void ConditionOnClick()
        {
            var infoDialog = new Dialog_MoonWeek();

            infoDialog.windowLabel = Label;
            infoDialog.windowDescription = Description;
            infoDialog.wiredStory = wiredStory;
            infoDialog.weekEffects = GetAffectorsTooltip(weekParams);

            Find.WindowStack.Add(infoDialog);
        }

        public override string TooltipString
        {
            get
            {
                StringBuilder stringBuilder = new StringBuilder();

                stringBuilder.AppendLine(LabelCap);

                if (MoonWeek_Settings.showDebugOutput) stringBuilder.Append($"({weekParams.weekPoints})");

                // Dates are localised by tile longitude, taken from this condition's own map
                // first, then the current map, then any player home map, and (0,0) when none
                // exists.
                Vector2 longLat = (SingleMap != null) ? Find.WorldGrid.LongLatOf(SingleMap.Tile) 
                    : (Find.CurrentMap != null) ? Find.WorldGrid.LongLatOf(Find.CurrentMap.Tile)
                    : ((Find.AnyPlayerHomeMap != null) ? Find.WorldGrid.LongLatOf(Find.AnyPlayerHomeMap.Tile) 
                    : Vector2.zero);
                
                stringBuilder.AppendInNewLine($"{Translator.Translate("MW_Started")}: " + GenDate.DateFullStringAt(GenDate.TickGameToAbs(startTick), longLat));
                stringBuilder.AppendInNewLine($"{Translator.Translate("MW_Lasted")}: " + GenDate.ToStringTicksToPeriod(TicksPassed, true, false, true, true).Colorize(ColoredText.DateTimeColor));
                stringBuilder.AppendInNewLine("\n" + Description + "\n");
                stringBuilder.AppendInNewLine(GetAffectorsTooltip(weekParams));

                return stringBuilder.ToString();
            }
        }

        public string GetAffectorsTooltip(WeekParams weekParams)
        {
            StringBuilder stringBuilder = new StringBuilder();

            // Returns an empty string when there are no parameters or no affectors; otherwise it
            // returns a header followed by one report per affector, detailed or short according to
            // the settings.
            if (weekParams != null && !weekParams.affectors.NullOrEmpty())
            {
                stringBuilder.AppendInNewLine("\n" + Translator.Translate("MW_Modifiers") + ":");
                foreach (var a in weekParams.affectors) stringBuilder.AppendInNewLine(a.GetReportString(MoonWeek_Settings.detailedWeekDescriptions) + "\n");
            }

            return stringBuilder.ToString();
        }

        private void ExecuteAffectors()
        {
            var weekEffects = weekParams?
                .affectors.Where(a => a.mustBeExcecuted);

            if (!weekEffects.EnumerableNullOrEmpty())
            {
                foreach (var a in weekEffects) a.Execute(this);
            }
        }

        public override void ExposeData()
        {
            Scribe_Values.Look(ref animalDensityFactor, "animalDensityFactor", 1.0f, false);
            Scribe_Values.Look(ref plantDensityFactor, "plantDensityFactor", 1.0f, false);
            Scribe_Values.Look(ref wiredStory, "wiredStory", null, false);
            Scribe_Values.Look(ref weekLabel, "weekLabel", null, false);
            Scribe_Values.Look(ref weekDescription, "weekDescription", null, false);
            Scribe_Values.Look(ref floraDensityFactor, "floraDensityFactor", 1.0f, false);
            Scribe_Values.Look(ref disableElectricity, "disableElectricity", false, false);
            Scribe_Values.Look(ref targetSky, "targetSky", null, false);

            Scribe_Deep.Look(ref weekParams, "weekParams");

            base.ExposeData();
        }

        public override SkyTarget? SkyTarget(Map map)
        {
            return targetSky;
        }

        public override float SkyTargetLerpFactor(Map map)
        {
            // When a target sky is set, the sky is blended in and out, ramping over the first and
            // last 200 ticks of the week.
            return targetSky != null ? GameConditionUtility.LerpInOutValue(TicksPassed, TicksLeft, 200f) : 0;
        }
    }
}
