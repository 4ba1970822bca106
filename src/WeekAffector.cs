/*
 * Base class for timed effects applied during a moon-week game condition: subclasses supply
 * DoAffect, and this class decides when it runs. Init sets the first execution tick, either the
 * delay or 10 ticks ahead, and draws a first period. Each call to Execute then checks the schedule
 * for the Once, EveryXHours or Permanent kind and calls DoAffect when it is due. An optional scale
 * curve built from scalePoints maps the game measure chosen by scaleRule to a multiplier, and
 * GetScaledPointer truncates that multiplier to an int index. ExposeData saves the schedule and
 * rebuilds the curve after a load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Verse;
using RimWorld;

namespace MoonWeeks
{
    public abstract class WeekAffector : IExposable
    {
        /// <summary>
        /// Once fires a single time when nextExecutionTick is reached, EveryXHours fires each time
        /// its drawn period lapses, and Permanent fires on every Execute call whatever the tick.
        /// </summary>
        public ExecutionType excecutionType = ExecutionType.Once;
        /// <summary>
        /// Hours between periodic runs, redrawn after each run; the affector counts as periodic
        /// only when this is set and the type is EveryXHours.
        /// </summary>
        public IntRange? reApplyEveryXHours = null;
        /// <summary>
        /// Counts only when positive; null or 0 makes Init schedule the first run 10 ticks ahead,
        /// while a positive value is also added to every later periodic tick.
        /// </summary>
        public int? delayInTicks = null;
        public int? nextExecutionPeriod = null;
        public int lastExecutionTick = 0;
        /// <summary>
        /// Earliest game tick at which a Once or periodic run may happen; Permanent ignores it.
        /// </summary>
        public int nextExecutionTick = 0;

        /// <summary>
        /// Scaling needs this to be true and scalePoints to hold at least one point.
        /// </summary>
        public bool? scalable = null;
        public ScaleRule scaleRule = ScaleRule.ColonyWealth;
        public List<CurvePoint> scalePoints;
        /// <summary>
        /// The curve is not saved, so it is rebuilt from scalePoints after loading; it is built
        /// only while still null.
        /// </summary>
        public SimpleCurve scale;

        /// <summary>
        /// Set by Init and cleared after a Once run, so a Once affector fires at most one time
        /// per Init; kept in the save.
        /// </summary>
        public bool mustBeExcecuted { get; private set; }

        /// <summary>
        /// Converts the drawn period in hours to game ticks.
        /// </summary>
        public readonly int ticksPerHour = 2500;

        /// <summary> Affect pawns by executing it's own Action. </summary>
        /// <param name="condition"> GameCondition_MoonWeek for accessing location features and pawns. </param>
        public abstract void DoAffect(GameCondition_MoonWeek condition);


        public virtual void ExposeData()
        {
            Scribe_Values.Look(ref excecutionType, "excecutionType", ExecutionType.Once);
            Scribe_Values.Look(ref reApplyEveryXHours, "reApplyEveryXHours", null);
            Scribe_Values.Look(ref lastExecutionTick, "lastExecutionTick", 0);
            Scribe_Values.Look(ref nextExecutionTick, "nextExecutionTick", 0);
            Scribe_Values.Look(ref delayInTicks, "delayInTicks", null);
            Scribe_Values.Look(ref nextExecutionPeriod, "nextExecutionPeriod", 0);
            Scribe_Values.Look(ref scalable, "scalable", false);
            Scribe_Collections.Look(ref scalePoints, "points", LookMode.Value);
            Scribe_Values.Look(ref scaleRule, "scaleRule", ScaleRule.ColonyWealth);
            // A Once affector still waiting for its start tick keeps waiting after a load.
            bool mustBeExcecutedSaved = mustBeExcecuted;
            Scribe_Values.Look(ref mustBeExcecutedSaved, "mustBeExcecuted", false);
            mustBeExcecuted = mustBeExcecutedSaved;

            // By PostLoadInit, scalePoints has been read back, so the unsaved curve can be rebuilt
            // from it.
            if (Scribe.mode == LoadSaveMode.PostLoadInit)
            {
                RebuildScaleCurve(scalePoints);
           }
        }

        public virtual bool IsPeriodic => excecutionType == ExecutionType.EveryXHours && reApplyEveryXHours.HasValue;
        public virtual bool IsDelayed => delayInTicks.HasValue && delayInTicks.Value > 0;
        public virtual bool IsScalable => scalable.HasValue && scalable.Value && scalePoints.Any();

        public virtual float ScaleMultiplier
        {
            get
            {
                // Returns -1 as a no-scaling marker. SimpleCurve interpolates linearly, so points
                // (0,0) and (10000,2) with a colony wealth of 5000 give 1.0.
                return IsScalable && scale != null && scale.PointsCount > 0 ? scale.Evaluate(GetRuleValueForScale(scaleRule)) : -1.0f;
            }
        }

        public virtual void Init()
        {
            // At tick 60000, a delay of 2500 gives a first run at 62500; with no delay the first
            // run is at 60010.
            nextExecutionTick = IsDelayed ? Find.TickManager.TicksGame + delayInTicks.Value : Find.TickManager.TicksGame + 10;
            mustBeExcecuted = true;
            if (IsScalable) RebuildScaleCurve(scalePoints);
            // Draws the first period; the first run tick does not use it, and later ticks are set
            // in Execute.
            if (reApplyEveryXHours.HasValue) nextExecutionPeriod = reApplyEveryXHours.Value.RandomInRange;
        }

        public virtual void Execute(GameCondition_MoonWeek condition)
        {
            // Due when a pending Once has reached its tick, when a periodic affector has reached
            // its tick, or always for Permanent.
            bool doIt = ((excecutionType == ExecutionType.Once && mustBeExcecuted && Find.TickManager.TicksGame >= nextExecutionTick) || (IsPeriodic && Find.TickManager.TicksGame >= nextExecutionTick)) || excecutionType == ExecutionType.Permanent;
            if (doIt)
            {
                // Only Once clears the flag, so it cannot fire again until Init runs; periodic and
                // permanent affectors keep it true.
                mustBeExcecuted = excecutionType != ExecutionType.Once;
                lastExecutionTick = Find.TickManager.TicksGame;
                if (IsPeriodic && reApplyEveryXHours.HasValue)
                {
                    nextExecutionPeriod = reApplyEveryXHours.Value.RandomInRange;
                    // With a range of 2-4 drawing 3 at tick 100000 and a delay of 500: 100000 +
                    // 3*2500 + 500 = 108000.
                    nextExecutionTick = lastExecutionTick + (nextExecutionPeriod.Value * ticksPerHour) + (IsDelayed ? delayInTicks.Value : 0);
                }
                // Runs after the schedule is updated, so a subclass reading the ticks sees the
                // next run.
                DoAffect(condition);
                if (MoonWeek_Settings.showDebugOutput)
                {
                    Log.Message(GetDebugString());
                }
            }
        }

        public virtual string GetDebugString()
        {
            StringBuilder sb = new StringBuilder();
            GenText.AppendInNewLine(sb, "Executed affector: " + ToString());
            GenText.AppendInNewLine(sb, "ExcecutionType: " + excecutionType.ToString());
            GenText.AppendInNewLine(sb, "reApplyEveryXHours: " + reApplyEveryXHours.ToString());
            GenText.AppendInNewLine(sb, "delayInTicks: " + delayInTicks.ToString());
            GenText.AppendInNewLine(sb, "nextExecutionPeriod: " + nextExecutionPeriod.ToString());
            GenText.AppendInNewLine(sb, "lastExecutionTick: " + lastExecutionTick.ToString());
            GenText.AppendInNewLine(sb, "nextExecutionTick: " + nextExecutionTick.ToString());
            GenText.AppendInNewLine(sb, "scalable: " + scalable.ToString());
            GenText.AppendInNewLine(sb, "scaleRule: " + scaleRule.ToString());
            GenText.AppendInNewLine(sb, "scalePoints (num?): " + (scalePoints.NullOrEmpty() ? "empty" : scalePoints.Count.ToString()));
            GenText.AppendInNewLine(sb, "scale (is null?): " + (scale == null).ToString());
            GenText.AppendInNewLine(sb, "---");
            GenText.AppendInNewLine(sb, "mustBeExcecuted (after first execution): " + mustBeExcecuted.ToString());
            GenText.AppendInNewLine(sb, "IsScalable: " + IsScalable.ToString());
            GenText.AppendInNewLine(sb, "ScaleMultiplier: " + ScaleMultiplier.ToString());
            GenText.AppendInNewLine(sb, "GetScaledPointer value: " + GetScaledPointer().ToString());
            GenText.AppendInNewLine(sb, "GetRuleValueForScale value: " + GetRuleValueForScale(scaleRule).ToString());
            GenText.AppendInNewLine(sb, "---");

            return sb.ToString();
        }

        /// <summary>
        /// Subclasses override Prefix, so each affector type reads its own translation keys.
        /// </summary>
        public string Translated(string text) => Translator.Translate(Prefix + text);
        public string Translated(string text, params object[] args) => Translator.Translate(Prefix + text, args);

        public virtual string GetReportString(bool detailed = true)
        {
            // For EveryXHours, gives the translated type, the range such as "2-4" (a single number
            // when min equals max), then the translated word for hours.
            return (excecutionType == ExecutionType.EveryXHours ? $"{ Translated(excecutionType.ToString()) } {reApplyEveryXHours.ToStringShort()} { Translated("hours") }" : Translated(excecutionType.ToString()));
        }

        public virtual void RebuildScaleCurve(List<CurvePoint> curvePoints)
        {
            // Once the curve is built, later calls ignore changed points.
            if (curvePoints != null && curvePoints.Any() && scale == null)
            {
                scale = new SimpleCurve(curvePoints);
            }
        }

        public virtual int GetScaledPointer()
        {
            int val = 0;
            if (IsScalable && ScaleMultiplier >= 0.0f)
            {
                // Truncates, so a multiplier of 2.7 gives index 2; when not scalable or the
                // multiplier is negative, the result stays 0.
                val = (int)ScaleMultiplier;
            }
            return val;
        }

        public virtual float GetRuleValueForScale(ScaleRule rule)
        {
            // Stays 0 for a rule not listed below, or when the map or storyteller is missing.
            float value = 0.0f;

            switch (rule)
            {
                case ScaleRule.ColonyAgeInDays:
                    // Game age in days, e.g. 120000 ticks / 60000 ticks per day = 2.
                    value = Find.TickManager.TicksGame / (float)GenDate.TicksPerDay;
                    break;

                case ScaleRule.ColonyWealth:
                    value = (Find.CurrentMap == null) ? 0.0f : Find.CurrentMap.wealthWatcher.WealthTotal;
                    break;

                case ScaleRule.GameDifficulty:
                    value = (Find.Storyteller == null) ? 0.0f : Find.Storyteller.difficulty.difficulty;
                    break;

                case ScaleRule.NumberOfColonists:
                    value = (Find.CurrentMap == null) ? 0.0f : Find.CurrentMap.mapPawns.FreeColonists.Count();
                    break;

                case ScaleRule.RaidPower:
                    value = (Find.CurrentMap == null) ? 0.0f : StorytellerUtility.DefaultThreatPointsNow(Find.CurrentMap);
                    break;
            }

            return value;
        }

        public virtual string Prefix => "MW_";
    }
}
