/*
 * Draws the moon week info window, with the storyteller's large portrait on the left and, to the
 * right, a yellow title above a scrollable block that joins the description, the generated story
 * and the effect list. The caller fills the four string fields before adding the window to the
 * stack, and scrollPos keeps the scroll offset between frames.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace MoonWeeks
{
    public class Dialog_MoonWeek : Window
    {
        public string windowLabel;
        public string windowDescription;
        public string wiredStory;
        public string weekEffects;
        public Vector2 scrollPos;

        public override void DoWindowContents(Rect inRect)
        {
            GUI.BeginGroup(inRect);

            Rect StorytellerPicRect = new Rect(0, 0, StoryTellerPic.x, StoryTellerPic.y);

            GUI.DrawTexture(StorytellerPicRect, Find.Storyteller.def.portraitLargeTex, ScaleMode.ScaleAndCrop);

            // The right column starts 18 px past the portrait, and its size subtracts the portrait
            // and margins, so at 1000x700 it is 1000-580-54 = 366 wide and 700-18-57 = 625 tall.
            Rect RightRect = new Rect(StorytellerPicRect.width + 18, 0f, InitialSize.x - StorytellerPicRect.width - 54, InitialSize.y - 18 - 57);

            Rect TitleRect = new Rect(RightRect.x, RightRect.y, RightRect.width, 50);

            Text.Anchor = TextAnchor.UpperLeft;
            Text.Font = GameFont.Medium;
            GUI.color = Color.yellow;

            Widgets.Label(TitleRect, windowLabel);

            GUI.color = Color.white;
            Text.Anchor = TextAnchor.UpperLeft;
            Text.Font = GameFont.Small;

            Rect ScrollRect = new Rect(RightRect.x, TitleRect.y + TitleRect.height, RightRect.width, RightRect.height - TitleRect.height);

            Rect DescRect = new Rect(0f, 0f, RightRect.width - 18, 300);
            Text.Anchor = TextAnchor.UpperLeft;
            Text.Font = GameFont.Small;

            string wholeText = $"     {windowDescription} \n     {(wiredStory != null ? wiredStory : "Empty story")} \n     {weekEffects}";

            // The content height is measured from the wrapped text, replacing the 300 set above,
            // so the scroll view scrolls exactly as far as the text needs.
            DescRect.height = Text.CalcHeight(wholeText, DescRect.width);

            Widgets.BeginScrollView(ScrollRect, ref scrollPos, DescRect);

            Widgets.Label(DescRect, wholeText);
            
            Widgets.EndScrollView();

            GUI.EndGroup();
        }

        public override void PreOpen()
        {
            base.PreOpen();
            this.doCloseX = true;
            this.doCloseButton = true;
        }

        public override Vector2 InitialSize => new Vector2(1000, 700);

        public Vector2 StoryTellerPic => new Vector2(580, 620);
    }
}
