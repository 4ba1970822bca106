// Stands in for the game's running world (namespace Verse): the map and its conditions, the clock, letters, messages, windows and drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;

namespace Verse
{
    public class Game
    {
        public TickManager tickManager = new TickManager();
        public Storyteller storyteller;
        public LetterStack letterStack = new LetterStack();
        public FactionManager factionManager = new FactionManager();
        public WorldGrid worldGrid = new WorldGrid();
        public List<Map> maps = new List<Map>();

        /// <summary>The clock and each map's conditions are saved; the pawns stay as the host made them.</summary>
        public void ExposeData()
        {
            Scribe_Values.Look(ref tickManager.ticksGame, "ticksGame");
            for (int i = 0; i < maps.Count; i++) Scribe.Node("map" + i, maps[i].gameConditionManager.ExposeData);
        }

        public void Tick()
        {
            tickManager.ticksGame++;
            foreach (var map in maps)
            {
                foreach (var pawn in map.mapPawns.AllPawnsSpawned) pawn.Tick();
                map.gameConditionManager.GameConditionManagerTick();
            }
        }
    }

    public static class Find
    {
        static readonly WindowStack windowStack = new WindowStack();

        public static Storyteller Storyteller => Host.game?.storyteller;
        public static TickManager TickManager => Host.game.tickManager;
        public static WindowStack WindowStack => windowStack;
        public static WorldGrid WorldGrid => Host.game.worldGrid;
        public static LetterStack LetterStack => Host.game.letterStack;
        public static FactionManager FactionManager => Host.game.factionManager;
        /// <summary>
        /// Both this and AnyPlayerHomeMap give the first map, whatever it is. In the game,
        /// CurrentMap is the map being viewed and AnyPlayerHomeMap is a map that is a player home.
        /// </summary>
        public static Map CurrentMap => Host.game?.maps.FirstOrDefault();
        public static Map AnyPlayerHomeMap => Host.game?.maps.FirstOrDefault();
    }

    public class TickManager
    {
        public int ticksGame;
        public int TicksGame => ticksGame;
    }

    /// <summary>
    /// LongLatOf lays tiles on a flat grid of 360 by 180, not on the game's sphere of tiles. For
    /// example, tile 361 gives 361 % 360 - 180 = -179 and 361 / 360 % 180 - 90 = -89.
    /// </summary>
    public class WorldGrid
    {
        /// <summary>Tiles run along 360 degrees of longitude, then along 180 of latitude.</summary>
        public Vector2 LongLatOf(int tile) => new Vector2(tile % 360 - 180f, tile / 360 % 180 - 90f);
    }

    public interface IIncidentTarget
    {
    }

    public class Map : IIncidentTarget
    {
        public int Tile;
        public float itemWealth;
        public GameConditionManager gameConditionManager;
        public MapPawns mapPawns = new MapPawns();
        public WealthWatcher wealthWatcher;
        public WeatherManager weatherManager = new WeatherManager();
        public List<string> gatherings = new List<string>();

        public Map()
        {
            gameConditionManager = new GameConditionManager { ownerMap = this };
            wealthWatcher = new WealthWatcher { map = this };
        }

        public GameConditionManager GameConditionManager => gameConditionManager;

        public override string ToString() => "map at tile " + Tile;
    }

    public class MapPawns
    {
        public List<Pawn> AllPawnsSpawned = new List<Pawn>();
        public List<Pawn> FreeColonists => AllPawnsSpawned.Where(p => p.IsColonist).ToList();
    }

    /// <summary>
    /// WealthTotal is counted afresh on each read from itemWealth and the player's pawns. The
    /// game's WealthWatcher keeps a cached total that also covers buildings.
    /// </summary>
    public class WealthWatcher
    {
        public Map map;
        /// <summary>The map's goods and the market value of the player's pawns.</summary>
        public float WealthTotal => map.itemWealth + map.mapPawns.AllPawnsSpawned.Where(p => p.Faction == Find.FactionManager.OfPlayer).Sum(p => p.kindDef.marketValue);
    }

    public class WeatherManager
    {
        public WeatherDef curWeather, lastWeather;

        public void TransitionTo(WeatherDef newWeather)
        {
            lastWeather = curWeather;
            curWeather = newWeather;
        }
    }

    public class GameConditionManager
    {
        public Map ownerMap;
        public List<GameCondition> activeConditions = new List<GameCondition>();

        public List<GameCondition> ActiveConditions => activeConditions;

        public bool ConditionIsActive(GameConditionDef def) => activeConditions.Any(c => c.def == def);

        public void RegisterCondition(GameCondition cond)
        {
            activeConditions.Add(cond);
            cond.startTick = Find.TickManager.TicksGame;
            cond.gameConditionManager = this;
            cond.Init();
        }

        /// <summary>Ticks each condition and ends those whose time is up; an ending condition may start the next one.</summary>
        public void GameConditionManagerTick()
        {
            for (int i = activeConditions.Count - 1; i >= 0; i--)
            {
                GameCondition condition = activeConditions[i];
                condition.GameConditionTick();
                if (condition.Expired)
                {
                    condition.End();
                    activeConditions.Remove(condition);
                }
            }
        }

        public void ExposeData()
        {
            Scribe_Collections.Look(ref activeConditions, "activeConditions", LookMode.Deep);
            if (Scribe.mode == LoadSaveMode.PostLoadInit)
                foreach (var condition in activeConditions) condition.gameConditionManager = this;
        }

        /// <summary>
        /// One row a condition. A click on a row shows its tooltip and writes it to the log. The row index is the
        /// method's second local and the click check a long branch: mods patch this method by its IL.
        /// </summary>
        public void DoConditionsUI(Rect rect)
        {
            float y = rect.y;
            for (int i = 0; i < activeConditions.Count; i++)
            {
                Rect row = new Rect(rect.x, y, rect.width, Text.LineHeight);
                Widgets.Label(row, activeConditions[i].LabelCap);
                if (Widgets.ButtonInvisible(row))
                {
                    UI.Draw("tooltip", row, activeConditions[i].TooltipString);
                    string[] lines = activeConditions[i].TooltipString.Split('\n');
                    Log.Message($"Clicked {activeConditions[i].LabelCap}, {lines.Length} lines:");
                    foreach (string line in lines)
                    {
                        Log.Message("  " + line);
                    }
                }
                y += row.height;
            }
        }
    }

    public class Letter
    {
        public string label, text;
        public LetterDef def;
        public object lookTargets;
        public override string ToString() => $"{label} ({def?.defName}{(lookTargets != null ? ", about " + lookTargets : "")}): {text}";
    }

    public class LetterStack
    {
        public List<Letter> letters = new List<Letter>();

        public void ReceiveLetter(string label, string text, LetterDef textLetterDef, object lookTargets = null, object extra1 = null, object extra2 = null, object extra3 = null, object extra4 = null)
        {
            var letter = new Letter { label = label, text = text, def = textLetterDef, lookTargets = lookTargets };
            letters.Add(letter);
            Host.Show("Letter: " + letter);
        }
    }

    public static class Messages
    {
        public static readonly List<string> messages = new List<string>();

        public static void Message(string text, MessageTypeDef type, bool historical)
        {
            messages.Add(text);
            Host.Show("Message: " + text);
        }
    }

    public abstract class Window
    {
        public bool doCloseX;
        public bool doCloseButton;

        public virtual Vector2 InitialSize => new Vector2(500f, 500f);
        public virtual void PreOpen() { }
        public abstract void DoWindowContents(Rect inRect);
        public virtual void PostClose() { }
        public void Close() => Find.WindowStack.TryRemove(this);
    }

    public class WindowStack
    {
        public List<Window> Windows = new List<Window>();

        public void Add(Window window)
        {
            window.PreOpen();
            Windows.Add(window);
            Host.Show("Window opened: " + window.GetType().Name);
        }

        public void TryRemove(Window window)
        {
            if (Windows.Remove(window)) window.PostClose();
        }

        /// <summary>Draws each open window, then its close controls; a click on one closes the window.</summary>
        public void WindowStackOnGUI()
        {
            foreach (var window in Windows.ToList())
            {
                Vector2 size = window.InitialSize;
                // Every window is drawn at the origin, whatever its size, while the game's windows
                // open centred on the screen by default.
                UI.Draw("window", new Rect(0f, 0f, size.x, size.y), window.GetType().Name);
                window.DoWindowContents(new Rect(18f, 18f, size.x - 36f, size.y - 36f));
                bool close = window.doCloseX && Widgets.ButtonText(new Rect(size.x - 40f, 0f, 40f, 40f), "X");
                close |= window.doCloseButton && Widgets.ButtonText(new Rect(size.x / 2 - 60f, size.y - 55f, 120f, 40f), "Close");
                if (close) window.Close();
            }
        }
    }

    /// <summary>What is drawn, in order, and the click that the host queues at a point or on a label.</summary>
    public static class UI
    {
        public class Drawn
        {
            public string kind, text;
            public Rect rect;
            public Color color;
            public override string ToString() =>
                $"{kind} {rect}{(color.Equals(Color.white) ? "" : " in " + color)}{(text == null ? "" : ": " + text)}";
        }

        public static readonly List<Drawn> drawn = new List<Drawn>();
        static Vector2? clickPoint;
        static string clickLabel;

        public static void Draw(string kind, Rect rect, string text) =>
            drawn.Add(new Drawn { kind = kind, rect = rect, text = text, color = GUI.color });

        public static void ClickAt(Vector2 point) => clickPoint = point;
        public static void ClickOn(string label) => clickLabel = label;

        public static bool Clicked(Rect rect, string label)
        {
            bool hit = clickPoint.HasValue && rect.Contains(clickPoint.Value) || label != null && clickLabel == label;
            if (hit) { clickPoint = null; clickLabel = null; }
            return hit;
        }
    }

    public enum GameFont { Small, Medium }

    /// <summary>
    /// CalcHeight estimates from character counts instead of measuring glyphs as the game does. For
    /// example, 30 characters in the small font at width 100 give ceil(30 × 22 / 3 / 100) =
    /// ceil(2.2) = 3 lines, so a height of 66.
    /// </summary>
    public static class Text
    {
        public static GameFont Font { get; set; } = GameFont.Small;
        public static TextAnchor Anchor { get; set; }
        public static float LineHeight => Font == GameFont.Small ? 22f : 30f;

        /// <summary>Each line wraps at the width, a character being a third of the line height wide.</summary>
        public static float CalcHeight(string text, float width) =>
            text.Split('\n').Sum(line => Math.Max(1, (int)Math.Ceiling(line.Length * LineHeight / 3f / width))) * LineHeight;
    }

    public static class Widgets
    {
        public static void Label(Rect rect, string label) => UI.Draw("label", rect, label);

        public static void BeginScrollView(Rect outRect, ref Vector2 scrollPosition, Rect viewRect) =>
            UI.Draw("scroll view", outRect, $"content {viewRect.width}x{viewRect.height} at {scrollPosition}");

        public static void EndScrollView() => UI.Draw("end scroll view", default, null);

        public static bool ButtonText(Rect rect, string label)
        {
            UI.Draw("button", rect, label);
            return UI.Clicked(rect, label);
        }

        public static bool ButtonInvisible(Rect rect) => UI.Clicked(rect, null);
    }

    public class Listing_Standard
    {
        Rect area;
        float curY;

        public void Begin(Rect rect)
        {
            area = rect;
            curY = 0f;
        }

        public void End() => UI.Draw("listing", new Rect(area.x, area.y, area.width, curY), null);

        public void Gap(float gapHeight) => curY += gapHeight;

        public Rect GetRect(float height)
        {
            var rect = new Rect(area.x, area.y + curY, area.width, height);
            curY += height;
            return rect;
        }

        public void CheckboxLabeled(string label, ref bool checkOn, string tooltip)
        {
            Rect rect = GetRect(Text.LineHeight);
            if (UI.Clicked(rect, label)) checkOn = !checkOn;
            UI.Draw("checkbox", rect, $"[{(checkOn ? "X" : " ")}] {label} ({tooltip})");
        }
    }
}
