/*
 * Starts the picked inspiration on selected pawns that are not already inspired. Its own selector
 * accepts only colonists, filtered by gender unless both genders are allowed.
 */
using Verse;
using RimWorld;

namespace MoonWeeks
{
    public class InspirationDefItem : DefItem<InspirationDef>
    {
    }
    public class WeekAffector_Inspiration : WeekAffector_Pawn<InspirationDef, InspirationDefItem>
    {
        public override string Prefix => "MW_I_";

        public bool? isAffectColonists = true;
        public bool? isAffectEnemies = null;
        public bool? isAffectMechanoids = null;
        public bool? isAffectAnimals = null;

        public override void AffectPawn(Pawn pawn, InspirationDefItem inspiration, GameCondition_MoonWeek condition)
        {
            // Already-inspired pawns are skipped.
            if (!pawn.Inspired)
            {
                pawn.mindState.inspirationHandler.TryStartInspiration_NewTemp(inspiration.effectDef, condition.Label);
                if (MoonWeek_Settings.showDebugOutput) Log.Message($"Applied {inspiration.effectDef.label} on pawn {pawn.Name}");
            }
        }

        /// <summary>
        /// Gender is matched by enum integer value; BothMaleFemale turns the gender check off.
        /// </summary>
        public override bool PawnSelector(Pawn pawn) => (affectGenderOnly != ColonistGender.BothMaleFemale ? (int)pawn.gender == (int)affectGenderOnly : true) && pawn.IsColonist;
    }
}
