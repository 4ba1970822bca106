/*
 * Wraps a single def so it can be saved and reported; the chanced variant adds an optional
 * probability shown after the def's label.
 */
using Verse;

namespace MoonWeeks
{
    public class DefItem<T> : IExposable where T : Def, new()
    {
        public T effectDef;

        public virtual void ExposeData()
        {
            Scribe_Defs.Look(ref effectDef, "effectDef");
        }

        public override string ToString()
        {
            return effectDef.ToString();
        }

        public virtual string GetReport()
        {
            return effectDef.label;
        }
    }

    public class ChancedDefItem<T> : DefItem<T> where T : Def, new()
    {
        /// <summary>
        /// Optional: when null GetReport shows only the label, otherwise a fraction such as 0.25 is
        /// appended as a whole percentage through the P0 format.
        /// </summary>
        public float? procChance;

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref procChance, "procChance");
        }

        public override string GetReport()
        {
            return procChance != null ? $"{base.GetReport()} ({procChance.Value:P0})" : base.GetReport();
        }
    }
}   
