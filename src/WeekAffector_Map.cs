/*
 * Copies map-wide settings from this affector onto a moon-week condition: the animal and plant
 * density factors, an electricity shutdown and a target sky. The fields are nullable so that an
 * unset value leaves the condition's own value untouched. A density change applies only when its
 * flag is true and its multiplier is non-null. When the base class reports the affector as
 * scalable, each multiplier is multiplied by ScaleMultiplier. The same rules feed the debug and
 * report text.
 */
using RimWorld;
using System;
using System.Text;
using Verse;

namespace MoonWeeks
{
	public class WeekAffector_Map : WeekAffector
	{
		/// <summary>
		/// Null means not configured. DoAffect then leaves the matching condition field as it is.
		/// </summary>
		public bool? affectPopulation = null;
		public bool? affectPlants = null;
		public float? populationMultiplier = null;
		public float? plantsMultiplier = null;
		public bool? disableElectricity = null;
		public SkyTarget? targetSky = null;

		public override void ExposeData()
		{
			Scribe_Values.Look<bool?>(ref affectPopulation, "affectPopulation", null, false);
			Scribe_Values.Look<bool?>(ref affectPlants, "affectPlants", null, false);
			Scribe_Values.Look<SkyTarget?>(ref targetSky, "targetSky", null, false);
			Scribe_Values.Look<bool?>(ref disableElectricity, "disableElectricity", null, false);
			// If the key is missing on load, the multipliers fall back to 1 rather than null,
			// unlike the other fields.
			Scribe_Values.Look<float?>(ref populationMultiplier, "populationMultiplier", 1f, false);
			Scribe_Values.Look<float?>(ref plantsMultiplier, "plantsMultiplier", 1f, false);
			base.ExposeData();
		}

		public override string Prefix { get => "MW_M_"; }

		public override void DoAffect(GameCondition_MoonWeek condition)
		{
			if (IsAffectPopulation)
				condition.animalDensityFactor = TotalAnimalMuliplier;
			if (IsAffectPlants)
				condition.plantDensityFactor = TotalPlantsMuliplier;
			// Only true is copied, so a false or null setting never turns electricity back on for
			// the condition.
			if (disableElectricity == true)
				condition.disableElectricity = disableElectricity.Value;
			if (targetSky != null)
			{
				condition.targetSky = targetSky;
			}
		}

		public float TotalAnimalMuliplier
		{
			get
			{
				if (IsAffectPopulation)
					return IsScalable ? (float)populationMultiplier * ScaleMultiplier : (float)populationMultiplier;
				// 1 is the neutral factor, so an inactive setting leaves density unchanged.
				return 1f;
			}
		}

		public float TotalPlantsMuliplier
		{
			get
			{
				if (IsAffectPlants)
					return IsScalable ? (float)plantsMultiplier * ScaleMultiplier : (float)plantsMultiplier;
				return 1f;
			}
		}

		public bool IsAffectPopulation
		{
			get
			{
				// Both parts are required. A multiplier without the flag, or the flag without a
				// multiplier, has no effect.
				return populationMultiplier != null && affectPopulation == true;
			}
		}

		public bool IsAffectPlants
		{
			get
			{
				return plantsMultiplier != null && affectPlants == true;
			}
		}

		public override string GetDebugString()
		{
			StringBuilder repString = new StringBuilder();

			repString.AppendInNewLine("Maps");
			repString.AppendInNewLine("affectPopulation: " + affectPopulation);
			repString.AppendInNewLine("populationMultiplier: " + populationMultiplier);
			repString.AppendInNewLine("affectPlants: " + affectPlants);
			repString.AppendInNewLine("plantsMultiplier: " + plantsMultiplier);
			repString.AppendInNewLine("disableElectricity: " + disableElectricity);
			repString.AppendInNewLine("targetSky: " + targetSky);
			repString.AppendInNewLine("---");
			repString.AppendInNewLine("IsAffectPopulation: " + IsAffectPopulation);
			repString.AppendInNewLine($"TotalAnimalsMuliplier: {TotalAnimalMuliplier} ({populationMultiplier}x{ScaleMultiplier})");
			repString.AppendInNewLine("---");
			repString.AppendInNewLine("IsAffectPlants: " + IsAffectPlants);
			repString.AppendInNewLine($"TotalPlantsMuliplier: {TotalPlantsMuliplier} ({plantsMultiplier}x{ScaleMultiplier})");
			repString.AppendInNewLine("---");
			repString.AppendInNewLine(base.GetDebugString());
			repString.AppendInNewLine("\n");

			return repString.ToString();
		}

		public override string GetReportString(bool detailed = true)
		{
			// The short form is a single bullet line for summary lists.
			if (!detailed)
				return "- " + Translated("Map_effects");

			StringBuilder repString = new StringBuilder();

			repString.AppendInNewLine($"##  {Translated("Map_effects")} ({base.GetReportString(detailed)}):");

			if (IsAffectPopulation)
			{
				// The scalable form shows the total followed by base x scale, such as "1.00
				// (0.50x2.00)". string.Format ignores the extra arguments in the plain form.
				string multiplierStr = IsScalable ? "{0}: {1:0.00} ({2:0.00}x{3:0.00})" : "{0}: {1:0.00}";
				String population = string.Format(multiplierStr, Translated("Animal_density_multiplier"), TotalAnimalMuliplier, populationMultiplier, ScaleMultiplier);
				repString.AppendInNewLine(population);
			}

			if (IsAffectPlants)
			{
				string multiplierStr = IsScalable ? "{0}: {1:0.00} ({2:0.00}x{3:0.00})" : "{0}: {1:0.00}";
				String plants = string.Format(multiplierStr, Translated("Plants_density_multiplier"), TotalPlantsMuliplier, plantsMultiplier, ScaleMultiplier);
				repString.AppendInNewLine(plants);
			}

			if (disableElectricity == true)
				repString.AppendInNewLine(Translated("Disables_electricity"));
			
			// Only the presence of a sky is reported, not which sky it is.
			if (targetSky != null)
				repString.AppendInNewLine(Translated("ChangeSky"));

			return repString.ToString();
		}
	}
}
