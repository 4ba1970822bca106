/*
 * Defines a trait entry with an optional degree and chance, and an affector that tries to give
 * selected humanlike pawns that trait. A roll against procChance gates each attempt. The trait is
 * skipped if it conflicts with any trait the pawn already has. Otherwise it is added and a
 * positive letter naming the pawn and the condition is sent.
 */
using RimWorld;
using System;
using Verse;

namespace MoonWeeks
{
	public class TraitDefItem : DefItem<TraitDef>
	{
		public int? degree = null;
		public float? procChance = null;

		public override void ExposeData()
		{
			base.ExposeData();
			Scribe_Values.Look<int?>(ref degree, "degree", null, false);
			Scribe_Values.Look<float?>(ref procChance, "procChance", null, false);
		}

		public virtual bool DegreeIsValid
		{
			get
			{
				if (!effectDef.degreeDatas.NullOrEmpty())
				{
					// Collects the degrees the trait declares, and the configured degree is valid
					// only if it is one of them. Example: with degrees {-1, 1}, degree 2 is
					// invalid and the first entry is used.
					System.Collections.Generic.HashSet<int> degrees = new System.Collections.Generic.HashSet<int>(effectDef.degreeDatas.Count);
					foreach (var item in effectDef.degreeDatas)
						degrees.Add(item.degree);
					
					return degree != null && degrees.Contains(degree.Value);
				}

				return false;
			}
		}

		public override string GetReport()
		{
			// An invalid or missing degree falls back to the first degree entry's label.
			string label = DegreeIsValid ? effectDef.DataAtDegree(degree.Value).label : effectDef.degreeDatas[0].label;

			if (procChance != null)
				label += $" ({procChance.Value:P0})";

			return label;
		}
	}

	public class WeekAffector_Trait : WeekAffector_Pawn<TraitDef, TraitDefItem>
	{
		public override string Prefix { get => "MW_Tr_"; }

		public override void AffectPawn(Pawn pawn, TraitDefItem trait, GameCondition_MoonWeek condition)
		{
			float randNum = Rand.Value;
			// Stays "Not gain" when the roll fails or a conflict is found.
			string appStr = "Not gain";
			string confl = String.Empty;

			// A null chance always tries. Otherwise Rand.Value must not exceed the chance.
			if (trait.procChance == null || (trait.procChance != null && randNum <= trait.procChance))
			{				
				TraitDef traitDef = trait.effectDef;
				int degree = trait.DegreeIsValid ? trait.degree.Value : trait.effectDef.degreeDatas[0].degree;
				Trait traitItem = new Trait(traitDef, degree, false);


				TraitSet traitSet = pawn.story.traits;
				// Stops at the first conflicting trait. Its label blocks the gain and is reported
				// in the debug message.
				foreach (var item in traitSet.allTraits)
				{
					if (traitDef.ConflictsWith(item))
					{
						confl = item.Label;
						break;
					}
				}

				if (pawn.story != null && confl == String.Empty)
				{
					pawn.story.traits.GainTrait(traitItem);
					Find.LetterStack.ReceiveLetter(Translated("PerkAddedLabel"), Translated("PerkAddedText", condition.LabelCap, pawn.NameShortColored, traitItem.LabelCap), LetterDefOf.PositiveEvent, pawn, null, null, null, null);

					if (MoonWeek_Settings.showDebugOutput == true)
						Log.Message($"Applied {traitItem.LabelCap} on pawn {pawn.Name}");

					appStr = "Gain";
				}
			}

			if (MoonWeek_Settings.showDebugOutput == true)
				Log.Message($"{appStr} {trait.effectDef.defName} with degree {trait.degree} on pawn {pawn.Name} with chance {(trait.procChance != null ? trait.procChance.Value.ToString() : "null-chance")} rolled {(randNum)} or because {(confl == String.Empty ? "null conflict" : confl)}");
		}

		public override bool PawnSelector(Pawn pawn)
		{
			// Restricts the effect to humanlike pawns, on top of the base filters.
			return base.PawnSelector(pawn) && pawn.RaceProps != null && pawn.RaceProps.Humanlike;
		}
	}
}
