/*
 * Serves as the mod entry point: it loads the settings, applies every Harmony patch in the
 * assembly and registers MoonWeek_Utils.FromString so SkyTarget values can be parsed from def XML.
 * It also hosts the settings page under the title "Moon weeks".
 */
using UnityEngine;
using HarmonyLib;
using Verse.AI;
using Verse;
using RimWorld;

namespace MoonWeeks
{
    public class MoonWeek_Mod : Mod
    {
        MoonWeek_Settings thisModSettings;

        public MoonWeek_Mod(ModContentPack content) : base(content)
        {
            this.thisModSettings = GetSettings<MoonWeek_Settings>();
            var harmony = new Harmony("modauthor.moonweeks.condmanpatch");
            harmony.PatchAll();
            Log.Message("Moon weeks init patches");
            ParseHelper.Parsers<SkyTarget>.Register(MoonWeek_Utils.FromString);
        }

        public override void DoSettingsWindowContents(Rect inRect)
        {
            MoonWeek_Settings.DoSettingsWindowContents(inRect);
        }

        public override string SettingsCategory()
        {
            return "Moon weeks";
        }
    }
}
