/*
 * Generic base for affectors that apply one def-based effect to pawns on the condition's map.
 * DoAffect filters the spawned pawns through PawnSelector and picks an entry from effectDefs with
 * MoonWeek_Utils.PickItemFromList, using pickRule and the scaled pointer. It then passes that
 * entry to AffectPawn, either for one random pawn or for every matching pawn, and may re-roll the
 * entry between pawns. Subclasses supply AffectPawn and may narrow PawnSelector. The report and
 * debug strings describe the same filters.
 */
using RimWorld;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using Verse;

namespace MoonWeeks
{
	/// <summary>
	/// Passed to MoonWeek_Utils.PickItemFromList to choose which entry of effectDefs is used.
	/// </summary>
	public enum PickRule
	{
		First = 0,
		Random = 1,
		Scaled = 2
	}

	public enum ColonistGender : byte
	{
		BothMaleFemale = 0,
		/// <summary>
		/// Male and Female use the same numbers as RimWorld's Gender enum, because PawnSelector
		/// compares the two as integers.
		/// </summary>
		Male = 1,
		Female = 2
	}

	/// <summary>
	/// Chooses whether the effect goes to one random matching pawn or to all matching pawns.
	/// </summary>
	public enum PawnPickRule
	{
		Random = 0,
		All = 1
	}	

	public class WeekAffector_Pawn<T, K> : WeekAffector where T : Def, new()
		where K: DefItem<T>
	{		
		public List<K> effectDefs;
		public PickRule pickRule = PickRule.First;

		/// <summary>
		/// Read only when pawnPickRule is All and pickRule is Random.
		/// </summary>
		public bool? applyRandomForEachPawn;

		public List<PawnKindDef> allowPawnDefs; //apply effect only to certain pawn types
		public PawnPickRule pawnPickRule = PawnPickRule.Random;
		public ColonistGender affectGenderOnly = ColonistGender.BothMaleFemale;

		public bool? compactList;

		/// <summary>
		/// Each isAffect flag works as a three-way filter: null ignores that property, true
		/// requires it, false excludes the pawns that have it.
		/// </summary>
		public bool? isAffectColonists;
		public bool? isAffectEnemies;
		public bool? isAffectMechanoids;
		public bool? isAffectAnimals;

		public override void ExposeData()
		{
			// Deep mode is used because each entry saves its own fields through its ExposeData.
			Scribe_Collections.Look<K>(ref effectDefs, "effectDefs", LookMode.Deep);
			Scribe_Values.Look<PickRule>(ref pickRule, "pickRule", PickRule.First, false);

			Scribe_Values.Look<bool?>(ref applyRandomForEachPawn, "applyRandomForEachPawn", null, false);

			Scribe_Collections.Look<PawnKindDef>(ref allowPawnDefs, "allowPawnDefs", LookMode.Def);
			Scribe_Values.Look<PawnPickRule>(ref pawnPickRule, "pawnPickRule", PawnPickRule.Random, false);
			Scribe_Values.Look<ColonistGender>(ref affectGenderOnly, "affectGenderOnly", ColonistGender.BothMaleFemale, false);

			Scribe_Values.Look<bool?>(ref isAffectColonists, "isAffectColonists", null, false);
			Scribe_Values.Look<bool?>(ref isAffectEnemies, "isAffectEnemies", null, false);
			Scribe_Values.Look<bool?>(ref isAffectMechanoids, "isAffectMechanoids", null, false);
			Scribe_Values.Look<bool?>(ref isAffectAnimals, "isAffectAnimals", null, false);

			base.ExposeData();
		}

		public override void DoAffect(GameCondition_MoonWeek condition)
		{			
			// This is a deferred query, so each enumeration below (the empty check, Count,
			// foreach, RandomElement) runs PawnSelector over the spawned pawns again.
			IEnumerable<Pawn> pawns = condition.gameConditionManager.ownerMap.mapPawns.AllPawnsSpawned.Where(pawn => PawnSelector(pawn));

			// When no pawn matches, no effect is picked and nothing is applied.
			if (!pawns.EnumerableNullOrEmpty())
			{
				// The pointer is computed once and reused for every re-roll below.
				int pointer = GetScaledPointer();
				K effect = MoonWeek_Utils.PickItemFromList(effectDefs, pickRule, pointer);

				if (MoonWeek_Settings.showDebugOutput == true)
				{
					Log.Message($"Found {pawns.Count()} pawns to apply effect {effect.ToString()}");
				}

				if (pawnPickRule == PawnPickRule.All)
				{
					foreach (Pawn pawn in pawns)
					{
						AffectPawn(pawn, effect, condition);

						// The re-roll happens after the current pawn is affected. The first pawn
						// therefore always gets the initial pick, and the roll after the last pawn
						// is discarded.
						if (pickRule == PickRule.Random && applyRandomForEachPawn != null && applyRandomForEachPawn.Value == true)
						{
							effect = MoonWeek_Utils.PickItemFromList(effectDefs, pickRule, pointer);
							if (MoonWeek_Settings.showDebugOutput == true)
							{
								Log.Message($"Next effect rolled: {effect.ToString()} because {nameof(applyRandomForEachPawn)} set as {applyRandomForEachPawn.Value.ToString()}");
							}
						}
					}
				}
				else // pawnPickRule == PawnPickRule.Random
				{
					// Exactly one matching pawn receives the effect.
					Pawn pawn = pawns.RandomElement();
					AffectPawn(pawn, effect, condition);
				}
			}
		}

		/// <summary>
		/// Does nothing here. Each subclass applies its effect to the pawn in its override.
		/// </summary>
		public virtual void AffectPawn(Pawn pawn, K effectDef, GameCondition_MoonWeek condition)
		{

		}

		/// <summary>
		/// All selectors must pass. A false flag selects the pawns without that property.
		/// </summary>
		public virtual bool PawnSelector(Pawn pawn)
		{
			// Example: with Female (2), only pawns whose gender value is 2 pass. BothMaleFemale
			// lets every gender through.
			bool genderSelector = affectGenderOnly != ColonistGender.BothMaleFemale ? (int)pawn.gender == (int)affectGenderOnly : true;
			bool colonistSelector = isAffectColonists != null ? isAffectColonists.Value == pawn.IsColonist : true;
			bool animalSelector = isAffectAnimals != null ? isAffectAnimals.Value == pawn.AnimalOrWildMan() : true;
			// A pawn counts as an enemy only if it has a faction that is hostile to the player, so
			// factionless pawns count as non-enemies.
			bool enemySelector = isAffectEnemies != null ? isAffectEnemies.Value == (pawn.Faction != null && pawn.Faction.HostileTo(Find.FactionManager.OfPlayer)) : true;
			bool mechaSelector = isAffectMechanoids != null ? isAffectMechanoids.Value == (pawn.Faction != null && pawn.Faction == Faction.OfMechanoids): true;
			// A null or empty list turns the kind filter off instead of excluding every pawn.
			bool kindSelector = !allowPawnDefs.NullOrEmpty() ? allowPawnDefs.Contains(pawn.kindDef) : true;

			return genderSelector && colonistSelector && animalSelector && enemySelector && mechaSelector && kindSelector;
		}

		public override string GetReportString(bool detailed = true)
		{
			if (!detailed)
				return "- " + Translated("EffectHeader");

			string space = " ";
			StringBuilder repString = new StringBuilder();

			repString.AppendInNewLine($"##  {Translated("ApplyEffectListLabel")} ({base.GetReportString(detailed)}):");

			repString.AppendInNewLine(DefListDecoder(effectDefs, "  - "));

			// The pick rule is shown only when it can matter: a rule other than First, or more
			// than one effect.
			if (pickRule != PickRule.First || effectDefs.Count > 1)
			{
				repString.AppendInNewLine($"{Translated("EffectPickRuleLabel")} {Translated("PR_" + pickRule.ToString())}");
			}

			if (IsScalable)
			{
				// Appended without a new line, so the scale rule continues the previous line.
				repString.Append((space + Translated(scaleRule.ToString())));
			}

			// Builds one phrase from translated words, such as affected, pick mode, gender and
			// then each active filter.
			repString.AppendInNewLine(Translated("Affected") + space);
			repString.Append(Translated("PPR_" + pawnPickRule.ToString()) + space);

			if (affectGenderOnly != ColonistGender.BothMaleFemale)
				repString.Append(affectGenderOnly == ColonistGender.Female ? Translated("female") : Translated("male"));
			else
				repString.Append(Translated("every"));
				
			if (isAffectColonists != null)
				repString.Append(space + (isAffectColonists == true ? Translated("colonist") : Translated("non_colonist")));

			if (isAffectAnimals != null)
				repString.Append(space + (isAffectAnimals == true ? Translated("animal") : Translated("non_animal")));

			if (isAffectEnemies != null)
				repString.Append(space + (isAffectEnemies == true ? Translated("enemy") : Translated("non_enemy")));

			if (isAffectMechanoids != null)
				repString.Append(space + (isAffectMechanoids == true ? Translated("mechanoids") : Translated("non_mechanoids")));

			if (!allowPawnDefs.NullOrEmpty())
			{
				StringBuilder sb = new StringBuilder();
				foreach (var kindDef in allowPawnDefs)
				{
					sb.Append((kindDef.label != null ? kindDef.label :  Translated("empty_label")) + space);
				}

				repString.Append(space + Translated("pawns_from_list") + " (" + sb.ToString() + ") ");
			}

			if (pawnPickRule == PawnPickRule.All && pickRule == PickRule.Random && applyRandomForEachPawn != null && applyRandomForEachPawn.Value == true)
			{
				repString.Append(" (" + Translated("random_for_each") + ") ");
			}

			return repString.ToString();
		}

		/// <summary>
		/// Overload for plain def lists. The effectDefs list uses the entry-item overload below.
		/// </summary>
		public virtual string DefListDecoder(List<T> list, string separator)
		{
			return MoonWeek_Utils.UnlistDefList(list, separator);
		}

		public virtual string DefListDecoder(List<K> list, string separator)
		{
			return MoonWeek_Utils.UnlistDefItemList<K, T>(list, separator);
		}

		public override string GetDebugString()
		{
			StringBuilder repString = new StringBuilder();

			repString.AppendInNewLine("Effects");
			repString.AppendInNewLine(DefListDecoder(effectDefs, "- "));
			repString.AppendInNewLine("Scale pointer = " + GetScaledPointer().ToString());
			repString.AppendInNewLine("pickRule: " + pickRule.ToString());
			repString.AppendInNewLine("applyRandomForEachPawn: " + applyRandomForEachPawn);
			repString.AppendInNewLine("pawnPickRule: " + pawnPickRule.ToString());
			repString.AppendInNewLine("affectGenderOnly: " + affectGenderOnly.ToString());
			repString.AppendInNewLine("isAffectColonists: " + isAffectColonists);
			repString.AppendInNewLine("isAffectEnemies: " + isAffectEnemies);
			repString.AppendInNewLine("isAffectMechanoids: " + isAffectMechanoids);
			repString.AppendInNewLine("isAffectAnimals: " + isAffectAnimals);
			repString.AppendInNewLine("---");
			repString.AppendInNewLine(base.GetDebugString());
			repString.AppendInNewLine("\n");

			return repString.ToString();
		}
	}
}
