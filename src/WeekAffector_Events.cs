/*
 * Generic affector that, on each execution, picks one entry from eventDefs by pickRule and hands
 * it to RunEvent, which subclasses override while the base version does nothing. Under the Scaled
 * rule, the scaled pointer from the base class selects the entry by index. Debug and report
 * strings list the entries through each item's GetReport.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Verse;
using RimWorld;

namespace MoonWeeks
{
    public class WeekAffector_Events<T, K> : WeekAffector where T : Def, new() where K : DefItem<T>
    {
        public List<K> eventDefs;
        public PickRule pickRule;

        public override void ExposeData()
        {
            Scribe_Values.Look(ref pickRule, "pickRule", PickRule.First);
            // Deep mode stores each item through its own ExposeData.
            Scribe_Collections.Look(ref eventDefs, "eventDefs", LookMode.Deep);
            base.ExposeData();
        }

        public override void DoAffect(GameCondition_MoonWeek condition)
        {
            var scaledPointer = GetScaledPointer();
            // An empty list gives default, so RunEvent can receive null; under Scaled, a pointer
            // outside the list picks the last entry.
            K pickedDef = MoonWeek_Utils.PickItemFromList(eventDefs, pickRule, scaledPointer);
            RunEvent(pickedDef, condition);
        }

        public virtual void RunEvent(K eventDef, GameCondition_MoonWeek condition)
        {
        }

        public override string GetDebugString()
        {
            StringBuilder sb = new StringBuilder();
            GenText.AppendInNewLine(sb, "Events");
            GenText.AppendInNewLine(sb, DefListDecoder(eventDefs, "- "));
            GenText.AppendInNewLine(sb, "Scale pointer = " + GetScaledPointer().ToString());
            GenText.AppendInNewLine(sb, "pickRule: " + pickRule.ToString());
            GenText.AppendInNewLine(sb, "---");
            GenText.AppendInNewLine(sb, base.GetDebugString());
            GenText.AppendInNewLine(sb, "\n");

            return sb.ToString();
        }

        public virtual string DefListDecoder(List<K> list, string separator)
        {
            return MoonWeek_Utils.UnlistDefItemList<K, T>(list, separator);
        }

        public override string GetReportString(bool detailed = true)
        {
            if (!detailed) return "- " + Translated("EventHeader");
            string space = " ";
            StringBuilder result = new StringBuilder();
            GenText.AppendInNewLine(result, $"##  { Translated("EventListLabel")} ({base.GetReportString(detailed)}):");
            GenText.AppendInNewLine(result, DefListDecoder(eventDefs, "  - "));
            // The pick rule is shown only when it affects the result: a rule other than First, or
            // more than one entry.
            if (pickRule != PickRule.First || eventDefs.Count > 1)
            {
                GenText.AppendInNewLine(result, Translated("PickRule") + space + Translated(pickRule.ToString()));
            }
            if (IsScalable)
            {
                // Added to the end of the current line rather than as a new line.
                result.Append(space + Translated(scaleRule.ToString()));
            }

            return result.ToString();
        }
    }
}
