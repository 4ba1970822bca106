/*
 * Checks the static helpers in MoonWeek_Utils on their own, without loading a colony: how list
 * items are chosen by each pick rule, rounding to a multiple, dropping line breaks, the short text
 * of an int range, and reading a sky target from a string of sixteen numbers.
 */
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

namespace MoonWeeks.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void PickItemFromList_FollowsTheRule()
        {
            var list = new List<string> { "a", "b", "c" };
            // First returns the first item whatever pointer is passed.
            Assert.Equal("a", MoonWeek_Utils.PickItemFromList(list, PickRule.First, 2));
            Assert.Contains(MoonWeek_Utils.PickItemFromList(list, PickRule.Random), list);
            // Scaled uses the pointer as an index; 7 is past the end and -1 is below zero, and
            // both give the last item.
            Assert.Equal("b", MoonWeek_Utils.PickItemFromList(list, PickRule.Scaled, 1));
            Assert.Equal("c", MoonWeek_Utils.PickItemFromList(list, PickRule.Scaled, 7));
            Assert.Equal("c", MoonWeek_Utils.PickItemFromList(list, PickRule.Scaled, -1));
            // An empty list gives null rather than throwing.
            Assert.Null(MoonWeek_Utils.PickItemFromList(new List<string>(), PickRule.First));
        }

        [Fact]
        public void RoundToAsInt_RoundsToTheNearestMultiple()
        {
            // 7.3 is nearest to 8; 5.0 lies halfway between 4 and 6 and gives 4; 10 is nearest to
            // 9 among multiples of 3.
            Assert.Equal(8, 7.3f.RoundToAsInt(2));
            Assert.Equal(4, 5.0f.RoundToAsInt(2));
            Assert.Equal(9, 10f.RoundToAsInt(3));
        }

        [Fact]
        public void RemoveReturns_DropsLineBreaks()
        {
            Assert.Equal("ab", "a\nb".RemoveReturns());
            // Every line break is removed, including repeated and trailing ones, and null comes
            // back as null.
            Assert.Equal("abc", "a\n\nb\nc\n".RemoveReturns());
            Assert.Null(((string)null).RemoveReturns());
            Assert.Equal("plain", "plain".RemoveReturns());
        }

        [Fact]
        public void ToStringShort_ShowsOneNumberForAnEvenRange()
        {
            // Equal bounds show one number, other ranges fall back to IntRange.ToString, and a
            // null range gives an empty string.
            Assert.Equal("4", new IntRange(4, 4).ToStringShort());
            Assert.Equal(new IntRange(2, 6).ToString(), new IntRange(2, 6).ToStringShort());
            Assert.Equal("4", ((IntRange?)new IntRange(4, 4)).ToStringShort());
            Assert.Equal("", ((IntRange?)null).ToStringShort());
        }

        [Fact]
        public void FromString_ReadsSixteenNumbers()
        {
            // Colour wrappers such as (R=...) or RGBA(...) are skipped, and the numbers are read
            // in order as glow, three colours, value and two trailing values.
            SkyTarget sky = MoonWeek_Utils.FromString("0.4, (R=0.6, G=0.1, B=0.2, A=1), (R=0.3, G=0, B=0, A=0.5), RGBA(0.8, 0.7, 0.3, 1), 0.7, 0.25, 1");
            Assert.Equal(0.4f, sky.glow);
            Assert.Equal(new Color(0.6f, 0.1f, 0.2f, 1f), sky.colors.colorA);
            Assert.Equal(new Color(0.3f, 0f, 0f, 0.5f), sky.colors.colorB);
            Assert.Equal(new Color(0.8f, 0.7f, 0.3f, 1f), sky.colors.colorC);
            Assert.Equal(0.7f, sky.colors.value);
            Assert.Equal(0.25f, sky.trailing1);
            Assert.Equal(1f, sky.trailing2);
            // Three numbers, or seventeen ones joined by commas, give the default sky target.
            Assert.Equal(default(SkyTarget), MoonWeek_Utils.FromString("0.4, 0.6, 0.1"));
            Assert.Equal(default(SkyTarget), MoonWeek_Utils.FromString(string.Join(",", new string('1', 17).ToCharArray())));
        }
    }
}
