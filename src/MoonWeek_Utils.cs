using System.Collections.Generic;
using System.Linq;
using System.Text;
using Verse;
using RimWorld;
using UnityEngine;

namespace MoonWeeks
{
    /// <summary>
    /// Helpers shared by the week affectors: picking items, short text forms of ranges and def
    /// lists, curve-free scaling helpers and the random legend text.
    /// </summary>
    public static class MoonWeek_Utils
    {
        /// <summary> Pick item from list. </summary>
        /// <param name="list"> List of items for pick </param>
        /// <param name="rule"> PickRule </param>
        /// <param name="scale"> If using scaled pickrule, it will be used as pointer for item </param>
        /// <returns> Picked item, default if given list is empty </returns>
        public static T PickItemFromList<T>(List<T> list, PickRule rule, int scale = 0)
        {
            // An empty list yields default(T), so callers such as RunEvent can receive null and
            // must check for it.
            var result = default(T);
            if (list.Any())
            {
                switch (rule)
                {
                    case PickRule.First:
                        result = list.First();
                        break;

                    case PickRule.Random:
                        result = list.RandomElement();
                        break;

                    case PickRule.Scaled:
                        // Scaled mode treats the scale value as an index; any value outside
                        // 0..Count-1, including negatives, falls back to the last item, so a list
                        // of 3 with scale 7 returns the third item.
                        result = (scale >= 0 && scale < list.Count) ? list[scale] : list.Last();
                        break;

                    default:
                        result = list.First();
                        break;
                }
            }
            return result;
        }

        /// <summary> If min is equal to max, will display just min. Min-Max otherwise. </summary>
        /// <param name="range"> IntRange </param>
        /// <returns> x (if min=max) or min-max (string) </returns>
        public static string ToStringShort(this IntRange range)
        {
            // IntRange(4,4) prints "4", while IntRange(2,6) uses the range's own ToString.
            return (range.min == range.max) ? range.min.ToString() : range.ToString();
        }

        /// <summary> If IntRange is not null, will display it's short form. String.Empty otherwise. </summary>
        /// <param name="range"> IntRange </param>
        /// <returns> x (if min=max), min-max (otherwise) or String.Empty if range == null </returns>
        public static string ToStringShort(this IntRange? range)
        {
            // A missing range prints nothing, so report strings can concatenate it without a null
            // check.
            return range.HasValue ? range.Value.ToStringShort() : string.Empty;
        }

        /// <summary> Removes \n chars from given string. </summary>
        /// <param name="text"> String for formatting </param>
        /// <returns> Formatted string string </returns>
        public static string RemoveReturns(this string text)
        {
            // Splitting on "\n" with RemoveEmptyEntries joins the pieces with no separator, so
            // "a\nb" becomes "ab" and nothing is put in place of the line break; null, empty or
            // break-free text is returned unchanged.
            return (text == null || text == string.Empty || text.IndexOf('\n') < 0) ? text : string.Join("", text.Split(new string[] { "\n" }, System.StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary> Takes a list of defs and returns a string with it's labels. </summary>
        /// <param name="list"> Source list </param>
        /// <param name="separator"> Separator </param>
        /// <typeparam name="T"> Def type </typeparam>
        /// <returns> Decoded list </returns>
        public static string UnlistDefList<T>(List<T> list, string separator) where T : Def
        {
            var lines = new StringBuilder();
            foreach (var def in list)
            {
                // Each label goes on its own line with the separator as a prefix, for example "-
                // label".
                GenText.AppendInNewLine(lines, separator + def.label);
            }
            return lines.ToString();
        }

        /// <summary> Takes a list of DefItems and returns a string with their reports. </summary>
        /// <param name="list"> Source list </param>
        /// <param name="separator"> Separator </param>
        /// <typeparam name="T"> DefItem type </typeparam>
        /// <typeparam name="K"> Def type </typeparam>
        /// <returns> Decoded list </returns>
        public static string UnlistDefItemList<T, K>(List<T> list, string separator) where T : DefItem<K> where K : Def, new()
        {
            var lines = new StringBuilder();
            foreach (var defitem in list)
            {
                GenText.AppendInNewLine(lines, separator + defitem.GetReport());
            }
            return lines.ToString();
        }

        /// <summary> Like Round, but accepts int as factor. Retuns int. </summary>
        /// <param name="num"> Float number for rounding </param>
        /// <param name="factor"> Rounding factor ("2" for rounding for born and die ages) </param>
        /// <returns> Rouded int </returns>
        public static int RoundToAsInt(this float num, int factor)
        {
            // Rounds to the nearest multiple of factor: 7.3 with factor 2 is 3.65, which rounds to
            // 4, giving 8. Math.Round uses banker's rounding, so 5.0 with factor 2 gives 2.5, then
            // 2, then 4. A factor of 0 divides by zero.
            return (int)(System.Math.Round((double)num / factor, 0) * factor);
        }

        /// <summary> Constructs SkyTarget from string. </summary>
        /// <param name="str"> String (16 floats separated by commas</param>
        /// <returns> Constructed SkyTarget </returns>
        public static SkyTarget FromString(string str)
        {
            List<string> nums = str.Split(',').ToList();
            List<float> result = new List<float>(nums.Count);
            char[] splitChars = new char[] { '(', ' ', 'R', 'G', 'B', 'A' };
            char[] trimChars = new char[] { ')', ' ' };

            for (int i = 0; i < nums.Count; i++)
            {
                // Accepts "name=value" pieces by keeping only the text after the last '='.
                if (nums[i].IndexOf('=') >= 0)
                    nums[i] = nums[i].Split('=').Last();
                // Strips the leading "(", spaces and channel letters R, G, B, A, then the trailing
                // ")" and spaces, so pieces like "(R=0.5" or "A=1)" reduce to plain numbers.
                nums[i] = nums[i].TrimStart(splitChars);
                nums[i] = nums[i].TrimEnd(trimChars);
                result.Add(ParseHelper.ParseFloat(nums[i]));
                Log.Message($"i = {i}, splited = {nums[i]}, value = {result[i]}");
            }

            // Exactly 16 numbers are required: the first is the glow, the next 12 are three RGBA
            // colours, then one float for the colour set, then two trailing floats; any other
            // count returns default(SkyTarget).
            return (result.Count != 16) ? default(SkyTarget) : new SkyTarget(result[0], new SkyColorSet(new Color(result[1], result[2], result[3], result[4]), new Color(result[5], result[6], result[7], result[8]), new Color(result[9], result[10], result[11], result[12]), result[13]), result[14], result[15]);
        }

        /// <summary> Returns IncidentDefs, which originate from IncidentWorker_WeekStarts class. </summary>
        /// <returns> List of IncidentDefs </returns>
        public static List<IncidentDef> GetAllWeeks()
        {
            // A week is any IncidentDef whose worker class is exactly IncidentWorker_WeekStarts;
            // subclasses are not matched.
            return DefDatabase<IncidentDef>.AllDefsListForReading.Where(def => def.workerClass == typeof(IncidentWorker_WeekStarts)).ToList();
        }

        /// <summary> Returns one random IncidentDef from IncidentWorker_WeekStarts class. </summary>
        /// <returns> IncidentDef </returns>
        public static IncidentDef GetRandomMoonWeekDef()
        {
            return GetAllWeeks().RandomElement();
        }

        /// <summary> Returns IncidentDefs of specified weekKind. </summary>
        /// <param name="kind"> Filter by WeekKind </param>
        /// <returns> List of IncidentDefs of specified kind </returns>
        public static List<IncidentDef> GetAllWeeksByWeekKind(WeekKind kind)
        {
            // Every week def must carry a WeekParams extension, otherwise the lambda dereferences
            // null.
            return GetAllWeeks().Where(def => def.GetModExtension<WeekParams>().weekKind == kind).ToList();
        }

        /// <summary> Returns one random IncidentDef of specified weekKind. </summary>
        /// <param name="kind"> Filter by WeekKind </param>
        /// <returns> IncidentDef of specified kind </returns>
        public static IncidentDef GetRandomByWeekKind(WeekKind kind)
        {
            return GetAllWeeksByWeekKind(kind).RandomElement();
        }

        /// <summary> Switches WeekKind into LetterDef. </summary>
        /// <param name="kind"> WeekKind for converting </param>
        /// <returns> LetterDef for specified kind </returns>
        public static LetterDef GetLetterDefByWeekKind(WeekKind kind)
        {
            // Neutral weeks deliberately map to the NegativeEvent letter; any other kind falls
            // back to NeutralEvent.
            switch (kind)
            {
                case WeekKind.Good:
                    return LetterDefOf.PositiveEvent;

                case WeekKind.Bad:
                    return LetterDefOf.ThreatBig;

                case WeekKind.Neutral:
                    return LetterDefOf.NegativeEvent;
            }
            return LetterDefOf.NeutralEvent;
        }

        /// <summary> Generates a string that has a story. </summary>
        /// <param name="weekTitle"> Week title </param>
        /// <returns> String that has a story </returns>
        public static string GenerateWeekTale(string weekTitle)
        {
            StringBuilder sd = new StringBuilder();
            var space = " ";
            var listFactions = GetFactionNames();


            var listWhere = GetWords("MW_Words_Where", ';');
            var listWhenPast = GetWords("MW_Words_WhenPast", ';');
            var listVerb = GetWords("MW_Words_Verbs", ';');
            var listUVerb = GetWords("MW_Words_UVerbs", ';');
            var listApparel = GetThingNames<ThingDef>(def => def.IsApparel);
            var listDrugs = GetThingNames<ThingDef>(def => def.IsDrug);
            var listArt = GetThingNames<ThingDef>(def => def.IsArt);

            // Requires a current map; each RandomElement below needs a non-empty source, so a
            // colony with no free colonists or a word key with no words affects the result.
            var listColonNames = Find.CurrentMap.mapPawns.FreeColonists.Select(pawn => pawn.Name.ToStringShort);

            // The legend sentence is filled from random word lists through the MW_Legend key, then
            // capitalised, trimmed and capitalised again because trimming can expose a lowercase
            // first letter.
            sd.Append($"{"MW_Legend".Translate(listWhenPast.RandomElement().Named("MWWHEN"), listFactions.RandomElement().CapitalizeFirst().Named("MWFACTION"), listVerb.RandomElement().Named("MWVERB"), listWhere.RandomElement().Named("MWWHERE"), listApparel.RandomElement().Named("MWTHING"))}".CapitalizeFirst().Trim().CapitalizeFirst());

            var proverbA = GetWords("MW_Words_ProverbA", ';');
            var proverbB = GetWords("MW_Words_ProverbB", ';');
            sd.Append(space + "MW_Wisdom".Translate(listDrugs.RandomElement().Named("MWDRUG"), listColonNames.RandomElement().Named("MWCOLONOST"), proverbA.RandomElement().Named("MWProverbA"), proverbB.RandomElement().Named("MWProverbB")).CapitalizeFirst());

            var statNames = DefDatabase<StatDef>.AllDefsListForReading.Select(def => def.label);
            var animalNames = DefDatabase<PawnKindDef>.AllDefsListForReading.Select(def => def.label);
            // Formats a random value in 0..1 as a percentage with one decimal, for example 0.4567
            // becomes "45.7 %", with the exact form depending on the culture.
            string modv = string.Format("{0:P1}", Rand.Value);

            // Lowercasing the whole sentence before capitalising the first letter also lowercases
            // the inserted stat and pawn names.
            sd.Append(space + "MW_Wired_Stat".Translate(statNames.RandomElement().Named("MWSTAT"), animalNames.RandomElement().Named("MWPAWN"), modv.Named("MWMODVAUE")).ToLower().Trim().CapitalizeFirst());

            return sd.ToString();
        }


        private static void ConsoleListPrinter(List<string> list)
        {
            if (!list.NullOrEmpty())
            {
                foreach (var item in list)
                    Log.Message(item);
            }
        }

        private static List<string> GetFactionNames()
        {
            var factions = Find.FactionManager.AllFactionsVisible.Where(f => f.def.label != null);
            return factions.Select(f => f.def.label).ToList();
        }

        /// <summary> Get Keyed pref, split with ';' and return list of words. </summary>
        /// <param name="key"> Keyed string with 'cutted' words. Words should be separated with ';' char. </param>
        /// <returns> List of words </returns>
        public static List<string> GetWords(string key, char separator)
        {
            // The translated key is split on the separator, so a trailing separator leaves an
            // empty word in the list.
            return ((string)key.Translate()).Split(separator).ToList();
        }

        private static List<string> GetThingNames<T>(System.Func<T, bool> predicate) where T : Def
        {
            var things = DefDatabase<T>.AllDefsListForReading.Where(predicate);
            // Defs without a label are dropped and labels are lowercased so they read naturally
            // mid-sentence.
            return things.Where(a => a.label != null).Select(a => a.label.ToLower()).ToList();
        }
    }
}
