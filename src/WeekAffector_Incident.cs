/*
 * Fires the incident picked from a chanced list when a random roll passes its procChance, using
 * storyteller-generated parameters for the current map. The incident runs only if its worker says
 * it can fire now.
 */
using System.Linq;
using Verse;
using RimWorld;

namespace MoonWeeks
{
    public class IncidentDefItem : ChancedDefItem<IncidentDef>
    {
    }

    public class WeekAffector_Incident : WeekAffector_Events<IncidentDef, IncidentDefItem>
    {
        public override string Prefix => "MW_Inc_";

        public override void RunEvent(IncidentDefItem eventDef, GameCondition_MoonWeek condition)
        {
            var roll = Rand.Value;
            string reason = "Not executed";
            // Rand.Value lies in 0-1, so a procChance of 0.3 fires on rolls up to 0.3, and a null
            // chance always fires.
            if (eventDef != null && (!eventDef.procChance.HasValue || (eventDef.procChance.HasValue && roll <= eventDef.procChance.Value)))
            {
                Map map = condition.gameConditionManager.ownerMap;
                // Points-scaleable incidents take parms from the first OnOffCycle or RandomMain
                // storyteller comp; other incidents get default parms.
                IncidentParms incidentParms = eventDef.effectDef.pointsScaleable ? Find.Storyteller.storytellerComps.First((StorytellerComp x) => x is StorytellerComp_OnOffCycle || x is StorytellerComp_RandomMain).GenerateParms(eventDef.effectDef.category, map) : StorytellerUtility.DefaultParmsNow(eventDef.effectDef.category, map);
                if (eventDef.effectDef.Worker.CanFireNow(incidentParms))
                {
                    bool success = eventDef.effectDef.Worker.TryExecute(incidentParms);
                    if (success) reason = "Executed";
                }
            }
            if (MoonWeek_Settings.showDebugOutput) Log.Message($"{reason} {eventDef?.effectDef.label} incident because {roll} is not less or equal {(eventDef != null && eventDef.procChance.HasValue ? eventDef.procChance.Value.ToString() : "null")}");
        }
    }
}
