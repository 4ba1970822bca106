/*
 * Defines a weather entry and an event affector that transitions the condition's map to the chosen
 * weather.
 */
using RimWorld;
using Verse;

namespace MoonWeeks
{
	public class WeatherDefItem : DefItem<WeatherDef>
	{

	};

	public class WeekAffector_Weather : WeekAffector_Events<WeatherDef, WeatherDefItem>
	{
		public override string Prefix { get => "MW_W_"; }

		public override void RunEvent(WeatherDefItem eventDef, GameCondition_MoonWeek condition)
		{
			// The transition is skipped when the chosen weather is already current, so active
			// weather is not started over.
			if (eventDef != null && condition.gameConditionManager.ownerMap.weatherManager.curWeather != eventDef.effectDef)
			{
				condition.gameConditionManager.ownerMap.weatherManager.TransitionTo(eventDef.effectDef);
				if (MoonWeek_Settings.showDebugOutput == true)
					Log.Message($"Applied {eventDef.effectDef.label} weather");
			}
		}
	}
}
