/*
 * Starts a moon week. When no moon week condition is active on the target map, it creates the
 * condition, copies the def's WeekParams, label and description onto it, sets its length and
 * points, sends a letter and registers it. Forced parameters bypass the can-fire checks.
 */
using RimWorld;
using System.Linq;
using Verse;

namespace MoonWeeks
{
    public class IncidentWorker_WeekStarts : IncidentWorker
    {
        protected override bool CanFireNowSub(IncidentParms parms)
        {
            // Without forcing, the incident fires only when a player home map has no moon week
            // condition; forced calls skip both this check and the base checks.
            return (base.CanFireNowSub(parms) &&
                Find.AnyPlayerHomeMap.GameConditionManager.ActiveConditions.Where(cond => cond.def == MoonWeeks_DefOF.MoonWeekCondition).Any() == false) || parms.forced;
        }

        protected override bool TryExecuteWorker(IncidentParms parms)
        {
            if (CanFireNow(parms) || parms.forced)
            {
                Map map = (Map)parms.target;

                if (!map.GameConditionManager.ConditionIsActive(MoonWeeks_DefOF.MoonWeekCondition))
                {
                    GameCondition_MoonWeek condMW = (GameConditionMaker.MakeCondition(MoonWeeks_DefOF.MoonWeekCondition, 420000) as GameCondition_MoonWeek);

                    if (condMW != null)
                    {
                        condMW.weekParams = def.GetModExtension<WeekParams>();

                        var labels = condMW.GetWeekLabels();
                        // A def label is used as a format string whose placeholders {0} to {3}
                        // receive the four random words; without a label, a translated template
                        // combines them.
                        condMW.weekLabel = def.label == null
                            ? "generated_WeekLabel".Translate(labels[0], labels[1], labels[2], labels[3]).ToString()
                            : string.Format(def.label, labels);

                        condMW.weekDescription = MoonWeek_Utils.RemoveReturns(def.description);

                        // The duration is weekDurationInDays times 60000 ticks per day, so a 7-day
                        // week lasts 420000 ticks, the same as the fallback.
                        condMW.Duration = (condMW.weekParams != null) ? condMW.weekParams.weekDurationInDays * GenDate.TicksPerDay : 420000; 

                        condMW.weekParams.weekPoints = parms.points;
                
                        Find.LetterStack.ReceiveLetter(condMW.Label ?? condMW.def.label, def.description ?? condMW.def.letterText, def.letterDef != null ? def.letterDef : MoonWeek_Utils.GetLetterDefByWeekKind(condMW.weekParams.weekKind));

                        map.GameConditionManager.RegisterCondition(condMW);

                        if (MoonWeek_Settings.showDebugOutput)
                        {
                            Log.Message(parms.ToString());
                        }

                        return true;
                    }
                }
            }
            return false;
        }
    }
}
