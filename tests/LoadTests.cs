/*
 * Checks that loading the mod folder through the shared GameTest setup logs its start-up messages,
 * adds the Harmony transpiler to GameConditionManager.DoConditionsUI, fills the DefOf classes and
 * links the settings to the mod instance. Other tests read the WeekParams extension on the week
 * IncidentDefs and check that the XML becomes typed affector objects, including a sky target
 * parsed from its string form.
 */
using System.Linq;
using HarmonyLib;
using RimWorld;
using Verse;
using Xunit;

namespace MoonWeeks.Tests
{
    public class LoadTests : GameTest
    {
        [Fact]
        public void TheModLoads_AsTheGameLoadsIt()
        {
            Assert.Contains("Moon weeks init patches", Log.messages);
            // The loaded week count is also broken down by kind.
            Assert.Contains("Loaded: 3 weeks (good = 1, bad = 1, neutral = 1)", Log.messages);
            var patches = Harmony.GetPatchInfo(AccessTools.Method(typeof(GameConditionManager), "DoConditionsUI"));
            Assert.Contains(patches.Transpilers, p => p.owner == "modauthor.moonweeks.condmanpatch");
            Assert.Equal("MoonWeekCondition", MoonWeeks_DefOF.MoonWeekCondition.defName);
            Assert.Equal("Party", MoonWeeks_PartyDefOf.Party.defName);
            // The static Get returns the same settings object the mod instance hands out.
            Assert.Same(MoonWeek_Settings.Get(), LoadedModManager.GetMod<MoonWeek_Mod>().GetSettings<MoonWeek_Settings>());
        }

        [Fact]
        public void AWeekDefsAffectors_ComeOutOfTheXmlAsTheirClasses()
        {
            // The week def's extension carries all week data, including the next week's kind.
            WeekParams shadows = Named<IncidentDef>("MW_WeekOfShadows").GetModExtension<WeekParams>();
            Assert.Equal(WeekKind.Bad, shadows.weekKind);
            Assert.Equal(WeekKind.Good, shadows.nextWeekKind);
            Assert.Equal(4, shadows.weekDurationInDays);
            var hediffs = Assert.IsType<WeekAffector_Hediff>(shadows.affectors[0]);
            Assert.Equal(ExecutionType.EveryXHours, hediffs.excecutionType);
            Assert.Equal(new IntRange(12, 24), hediffs.reApplyEveryXHours);
            Assert.Equal(PickRule.Scaled, hediffs.pickRule);
            Assert.Same(Named<HediffDef>("Flu"), hediffs.effectDefs[0].effectDef);
            Assert.Equal(1, hediffs.effectDefs[0].stage);
            // Only the curve's x values are compared.
            Assert.Equal(new[] { 0f, 30f }, hediffs.scalePoints.Select(p => p.x));
            var breaks = Assert.IsType<WeekAffector_MentalBreak>(shadows.affectors[1]);
            Assert.Equal(0.5f, breaks.effectDefs[0].procChance);
            // An entry with no procChance in XML keeps null rather than a default number.
            Assert.Null(breaks.effectDefs[1].procChance);
            // One week names another as its follow-up, and both resolve to the same def instance.
            Assert.Same(Named<IncidentDef>("MW_WeekOfShadows"), Named<IncidentDef>("MW_WeekOfPlenty").GetModExtension<WeekParams>().nextWeek);
        }

        [Fact]
        public void ASkyTargetInXml_IsReadThroughFromString()
        {
            var mapAffector = Named<IncidentDef>("MW_WeekOfShadows").GetModExtension<WeekParams>().affectors.OfType<WeekAffector_Map>().Single();
            SkyTarget sky = mapAffector.targetSky.Value;
            Assert.Equal(0.4f, sky.glow);
            Assert.Equal(new UnityEngine.Color(0.6f, 0.1f, 0.1f, 1f), sky.colors.colorA);
            Assert.Equal(1f, sky.trailing2);
            // Parsing logs a line for each value, so the final line of this sky string is expected
            // in the log.
            Assert.Contains("i = 15, splited = 1, value = 1", Log.messages);
        }
    }
}
