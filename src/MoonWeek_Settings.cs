/*
 * Holds the mod options as static fields, so any code reads them directly without an instance;
 * ExposeData loads and saves them, and the settings page edits them in place through checkbox
 * refs.
 */
using Verse;
using Verse.AI;
using Verse.Sound;
using RimWorld;
using UnityEngine;

namespace MoonWeeks
{
    public class MoonWeek_Settings : ModSettings
    {
        /// <summary>
        /// These defaults match the Scribe defaults and the reset button: debug output and refiring
        /// are off, while auto-open and detailed descriptions are on.
        /// </summary>
        public static bool showDebugOutput = false;
        public static bool refireAfterWeekEnds = false;
        public static bool autoOpenWeekWindow = true;
        public static bool detailedWeekDescriptions = true;

        private static MoonWeek_Settings _settings;

        /// <summary>
        /// Because the fields are static, loading the settings overwrites the values that every
        /// caller reads.
        /// </summary>
        public override void ExposeData()
        {
            Scribe_Values.Look(ref showDebugOutput, "showDebugOutput", false);
            Scribe_Values.Look(ref refireAfterWeekEnds, "refireAfterWeekEnds", false);
            Scribe_Values.Look(ref autoOpenWeekWindow, "autoOpenWeekWindow", true);
            Scribe_Values.Look(ref detailedWeekDescriptions, "detailedWeekDescriptions", true);

            base.ExposeData();
        }

        public static void DoSettingsWindowContents(Rect rect)
        {
            Listing_Standard ls = new Listing_Standard();

            ls.Begin(rect);
            ls.Gap(10f);
            ls.CheckboxLabeled("MW_showDebugOutput".Translate(), ref showDebugOutput, "MW_showDebugOutput_ToolTip".Translate());
            ls.Gap(10f);
            ls.CheckboxLabeled("MW_refireAfterWeekEnds".Translate(), ref refireAfterWeekEnds, "MW_refireAfterWeekEnds_ToolTip".Translate());
            ls.Gap(10f);
            ls.CheckboxLabeled("MW_autoOpenWeekWindow".Translate(), ref autoOpenWeekWindow, "MW_autoOpenWeekWindow_ToolTip".Translate());
            ls.Gap(10f);
            ls.CheckboxLabeled("MW_detailedWeekDescriptions".Translate(), ref detailedWeekDescriptions, "MW_detailedWeekDescriptions_ToolTip".Translate());
            ls.Gap(10f);

            // The reset button takes a quarter of the row's width and, once pressed, restores the
            // same defaults that ExposeData uses.
            Rect r = ls.GetRect(Text.LineHeight);
            r.width /= 4;
            bool reset = Widgets.ButtonText(r, "MW_ResetButton".Translate());
            if (reset)
            {
                showDebugOutput = false;
                refireAfterWeekEnds = false;
                autoOpenWeekWindow = true;
                detailedWeekDescriptions = true;
            }

            ls.Gap(10f);
            ls.End();
        }

        /// <summary>
        /// Fetches the settings instance from the loaded mod on the first call and caches it, so
        /// later calls return the same object.
        /// </summary>
        public static MoonWeek_Settings Get()
        {
            if (_settings == null)
                _settings = LoadedModManager.GetMod<MoonWeek_Mod>().GetSettings<MoonWeek_Settings>();

            return _settings;
        }
    }
}
