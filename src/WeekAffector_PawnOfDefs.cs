/*
 * Applies one chosen effect definition to pawns spawned on the condition's map. DoAffect picks the
 * def the same way the event affector does, from a scaled pointer and pickRule. It then filters
 * the map's spawned pawns through PawnSelector and passes either every match or one random match
 * to AffectPawn, which is empty here for a subclass to override. Each nullable flag is a three-way
 * filter: null ignores the trait, true requires it, and false excludes it. GetReportString renders
 * these settings as a translated sentence, and GetDebugString lists the raw values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using RimWorld;
using Verse;

namespace MoonWeeks
{
    public class WeekAffector_Pawn<T> : WeekAffector where T : Def
    {
        public List<T> effectDefs;
        public PickRule pickRule;

        public List<PawnKindDef> allowPawnDefs;
        public PawnPickRule pawnPickRule;
        public ColonistGender affectGenderOnly;

        /// <summary>
        /// Null means the trait is not checked; these are saved without a default, so a missing
        /// entry loads as null.
        /// </summary>
        public bool? isAffectColonists;
        public bool? isAffectEnemies;
        public bool? isAffectMechanoids;
        public bool? isAffectAnimals;

        public override void ExposeData()
        {
            // Affector
            Scribe_Collections.Look(ref effectDefs, "effectDefs", LookMode.Def);
            Scribe_Values.Look(ref pickRule, "pickRule", PickRule.First);

            Scribe_Collections.Look(ref allowPawnDefs, "allowPawnDefs", LookMode.Def);
            // Defaults apply when the value is absent from loaded data, so an unset pawn rule
            // targets one random pawn.
            Scribe_Values.Look(ref pawnPickRule, "pawnPickRule", PawnPickRule.Random);
            Scribe_Values.Look(ref affectGenderOnly, "affectGenderOnly", ColonistGender.None);

            Scribe_Values.Look(ref isAffectColonists, "isAffectColonists");
            Scribe_Values.Look(ref isAffectEnemies, "isAffectEnemies");
            Scribe_Values.Look(ref isAffectMechanoids, "isAffectMechanoids");
            Scribe_Values.Look(ref isAffectAnimals, "isAffectAnimals");
            // Parent
            base.ExposeData();
        }
        public override void DoAffect(GameCondition_MoonWeek condition)
        {
            int pointer = GetScaledPointer();
            var effectDef = MoonWeek_Utils.PickItemFromList(effectDefs, pickRule, pointer);

            // The Where query is lazy, so each later enumeration (the empty check, Count, foreach,
            // RandomElement) runs PawnSelector over the spawned pawns again.
            var allPawns = condition.gameConditionManager.ownerMap.mapPawns.AllPawnsSpawned.Where(pawn => this.PawnSelector(pawn));
            // When no pawn passes the filter nothing is applied, and the def picked above goes
            // unused.
            if (!allPawns.EnumerableNullOrEmpty())
            {
                if (MoonWeek_Settings.showDebugOutput)
                    Log.Message($"Found {allPawns.Count()} pawns to apply effect {effectDef.ToString()}");
                // Any pawnPickRule other than All applies the effect to a single randomly chosen
                // pawn.
                if (pawnPickRule == PawnPickRule.All)
                {
                    foreach (var pawn in allPawns)
                    {
                        AffectPawn(pawn, effectDef, condition);
                    }
                }
                else
                {
                    var pawn = allPawns.RandomElement();
                    AffectPawn(pawn, effectDef, condition);
                }
            }
        }
        public virtual void AffectPawn(Pawn pawn, T effectDef, GameCondition_MoonWeek condition)
        {

        }
        public virtual bool PawnSelector(Pawn pawn)
        {
            // The cast relies on ColonistGender and Gender sharing underlying values. None lets
            // every pawn pass, while Female keeps only pawns whose gender equals
            // (Gender)ColonistGender.Female.
            bool checkGender = affectGenderOnly == ColonistGender.None || pawn.gender == (Gender)affectGenderOnly;
            // A false flag selects the pawns that are not colonists, as the report's "non_colonist"
            // wording says.
            bool checkIsColonist = !isAffectColonists.HasValue || isAffectColonists.Value == pawn.IsColonist;
            // AnimalOrWildMan counts wild men as well as animals, so setting this flag to false
            // excludes both.
            bool checkIsAnimal = !isAffectAnimals.HasValue || isAffectAnimals.Value == pawn.AnimalOrWildMan();
            // Pawns with no faction never pass when this flag is set to true, and always pass when
            // it is false.
            bool checkIsEnemy = !isAffectEnemies.HasValue || isAffectEnemies.Value == (pawn.Faction != null && (pawn.Faction.HostileTo(Find.FactionManager.OfPlayer)));
            // Example: with this flag set to false, pawns of the mechanoid faction are dropped,
            // while factionless pawns and pawns of other factions pass.
            bool checkIsMechanoids = !isAffectMechanoids.HasValue || isAffectMechanoids.Value == (pawn.Faction != null && (pawn.Faction == Faction.OfMechanoids));
            // A null or empty kind list allows every pawn kind; otherwise the pawn's kindDef must
            // be in the list.
            bool checkPawnsDefs = allowPawnDefs.NullOrEmpty() || allowPawnDefs.Contains(pawn.kindDef);
            // Every filter must pass. With colonists and enemies both set to true, only pawns that
            // are colonists and also hostile to the player are selected.
            return checkGender && checkIsColonist && checkIsAnimal && checkIsEnemy && checkIsMechanoids && checkPawnsDefs;
        }
        public override string GetReportString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            //Header
            stringBuilder.AppendInNewLine("# " + (translationPresix + "EffectHeader").Translate());
            //Effect type
            stringBuilder.AppendInNewLine((translationPresix + "ApplyEffectListLabel").Translate() + ": ");
            //Effect list
            stringBuilder.AppendInNewLine(this.DefListDecoder(this.effectDefs, "- ").ToLower());
            //Effects pick rule
            stringBuilder.AppendInNewLine((translationPresix + "EffectPickRuleLabel").Translate() + " ");
            // The pick rule key gets a "PR_" tag between the prefix and the enum name.
            string pR_Translation = translationPresix + "PR_" + pickRule.ToString();
            stringBuilder.Append(pR_Translation.Translate());
            if (this.IsScalable)
            {
                string sR_Translation = translationPresix + scaleRule.ToString();
                stringBuilder.Append(" " + sR_Translation.Translate());
            }
            //Who affects
            stringBuilder.AppendInNewLine((translationPresix + "Affected").Translate() + " ");
            // The pawn pick rule uses its own "PPR_" tag, so its keys stay apart from the effect
            // pick rule keys.
            string pPR_Translation = translationPresix + "PPR_" + pawnPickRule.ToString();
            stringBuilder.Append(pPR_Translation.Translate() + " ");
            // Any gender value other than None or Female is reported with the "male" text.
            if (affectGenderOnly != ColonistGender.None)
                stringBuilder.Append(affectGenderOnly == ColonistGender.Female ? (translationPresix + "female").Translate() : (translationPresix + "male").Translate());
            else
                stringBuilder.Append((translationPresix + "every").Translate());
                            
            // Each set flag adds its positive or negated word in a fixed order (colonist, animal,
            // enemy, mechanoids), and unset flags add nothing.
            if (isAffectColonists.HasValue)
                stringBuilder.Append(" " + (isAffectColonists == true ? (translationPresix + "colonist").Translate() : (translationPresix + "non_colonist").Translate()));
            if(isAffectAnimals.HasValue)
                stringBuilder.Append(" " + (isAffectAnimals == true ? (translationPresix + "animal").Translate() : (translationPresix + "non_animal").Translate()));
            if (isAffectEnemies.HasValue)
                stringBuilder.Append(" " + (isAffectEnemies == true ? (translationPresix + "enemy").Translate() : (translationPresix + "non_enemy").Translate()));
            if (isAffectMechanoids.HasValue)
                stringBuilder.Append(" " + (isAffectMechanoids == true ? (translationPresix + "mechanoids").Translate() : (translationPresix + "non_mechanoids").Translate()));

            if (!allowPawnDefs.NullOrEmpty())
            {
                var list = new StringBuilder();
                foreach (var kindDef in allowPawnDefs)
                {
                    // A kind without a label falls back to the translated "empty_label" text, and
                    // each entry ends with a space inside the parentheses.
                    list.Append((kindDef.label ?? (string)(translationPresix + "empty_label").Translate()) + " ");
                }
                stringBuilder.Append(" " + $"{translationPresix}pawns_from_list".Translate() + " (" + list.ToString() + ") ");
            }
            stringBuilder.AppendInNewLine(base.GetReportString());
            return stringBuilder.ToString() ;
        }
        public virtual string DefListDecoder(List<T> list, string separator)
        {
            return MoonWeek_Utils.UnlistDefList(list, separator);
        }
        /// <summary>
        /// A null flag prints as an empty value after its label, since a bool? with no value
        /// converts to an empty string.
        /// </summary>
        public override string GetDebugString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendInNewLine("Effects");
            stringBuilder.AppendInNewLine(this.DefListDecoder(this.effectDefs, "- "));
            stringBuilder.AppendInNewLine("Scale pointer = " + this.GetScaledPointer().ToString());
            stringBuilder.AppendInNewLine("pickRule: " + this.pickRule.ToString());
            stringBuilder.AppendInNewLine("pawnPickRule: " + this.pawnPickRule.ToString());
            stringBuilder.AppendInNewLine("affectGenderOnly: " + this.affectGenderOnly.ToString());
            stringBuilder.AppendInNewLine("isAffectColonists: " + this.isAffectColonists.ToString());
            stringBuilder.AppendInNewLine("isAffectEnemies: " + this.isAffectEnemies.ToString());
            stringBuilder.AppendInNewLine("isAffectMechanoids: " + this.isAffectMechanoids.ToString());
            stringBuilder.AppendInNewLine("isAffectAnimals: " + this.isAffectAnimals.ToString());
            stringBuilder.AppendInNewLine("---");
            stringBuilder.AppendInNewLine(base.GetDebugString());
            stringBuilder.AppendInNewLine("\n");
            return stringBuilder.ToString();
        }
    }
}
