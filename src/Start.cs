/*
 * Runs once at game startup, after defs load, and logs a confirmation followed by the count of all
 * moon week defs and the counts of the good, bad and neutral kinds.
 */
using RimWorld;
using System;
using System.Linq;
using Verse;

namespace MoonWeeks
{
    [StaticConstructorOnStartup]
    public static class Start
    {
        static Start()
        {
            Log.Message("Moon weeks loaded successfully!");
            var moonWeeks = MoonWeek_Utils.GetAllWeeks().Count();
            var moonWeeksGood = MoonWeek_Utils.GetAllWeeksByWeekKind(WeekKind.Good).Count();
            var moonWeeksBad = MoonWeek_Utils.GetAllWeeksByWeekKind(WeekKind.Bad).Count();
            var moonWeeksNeutral = MoonWeek_Utils.GetAllWeeksByWeekKind(WeekKind.Neutral).Count();
            Log.Message($"Loaded: {moonWeeks} weeks (good = {moonWeeksGood}, bad = {moonWeeksBad}, neutral = {moonWeeksNeutral})");
        }
    }
}
