/*
 * Lets an affector add a chosen hediff to pawns, optionally at a given stage. HediffDefItem adds a
 * stage index and a stacking flag to the def entry. AffectPawn builds the hediff and sets its
 * severity near the top of the chosen stage. Unless stacking is allowed, it refreshes an existing
 * hediff of the same def instead of adding another. A new hediff is added only if it would not
 * kill the pawn.
 */
using System;
using System.Linq;
using Verse;
using RimWorld;

namespace MoonWeeks
{
    public class HediffDefItem : DefItem<HediffDef>
    {
        public int? stage;
        public bool? allowStacking;

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref stage, "stage", null);
            Scribe_Values.Look(ref allowStacking, "allowStacking", null);
        }

        public virtual bool StageIsValid => stage != null && !effectDef.stages.NullOrEmpty() && (stage.Value >= 0 && stage.Value < effectDef.stages.Count);
        public virtual bool HasNextStage => StageIsValid && effectDef.stages.Count > 1 && (stage.Value + 1 < effectDef.stages.Count);
        public virtual float GetStageMaxSevirity()
        {
            // Needs a valid stage. With stage minimums 0, 0.5 and 0.8, stage 1 gives 0.79, just
            // under the next stage; the last stage, 2, gives 0.8 + 0.33 = 1.13.
            return HasNextStage ? effectDef.stages[stage.Value + 1].minSeverity - 0.01f : effectDef.stages[stage.Value].minSeverity + 0.33f;
        }

        public override string GetReport()
        {
            return !StageIsValid ? base.GetReport() : $"{base.GetReport()} ({effectDef.stages[stage.Value].label})";
        }
    }

    public class WeekAffector_Hediff : WeekAffector_Pawn<HediffDef, HediffDefItem>
    {
        public override string Prefix => "MW_H_";

        public override void AffectPawn(Pawn pawn, HediffDefItem applyHediff, GameCondition_MoonWeek condition)
        {
            HediffDef def = applyHediff.effectDef;
            var hediff = HediffMaker.MakeHediff(def, pawn);
            if (applyHediff.StageIsValid) hediff.Severity = applyHediff.GetStageMaxSevirity();
            // A null allowStacking counts as false.
            if ((!applyHediff.allowStacking.HasValue) || (applyHediff.allowStacking.HasValue && !applyHediff.allowStacking.Value))
            {
                Hediff existing = pawn.health.hediffSet.GetFirstHediffOfDef(def, false);
                if (existing != null)
                {
                    // The existing hediff takes the new severity, and the freshly made one is
                    // dropped.
                    existing.Severity = hediff.Severity;
                    if (MoonWeek_Settings.showDebugOutput) Log.Message($"Updated severity of {hediff.Label} to {hediff.Severity} on pawn {pawn.Name}");
                    var disappears = existing.TryGetComp<HediffComp_Disappears>();
                    // Restarts the disappear countdown with a new random length.
                    if (disappears != null) disappears.ticksToDisappear = disappears.Props.disappearsAfterTicks.RandomInRange;
                    return;
                }
            }
            // A hediff that would kill the pawn is skipped.
            if (!pawn.health.WouldDieAfterAddingHediff(hediff))
            {
                pawn.health.AddHediff(hediff);
                if (MoonWeek_Settings.showDebugOutput) Log.Message($"Applied {hediff.Label} with severity {hediff.Severity} on pawn {pawn.Name}");
            }
        }
    }
}
