/*
 * Drives each kind of week affector through GameTest.RunWeek, which registers a one-day week
 * holding the given affectors and ticks the map ten times, then asserts on pawns, letters, the
 * log, weather, gatherings and the week's map factors. Affectors are built in object initializers,
 * often through small local factory functions. Several tests run more than one week on the same
 * colony, so later assertions also see what earlier weeks left behind. Pawns are found by short
 * name through P, and expected per-pawn lists follow the order of map.mapPawns.AllPawnsSpawned:
 * Ash, Bree, Cora, Deer, Vex, Walker.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace MoonWeeks.Tests
{
    public class AffectorTests : GameTest
    {
        /// <summary>
        /// Builds a hediff affector with one entry aimed at every colonist; stage may be null and
        /// allowStacking stays null unless passed, so each test can check the affector's behaviour
        /// when these are left unset.
        /// </summary>
        static WeekAffector_Hediff HediffOnColonists(string def, int? stage, bool? stacking = null) => new WeekAffector_Hediff
        {
            effectDefs = new List<HediffDefItem> { new HediffDefItem { effectDef = Named<HediffDef>(def), stage = stage, allowStacking = stacking } },
            pawnPickRule = PawnPickRule.All,
            isAffectColonists = true,
        };

        /// <summary>
        /// Returns the pawn's live hediff list, so lookups made after later weeks also see hediffs
        /// added by earlier ones.
        /// </summary>
        List<Hediff> HediffsOf(string pawn) => P(pawn).health.hediffSet.hediffs;

        [Fact]
        public void Hediff_TakesItsStageSeverity_UpdatesWithoutStacking_AndSkipsWhatWouldKill()
        {
            // All three affectors run in the same week; the Euphoria entry has no stage, so it
            // only matters later for its refreshed timer.
            RunWeek(HediffOnColonists("Flu", 1), HediffOnColonists("Poison", 1), HediffOnColonists("Euphoria", null));
            // Single also proves that exactly one Flu hediff exists; severity is taken from stage
            // 1 and compared to three decimal places.
            Assert.Equal(0.79f, HediffsOf("Ash").Single(h => h.def.defName == "Flu").Severity, 3);
            // Poison at stage 1 is expected to be absent from Ash even though Flu in the same week
            // was applied.
            Assert.DoesNotContain(HediffsOf("Ash"), h => h.def.defName == "Poison");
            // Deer is not a colonist, so none of the colonist-only affectors reach it.
            Assert.Empty(HediffsOf("Deer"));

            // Shortening Euphoria's disappear timer to 5 ticks lets the next week show that
            // re-applying the hediff refreshes the timer rather than leaving it to run out.
            var timer = HediffsOf("Bree").Single(h => h.def.defName == "Euphoria").TryGetComp<HediffComp_Disappears>();
            timer.ticksToDisappear = 5;
            // Without allowStacking, stage-2 Flu updates Bree's existing Flu instead of adding
            // another, so Single still finds one hediff; its expected severity is written as the
            // sum 0.8 + 0.33 = 1.13.
            RunWeek(HediffOnColonists("Flu", 2), HediffOnColonists("Euphoria", null));
            Assert.Equal(0.8f + 0.33f, HediffsOf("Bree").Single(h => h.def.defName == "Flu").Severity, 3);
            // The refreshed timer must be back to at least 20000 ticks, far above the 5 set before
            // this week.
            Assert.True(HediffsOf("Bree").Single(h => h.def.defName == "Euphoria").TryGetComp<HediffComp_Disappears>().ticksToDisappear >= 20000);

            // With allowStacking true a second Flu is added beside the one left by the earlier
            // weeks, so Cora holds two.
            RunWeek(HediffOnColonists("Flu", 0, true));
            Assert.Equal(2, HediffsOf("Cora").Count(h => h.def.defName == "Flu"));
        }

        [Fact]
        public void Thought_GivesAMemoryAtItsStage_AndANonMemoryOnlyLogsAnError()
        {
            // Every pawn the thought affector selects gets MoonDread at stage 1.
            RunWeek(new WeekAffector_Thought
            {
                effectDefs = new List<ThoughtDefItem> { new ThoughtDefItem { effectDef = Named<ThoughtDef>("MoonDread"), stage = 1 } },
                pawnPickRule = PawnPickRule.All,
            });
            // Single requires exactly one memory per listed pawn, so both the stage-1 label and
            // the absence of duplicates are checked.
            Assert.All(new[] { "Ash", "Bree", "Cora", "Vex" }, p => Assert.Equal("Dreading the moon", P(p).needs.mood.thoughts.memories.Memories.Single().LabelCap));

            // This affector has no pawnPickRule; Stargazing is not a memory thought, so the week
            // only logs an error and Ash keeps just the MoonDread memory from the first week.
            RunWeek(new WeekAffector_Thought { effectDefs = new List<ThoughtDefItem> { new ThoughtDefItem { effectDef = Named<ThoughtDef>("Stargazing") } } });
            Assert.Contains("Error: Stargazing is not a memory", Log.messages);
            Assert.Single(P("Ash").needs.mood.thoughts.memories.Memories);
        }

        [Fact]
        public void Trait_IsGainedAtItsDegree_UnlessAConflictOrTheChanceBlocksIt()
        {
            // Ash already has Sunlover before the week, so the conflicting trait below must not be
            // added to him.
            P("Ash").story.traits.GainTrait(new Trait(Named<TraitDef>("Sunlover"), 0, false));
            WeekAffector_Trait Traits(string def, int? degree, float? chance) => new WeekAffector_Trait
            {
                effectDefs = new List<TraitDefItem> { new TraitDefItem { effectDef = Named<TraitDef>(def), degree = degree, procChance = chance } },
                pawnPickRule = PawnPickRule.All,
            };

            // Moonstruck has no chance set and is gained by pawns without a conflict, while Temper
            // at chance 0 is never gained; Ash keeps only Sun lover and Vex gains only Moonstruck.
            RunWeek(Traits("Moonstruck", 0, null), Traits("Temper", 7, 0f));
            Assert.Equal(new[] { "Sun lover" }, P("Ash").story.traits.allTraits.Select(t => t.LabelCap));
            Assert.Equal(new[] { "Moonstruck" }, P("Vex").story.traits.allTraits.Select(t => t.LabelCap));
            // Each gained trait posts a letter whose look target is the pawn, and its text embeds
            // the week label set by RunWeek.
            Letter letter = Find.LetterStack.letters.First(l => l.lookTargets == P("Bree"));
            Assert.Equal(("New trait", "Test week: Bree is now Moonstruck."), (letter.label, letter.text));

            // At chance 1 Temper is gained at degree 7, labelled Calm, and is appended as the last
            // of Cora's traits.
            RunWeek(Traits("Temper", 7, 1f));
            Assert.Equal("Calm", P("Cora").story.traits.allTraits.Last().LabelCap);
        }

        [Fact]
        public void Inspiration_StartsOnColonistsNotAlreadyInspired()
        {
            // Bree is inspired with Diligence before the week, so the affector must leave her work
            // frenzy in place.
            P("Bree").mindState.inspirationHandler.TryStartInspiration_NewTemp(Named<InspirationDef>("Diligence"), "before");
            RunWeek(new WeekAffector_Inspiration
            {
                effectDefs = new List<InspirationDefItem> { new InspirationDefItem { effectDef = Named<InspirationDef>("Creativity") } },
                pawnPickRule = PawnPickRule.All,
            });
            // Ash and Cora get Creativity, Bree keeps her earlier inspiration, and Deer, Vex and
            // Walker, who are not colonists, get none.
            Assert.Equal(new[] { "creative spark", "work frenzy", "creative spark", null, null, null },
                map.mapPawns.AllPawnsSpawned.Select(p => p.mindState.inspirationHandler.curInspiration?.label));
            // The inspiration's reason is the week label.
            Assert.Equal("Test week", P("Ash").mindState.inspirationHandler.reason);
        }

        [Fact]
        public void MentalBreak_StartsOnTheChance_OnPawnsNotInAMentalState()
        {
            // Every break affector from this factory selects only female pawns.
            WeekAffector_MentalBreak Break(string def, float? chance) => new WeekAffector_MentalBreak
            {
                effectDefs = new List<MentalBreakDefItem> { new MentalBreakDefItem { effectDef = Named<MentalBreakDef>(def), procChance = chance } },
                pawnPickRule = PawnPickRule.All,
                affectGenderOnly = ColonistGender.Female,
            };
            // A chance of 0 starts no break on anyone.
            RunWeek(Break("Wander", 0f));
            Assert.DoesNotContain(map.mapPawns.AllPawnsSpawned, p => p.InMentalState);

            // Wander at chance 1 reaches Bree and Cora, the two female pawns; Sulk, listed second
            // with no chance set, does not replace their Wandering state.
            RunWeek(Break("Wander", 1f), Break("Sulk", null));
            Assert.Equal(new[] { null, "Wandering", "Wandering", null, null, null }, map.mapPawns.AllPawnsSpawned.Select(p => p.mindState.mentalState?.defName));
            // The mental state reason prefixes the week label with fixed text.
            Assert.Equal("The moon week: Test week", P("Cora").mindState.mentalStateReason);
        }

        [Fact]
        public void Incident_FiresWhenTheChanceRollsAndItCanFireNow()
        {
            // Builds an incident affector for the party event with the given roll chance.
            WeekAffector_Incident Party(float chance) => new WeekAffector_Incident { eventDefs = new List<IncidentDefItem> { new IncidentDefItem { effectDef = Named<IncidentDef>("MW_Party"), procChance = chance } } };
            RunWeek(Party(0f));
            // Chance 0 never fires, so the map has no gathering.
            Assert.Empty(map.gatherings);

            RunWeek(Party(1f));
            // Chance 1 fires the party once, adding one gathering.
            Assert.Single(map.gatherings);

            // With Ash and Bree in a mental state the party cannot fire, so the third week leaves
            // the gathering count at one.
            P("Ash").mindState.mentalState = P("Bree").mindState.mentalState = Named<MentalStateDef>("Sulking");
            RunWeek(Party(1f));
            Assert.Single(map.gatherings);
        }

        [Fact]
        public void PartyIncident_StartsThePartyGathering()
        {
            IncidentDef party = Named<IncidentDef>("MW_Party");
            // Fires the party incident directly, with the storyteller's default parms for its
            // category on this map.
            var parms = StorytellerUtility.DefaultParmsNow(party.category, map);
            Assert.True(party.Worker.CanFireNow(parms));
            Assert.True(party.Worker.TryExecute(parms));
            Letter letter = Find.LetterStack.letters.Single();
            // The letter's look target is the organizing pawn, whose name appears in both the
            // letter text and the gathering entry.
            var organizer = Assert.IsType<Pawn>(letter.lookTargets);
            Assert.Equal($"{organizer.Name.ToStringShort} is throwing a party. Everyone is welcome!", letter.text);
            Assert.Equal("party by " + organizer.Name.ToStringShort, map.gatherings.Single());

            // Putting the same two pawns in a mental state makes both CanFireNow and TryExecute
            // return false.
            P("Ash").mindState.mentalState = P("Bree").mindState.mentalState = Named<MentalStateDef>("Sulking");
            Assert.False(party.Worker.CanFireNow(parms));
            Assert.False(party.Worker.TryExecute(parms));
        }

        [Fact]
        public void Weather_GoesOverToTheChosenWeather_ScaledByTheCurve()
        {
            // Three weather entries picked by the Scaled rule; with scalable unset the first one
            // is expected.
            var weather = new WeekAffector_Weather
            {
                eventDefs = new[] { "Fog", "Rain", "Snow" }.Select(w => new WeatherDefItem { effectDef = Named<WeatherDef>(w) }).ToList(),
                pickRule = PickRule.Scaled,
            };
            RunWeek(weather);
            // lastWeather Clear shows the map was moving from Clear over to Fog.
            Assert.Equal(("Fog", "Clear"), (map.weatherManager.curWeather.defName, map.weatherManager.lastWeather.defName));

            // The curve from (0, 0) to (3, 1.9) read at three colonists gives 1.9; Rain is index
            // 1, so 1.9 is expected not to round up to Snow.
            weather.scalable = true;
            weather.scaleRule = ScaleRule.NumberOfColonists;
            weather.scalePoints = new List<CurvePoint> { new CurvePoint(0, 0), new CurvePoint(3, 1.9f) };
            RunWeek(weather);
            Assert.Equal("Rain", map.weatherManager.curWeather.defName);
        }

        [Fact]
        public void Map_SetsFactorsPowerAndSky_ReadBackThroughTheCondition()
        {
            // The sky target is parsed from its string form so it can be compared to what the week
            // reports back.
            var sky = MoonWeek_Utils.FromString("0.4, (R=0.6, G=0.1, B=0.1, A=1), (R=0.2, G=0, B=0, A=1), (R=0.8, G=0.3, B=0.3, A=1), 0.7, 0, 1");
            // With three colonists the curve from (0, 1) to (6, 2) gives a scale of 1.5.
            var week = RunWeek(new WeekAffector_Map
            {
                excecutionType = ExecutionType.Permanent,
                affectPopulation = true,
                populationMultiplier = 0.5f,
                plantsMultiplier = 3f,
                scalable = true,
                scaleRule = ScaleRule.NumberOfColonists,
                scalePoints = new List<CurvePoint> { new CurvePoint(0, 1), new CurvePoint(6, 2) },
                disableElectricity = true,
                targetSky = sky,
            });
            // The animal factor is 0.5 × 1.5 = 0.75; the plant factor stays 1 because affectPlants
            // is not set, even though plantsMultiplier is 3.
            Assert.Equal((0.75f, 1f, true), (week.AnimalDensityFactor(map), week.PlantDensityFactor(map), week.ElectricityDisabled));
            Assert.Equal(sky, week.SkyTarget(map));
            // After RunWeek's 10 ticks the lerp factor is 10/200, so the sky eases in over 200
            // ticks.
            Assert.Equal(10 / 200f, week.SkyTargetLerpFactor(map));
            // Ticking to 110 ticks before the end of the 60000-tick week leaves 100 ticks, and the
            // factor eases back out as 100/200.
            Host.Tick(60000 - 110);
            Assert.Equal(100 / 200f, week.SkyTargetLerpFactor(map));
            // A week with no affectors sets no sky, so its factor is 0.
            Assert.Equal(0f, RunWeek().SkyTargetLerpFactor(map));
        }

        [Fact]
        public void PawnFilters_SelectByGenderRaceFactionAndKind()
        {
            // Joins the short names of the spawned pawns the selector accepts, in map order.
            string Selected(System.Func<Pawn, bool> selector) => string.Join(" ", map.mapPawns.AllPawnsSpawned.Where(selector).Select(p => p.Name.ToStringShort));
            // A hediff affector with no filters selects all six spawned pawns.
            Assert.Equal("Ash Bree Cora Deer Vex Walker", Selected(new WeekAffector_Hediff().PawnSelector));
            Assert.Equal("Bree Cora", Selected(new WeekAffector_Hediff { affectGenderOnly = ColonistGender.Female }.PawnSelector));
            Assert.Equal("Ash", Selected(new WeekAffector_Hediff { affectGenderOnly = ColonistGender.Male, isAffectColonists = true }.PawnSelector));
            // Turning colonists off leaves the animal, the raider and the mechanoid.
            Assert.Equal("Deer Vex Walker", Selected(new WeekAffector_Hediff { isAffectColonists = false }.PawnSelector));
            // Turning enemies off drops both Vex and the mechanoid Walker.
            Assert.Equal("Ash Bree Cora Deer", Selected(new WeekAffector_Hediff { isAffectEnemies = false }.PawnSelector));
            // Setting a single group flag true narrows the selection to that group alone.
            Assert.Equal("Deer", Selected(new WeekAffector_Hediff { isAffectAnimals = true }.PawnSelector));
            Assert.Equal("Vex Walker", Selected(new WeekAffector_Hediff { isAffectEnemies = true }.PawnSelector));
            Assert.Equal("Walker", Selected(new WeekAffector_Hediff { isAffectMechanoids = true }.PawnSelector));
            // allowPawnDefs restricts the selection to pawns of the listed kinds.
            Assert.Equal("Vex", Selected(new WeekAffector_Hediff { allowPawnDefs = new List<PawnKindDef> { Named<PawnKindDef>("Raider") } }.PawnSelector));
            // Default selectors differ by affector type: traits leave out the animal and the
            // mechanoid, inspirations reach colonists only.
            Assert.Equal("Ash Bree Cora Vex", Selected(new WeekAffector_Trait().PawnSelector));
            Assert.Equal("Ash Bree Cora", Selected(new WeekAffector_Inspiration().PawnSelector));
        }

        [Fact]
        public void PawnPickRules_OnePawn_AllPawns_OrAFreshRollForEach()
        {
            // Builds a permanent thought affector that picks MoonDread or MoonCalm at random for
            // colonists, with the given pawn rule and per-pawn reroll flag.
            WeekAffector_Thought Thoughts(PawnPickRule rule, bool? reroll) => new WeekAffector_Thought
            {
                excecutionType = ExecutionType.Permanent,
                effectDefs = new[] { "MoonDread", "MoonCalm" }.Select(t => new ThoughtDefItem { effectDef = Named<ThoughtDef>(t) }).ToList(),
                pickRule = PickRule.Random,
                pawnPickRule = rule,
                applyRandomForEachPawn = reroll,
                isAffectColonists = true,
            };
            List<string> Memories(string pawn) => P(pawn).needs.mood.thoughts.memories.Memories.Select(m => m.def.defName).ToList();

            RunWeek(Thoughts(PawnPickRule.Random, null));
            // The Random pawn rule gives the one rolled thought to a single colonist, so all
            // colonists together hold one memory.
            Assert.Equal(1, map.mapPawns.FreeColonists.Sum(p => p.needs.mood.thoughts.memories.Memories.Count));

            // Clearing the conditions and memories ends the earlier week so the next count starts
            // from zero.
            map.GameConditionManager.ActiveConditions.Clear();
            map.mapPawns.FreeColonists.ForEach(p => p.needs.mood.thoughts.memories.Memories.Clear());
            RunWeek(Thoughts(PawnPickRule.All, false));
            Host.Tick(300);
            // After RunWeek's 10 ticks and 300 more, the permanent affector has left 31 memories
            // on Ash.
            Assert.Equal(31, Memories("Ash").Count);
            // Without a reroll each application gives every colonist the same thought, so all
            // three sequences match.
            Assert.True(Memories("Ash").SequenceEqual(Memories("Bree")) && Memories("Ash").SequenceEqual(Memories("Cora")));

            map.GameConditionManager.ActiveConditions.Clear();
            map.mapPawns.FreeColonists.ForEach(p => p.needs.mood.thoughts.memories.Memories.Clear());
            RunWeek(Thoughts(PawnPickRule.All, true));
            Host.Tick(300);
            // With a reroll per pawn the thoughts are rolled separately, so the three sequences
            // are expected to differ.
            Assert.False(Memories("Ash").SequenceEqual(Memories("Bree")) && Memories("Ash").SequenceEqual(Memories("Cora")));
        }

        [Fact]
        public void ScaleRules_MeasureTheColony()
        {
            RunWeek();
            // 10 ticks plus 29990 make 30000 ticks, half of a 60000-tick day, hence the colony age
            // of 0.5 days.
            Host.Tick(29990);
            var affector = new WeekAffector_Map();
            Assert.Equal(0.5f, affector.GetRuleValueForScale(ScaleRule.ColonyAgeInDays));
            // Expected wealth is written as 4000 + 3 × 1500 = 8500.
            Assert.Equal(4000f + 3 * 1500f, affector.GetRuleValueForScale(ScaleRule.ColonyWealth));
            Assert.Equal(3f, affector.GetRuleValueForScale(ScaleRule.NumberOfColonists));
            Assert.Equal(850f, affector.GetRuleValueForScale(ScaleRule.RaidPower));
            // The difficulty value set on the storyteller is read back unchanged.
            Find.Storyteller.difficulty.difficulty = 2f;
            Assert.Equal(2f, affector.GetRuleValueForScale(ScaleRule.GameDifficulty));
            // A map affector with no scale settings points at index 0.
            Assert.Equal(0, affector.GetScaledPointer());
        }
    }
}
