/*
 * Opens the moon week info dialog for a moon week condition and ignores any other condition.
 */
using RimWorld;
using Verse;

namespace MoonWeeks
{
    public static class ConditionChecker
    {
        public static void CheckConditionType(GameCondition condition)
        {
            if(condition is GameCondition_MoonWeek moonWeek)
            {
                moonWeek.ConditionOnClick();
            }
        }
    }
}
