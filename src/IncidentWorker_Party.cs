/*
 * Adapts the Party def's worker to the incident system by passing the incident's target map to its
 * can-execute and execute calls.
 */
using RimWorld;
using Verse.AI;
using Verse.AI.Group;
using Verse;

namespace MoonWeeks
{
    public class IncidentWorker_Party : IncidentWorker
    {
        protected override bool CanFireNowSub(IncidentParms parms)
        {
            return MoonWeeks_PartyDefOf.Party.Worker.CanExecute((Map)parms.target);
        }

        protected override bool TryExecuteWorker(IncidentParms parms)
        {
            return MoonWeeks_PartyDefOf.Party.Worker.TryExecute((Map)parms.target);
        }
    }
}
