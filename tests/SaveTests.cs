/*
 * Round-trips a running week through Host.SaveGame and Host.LoadGame and checks that the loaded
 * GameCondition_MoonWeek matches the old one in fields, affectors, tooltip and timing. SaveAndLoad
 * may edit the saved XML before loading, which lets a test remove keys and check the defaults
 * used. Another test saves a WeekParams directly through Scribe to check that a delayed affector
 * is still pending after the load.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Verse;
using Xunit;

namespace MoonWeeks.Tests
{
    public class SaveTests : GameTest
    {
        readonly string file = Path.Combine(ConfigFolder, "save.xml");

        /// <summary>
        /// Saves the game, applies the optional edit to the XML, writes it back and loads it,
        /// returning the only week on the reloaded map.
        /// </summary>
        GameCondition_MoonWeek SaveAndLoad(System.Action<XDocument> edit = null)
        {
            Directory.CreateDirectory(ConfigFolder);
            Host.SaveGame(file);
            var doc = XDocument.Load(file);
            edit?.Invoke(doc);
            doc.Save(file);
            // Windows are cleared so a window seen after loading can only have been opened by the
            // load.
            Find.WindowStack.Windows.Clear();
            Host.LoadGame(file);
            return Weeks.Single();
        }

        [Fact]
        public void ARunningWeek_IsSavedAndLoaded_AndGoesOnToEndOnTime()
        {
            Fire("MW_WeekOfShadows");
            // Two of the week's four days pass before saving.
            Host.Tick(2 * 60000);
            var before = Weeks.Single();
            var loaded = SaveAndLoad();

            // The load builds a new condition object, so each value below is compared field by
            // field.
            Assert.NotSame(before, loaded);
            Assert.Equal((before.Label, before.Description, before.wiredStory, before.Duration), (loaded.Label, loaded.Description, loaded.wiredStory, loaded.Duration));
            Assert.Equal((true, before.targetSky), (loaded.disableElectricity, loaded.targetSky));
            Assert.Equal((before.animalDensityFactor, before.plantDensityFactor), (loaded.animalDensityFactor, loaded.plantDensityFactor));
            Assert.Equal((before.weekParams.weekPoints, WeekKind.Bad, WeekKind.Good, 4), (loaded.weekParams.weekPoints, loaded.weekParams.weekKind, loaded.weekParams.nextWeekKind.Value, loaded.weekParams.weekDurationInDays));
            Assert.Equal(before.weekParams.affectors.Select(a => a.GetType()), loaded.weekParams.affectors.Select(a => a.GetType()));
            var hediffs = (WeekAffector_Hediff)loaded.weekParams.affectors[0];
            var hediffsBefore = (WeekAffector_Hediff)before.weekParams.affectors[0];
            Assert.Equal(hediffsBefore.effectDefs.Select(e => (e.effectDef, e.stage)), hediffs.effectDefs.Select(e => (e.effectDef, e.stage)));
            Assert.Equal((hediffsBefore.lastExecutionTick, hediffsBefore.reApplyEveryXHours, PickRule.Scaled), (hediffs.lastExecutionTick, hediffs.reApplyEveryXHours, hediffs.pickRule));
            Assert.Equal(2, hediffs.scale.PointsCount);
            Assert.Equal(before.GetAffectorsTooltip(before.weekParams), loaded.GetAffectorsTooltip(loaded.weekParams));
            // autoOpenWeekWindow is on, so loading reopens the week's window.
            Assert.IsType<Dialog_MoonWeek>(Find.WindowStack.Windows.Single());

            // The two days left, less one tick, keep the same week running; the final tick ends it
            // and a Good week, the saved nextWeekKind, takes its place.
            Host.Tick(2 * 60000 - 1);
            Assert.Same(loaded, Weeks.Single());
            Host.Tick(1);
            Assert.Equal(WeekKind.Good, Weeks.Single().weekParams.weekKind);
        }

        [Fact]
        public void AOnceAffectorWaitingForItsStart_StillWaitsAfterASaveAndLoad()
        {
            Directory.CreateDirectory(ConfigFolder);
            // A map affector delayed by 5000 ticks is initialized before saving so its pending
            // state exists.
            WeekParams saved = new WeekParams { affectors = new System.Collections.Generic.List<WeekAffector> { new WeekAffector_Map { delayInTicks = 5000 } } }, loaded = null;
            saved.affectors[0].Init();
            Scribe.SaveFile(file, () => Scribe_Deep.Look(ref saved, "weekParams"));
            Scribe.LoadFile(file, () => Scribe_Deep.Look(ref loaded, "weekParams"));
            // After loading, the affector is still marked as waiting to run.
            Assert.True(loaded.affectors[0].mustBeExcecuted);
        }

        [Fact]
        public void KeysMissingFromASave_LoadAsTheirDefaults()
        {
            Fire("MW_WeekOfShadows");
            var loaded = SaveAndLoad(doc =>
            {
                // These keys are removed from every element in the saved XML.
                foreach (string key in new[] { "weekDurationInDays", "populationMultiplier", "plantsMultiplier", "nextExecutionPeriod" })
                    doc.Descendants(key).Remove();
            });
            // Without its key the duration loads as 7 days rather than the def's 4.
            Assert.Equal(7, loaded.weekParams.weekDurationInDays);
            var mapAffector = loaded.weekParams.affectors.OfType<WeekAffector_Map>().Single();
            Assert.Equal((1f, 1f), (mapAffector.populationMultiplier, mapAffector.plantsMultiplier));
            // Init runs again after the load and rolls a new period where there is an hour range.
            Assert.All(loaded.weekParams.affectors.Where(a => a.reApplyEveryXHours == null), a => Assert.Equal(0, a.nextExecutionPeriod));
        }
    }
}
