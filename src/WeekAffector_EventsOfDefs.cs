/*
 * Applies one event definition chosen from a list each time the week affects the map. DoAffect
 * takes the base class's scaled pointer and passes it with pickRule to
 * MoonWeek_Utils.PickItemFromList, then hands the chosen def to RunEvent. RunEvent is empty here,
 * so a subclass supplies the actual event by overriding it. ExposeData saves these fields before
 * the base fields. GetDebugString dumps the same settings raw, and GetReportString turns them into
 * translated player text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Verse;
using Verse.Noise;

namespace MoonWeeks
{
    public class WeekAffector_Events<T> : WeekAffector where T : Def
    {
        public List<T> eventDefs;
        public PickRule pickRule;

        public override void ExposeData()
        {
            // Affector
            Scribe_Values.Look(ref pickRule, "pickRule", PickRule.First);
            // LookMode.Def saves each entry as a reference to its def, so loading resolves it to
            // the game's existing def instance instead of a copy.
            Scribe_Collections.Look(ref eventDefs, "eventDefs", LookMode.Def);
            // Parent
            base.ExposeData();
        }
        public override void DoAffect(GameCondition_MoonWeek condition)
        {
            // The pointer comes from the base scaling logic; whether it matters depends on how
            // pickRule is handled by PickItemFromList.
            int pointer = GetScaledPointer();
            var eventDef = MoonWeek_Utils.PickItemFromList(eventDefs, pickRule, pointer);
            RunEvent(eventDef, condition);
        }
        public virtual void RunEvent(T eventDef, GameCondition_MoonWeek condition) { }
        public override string GetDebugString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendInNewLine("Events");
            stringBuilder.AppendInNewLine(this.DefListDecoder(this.eventDefs, "- "));
            stringBuilder.AppendInNewLine("Scale pointer = " + this.GetScaledPointer().ToString());
            stringBuilder.AppendInNewLine("pickRule: " + this.pickRule.ToString());
            stringBuilder.AppendInNewLine("---");
            stringBuilder.AppendInNewLine(base.GetDebugString());
            stringBuilder.AppendInNewLine("\n");
            return stringBuilder.ToString();
        }
        public virtual string DefListDecoder(List<T> list, string separator)
        {
            return MoonWeek_Utils.UnlistDefList(list, separator);
        }
        public override string GetReportString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            string space = " ";
            //Header
            stringBuilder.AppendInNewLine("# " + (translationPresix + "EventHeader").Translate());
            //Effect type
            stringBuilder.AppendInNewLine((translationPresix + "EventListLabel").Translate() + ":");
            //Effect list
            stringBuilder.AppendInNewLine(this.DefListDecoder(this.eventDefs, "- ").ToLower());
            //Effects pick rule
            stringBuilder.AppendInNewLine((translationPresix + "PickRule").Translate() + space);
            // The key is the prefix plus the raw enum name, with no extra tag; the pawn affector
            // inserts "PR_" for the same rule.
            string pR_Translation = translationPresix + pickRule.ToString();
            stringBuilder.Append(pR_Translation.Translate());
            // The scale rule text is appended on the same line as the pick rule, and only when the
            // base class reports the affector as scalable.
            if (this.IsScalable)
            {
                string sR_Translation = translationPresix + scaleRule.ToString();
                stringBuilder.Append(space + sR_Translation.Translate());
            }
            stringBuilder.AppendInNewLine(base.GetReportString());
            return stringBuilder.ToString();
        }
    }
}
