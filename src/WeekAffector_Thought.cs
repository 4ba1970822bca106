/*
 * Defines a thought entry with an optional stage, and an affector that gives selected pawns that
 * memory thought. A valid configured stage is used, and stage 0 is used otherwise.
 */
using RimWorld;
using Verse;

namespace MoonWeeks
{
	public class ThoughtDefItem : DefItem<ThoughtDef>
	{
		public int? stage = null;

		public override void ExposeData()
		{
			base.ExposeData();
			Scribe_Values.Look<int?>(ref stage, "stage", null, false);
		}

		public virtual bool StageIsValid
		{
			get
			{
				// The stage must be set and must index into effectDef.stages. For example, stage 2
				// with three stages is valid.
				return stage != null && !effectDef.stages.NullOrEmpty() && stage >= 0 && stage < effectDef.stages.Count;
			}
		}

		public override string GetReport()
		{
			// A missing or out-of-range stage falls back to the first stage's label.
			return StageIsValid ? effectDef.stages[stage.Value].label : effectDef.stages[0].label;
		}
	};

	public class WeekAffector_Thought : WeekAffector_Pawn<ThoughtDef, ThoughtDefItem>
	{
		public override string Prefix { get => "MW_T_"; }

		public override void AffectPawn(Pawn pawn, ThoughtDefItem thought, GameCondition_MoonWeek condition)
		{
			if (thought.effectDef.IsMemory)
			{
				Thought_Memory memory = thought.StageIsValid ?
					ThoughtMaker.MakeThought(thought.effectDef, thought.stage.Value) : ThoughtMaker.MakeThought(thought.effectDef, 0);

				if (pawn.needs.mood != null)
				{
					pawn.needs.mood.thoughts.memories.TryGainMemory(memory, null);

					if (MoonWeek_Settings.showDebugOutput == true)
						Log.Message($"Applied thought {memory.LabelCap} on pawn {pawn.Name}");
				}
			}
			else
			{
				// Thoughts that are not memories are logged as errors and never applied.
				Log.Error($"{thought.effectDef.defName} is not a memory");
			}
		}

		public override bool PawnSelector(Pawn pawn)
		{
			// Only pawns with a mood need are selected, because the memory is added through that
			// need.
			return base.PawnSelector(pawn) && pawn.needs.mood != null;
		}
	}
}
