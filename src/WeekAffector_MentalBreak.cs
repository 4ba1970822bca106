/*
 * Defines a mental-break entry with an optional chance, and an affector that tries to start that
 * break on each pawn passed to it. Pawns that are already in a mental state are skipped without
 * rolling.
 */
using RimWorld;
using Verse;

namespace MoonWeeks
{	
	public class MentalBreakDefItem : ChancedDefItem<MentalBreakDef>
	{
		public override string GetReport()
		{
			// Uses the mental state's label when the break def has none of its own.
			string label = effectDef.label != null ? effectDef.label : 
				effectDef.mentalState.label;

			if (procChance != null)
				return string.Format("{0} ({1:P0})", label, procChance.Value);
			else
				return label;
		}
	}

	public class WeekAffector_MentalBreak : WeekAffector_Pawn<MentalBreakDef, MentalBreakDefItem>
	{
		public override string Prefix { get => "MW_BR_"; }

		public override void AffectPawn(Pawn pawn, MentalBreakDefItem applyBreak, GameCondition_MoonWeek condition)
		{
			if (!pawn.InMentalState)
			{
				float random = Rand.Value;
				string appldStr = "";

				// A null chance means the break is always tried. Otherwise Rand.Value must not
				// exceed the chance, so 0.25 passes about a quarter of the time.
				if (applyBreak.procChance == null || (applyBreak.procChance != null && random <= applyBreak.procChance))
				{
					string letterThoughtLabel = $"{"MW_Reason".Translate()}: {condition.LabelCap}";
					applyBreak.effectDef.Worker.TryStart(pawn, letterThoughtLabel, false);

					appldStr = "Applied";
				}
				else
				{
					appldStr = "Not applied";
				}

				if (MoonWeek_Settings.showDebugOutput == true)
					Log.Message($"{appldStr} {applyBreak.effectDef.defName} with chance {applyBreak.procChance} on pawn {pawn.Name}, random was {random}");
			}
		}
	}
}
