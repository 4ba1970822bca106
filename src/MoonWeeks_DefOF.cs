/*
 * Holds the moon-week game condition def, which RimWorld's DefOf binding fills in by field name at
 * startup.
 */
using RimWorld;
using Verse;

namespace MoonWeeks
{
	[DefOf]
	public static class MoonWeeks_DefOF
	{
		public static GameConditionDef MoonWeekCondition;
	}
}
