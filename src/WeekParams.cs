/*
 * Holds the per-week settings attached to an incident def as a mod extension; they are also saved
 * deeply with the active condition, which writes weekPoints when the week starts.
 */
using System.Collections.Generic;
using Verse;
using RimWorld;
using UnityEngine;

namespace MoonWeeks
{
    public class WeekParams : DefModExtension, IExposable
    {
        public float weekPoints = 0f;

        public WeekKind weekKind;

        public IncidentDef nextWeek;

        /// <summary>
        /// When set, the next week is drawn at random from this kind unless nextWeek names a valid
        /// week-start def.
        /// </summary>
        public WeekKind? nextWeekKind = null;

        public int weekDurationInDays;

        public List<WeekAffector> affectors;

        public void ExposeData()
        {
            Scribe_Values.Look(ref weekPoints, "weekPoints", 0);
            Scribe_Values.Look(ref weekKind, "weekKind");
            Scribe_Defs.Look(ref nextWeek, "nextWeek");
            Scribe_Values.Look(ref weekDurationInDays, "weekDurationInDays", 7);
            Scribe_Values.Look(ref nextWeekKind, "nextWeekKind");
            Scribe_Collections.Look(ref affectors, nameof(affectors), LookMode.Deep);
        }
    }
}   
