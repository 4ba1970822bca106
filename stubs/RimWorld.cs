// Stands in for the game's own content types (namespace RimWorld): defs, conditions, incidents, the storyteller, factions, letters and dates.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Verse;

namespace RimWorld
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DefOfAttribute : Attribute
    {
    }

    public class ThingDef : Def
    {
        /// <summary>Apparel, Drug, Art or empty.</summary>
        public string kind;
        public bool IsApparel => kind == "Apparel";
        public bool IsDrug => kind == "Drug";
        public bool IsArt => kind == "Art";
    }

    public class StatDef : Def { }
    public class WeatherDef : Def { }
    public class InspirationDef : Def { }
    public class MentalStateDef : Def { }
    public class MessageTypeDef : Def { }
    public class LetterDef : Def { }
    public class IncidentCategoryDef : Def { }

    public class PawnKindDef : Def
    {
        public RaceProperties race;
        public float marketValue;
    }

    public class ThoughtStage
    {
        public string label;
    }

    public class ThoughtDef : Def
    {
        public List<ThoughtStage> stages;
        /// <summary>How long a memory lasts; a thought without a duration is not a memory.</summary>
        public float durationDays;
        /// <summary>
        /// A memory here is any thought with a duration; in the game it depends on the thought's
        /// class.
        /// </summary>
        public bool IsMemory => durationDays > 0;
    }

    public class TraitDegreeData
    {
        public int degree;
        public string label;
    }

    public class TraitDef : Def
    {
        public List<TraitDegreeData> degreeDatas;
        public List<TraitDef> conflictingTraits;

        public TraitDegreeData DataAtDegree(int degree) => degreeDatas.FirstOrDefault(d => d.degree == degree);

        /// <summary>A pawn holds one degree of a trait, so a trait also conflicts with itself.</summary>
        public bool ConflictsWith(Trait other) => other.def == this || conflictingTraits?.Contains(other.def) == true;
    }

    public class MentalBreakDef : Def
    {
        public MentalStateDef mentalState;
        MentalBreakWorker worker;
        public MentalBreakWorker Worker => worker ?? (worker = new MentalBreakWorker { def = this });
    }

    public class FactionDef : Def
    {
        public bool isPlayer;
        public bool permanentEnemy;
        public bool hidden;
        public bool mechanoid;
    }

    public class Faction
    {
        public FactionDef def;

        /// <summary>
        /// Hostility comes only from permanentEnemy here; the game reads it from the relation
        /// between the two factions.
        /// </summary>
        public bool HostileTo(Faction other) => other != this && other != null && (def.permanentEnemy || other.def.permanentEnemy);

        public static Faction OfMechanoids => Find.FactionManager.allFactions.FirstOrDefault(f => f.def.mechanoid);
    }

    public class FactionManager
    {
        /// <summary>
        /// One faction is made for each FactionDef when the manager is built; the game creates its
        /// factions when the world is generated.
        /// </summary>
        public List<Faction> allFactions = DefDatabase<FactionDef>.AllDefsListForReading.Select(d => new Faction { def = d }).ToList();

        public Faction OfPlayer => allFactions.FirstOrDefault(f => f.def.isPlayer);
        public IEnumerable<Faction> AllFactionsVisible => allFactions.Where(f => !f.def.hidden);
    }

    [DefOf]
    public static class LetterDefOf
    {
        public static LetterDef PositiveEvent;
        public static LetterDef ThreatBig;
        public static LetterDef NegativeEvent;
        public static LetterDef NeutralEvent;
    }

    [DefOf]
    public static class MessageTypeDefOf
    {
        public static MessageTypeDef NeutralEvent;
    }

    public class GatheringDef : Def
    {
        /// <summary>The letter's text; {0} is the organizer's name.</summary>
        public string letterText;
        GatheringWorker worker;
        public GatheringWorker Worker => worker ?? (worker = new GatheringWorker { def = this });
    }

    public class GatheringWorker
    {
        public GatheringDef def;

        /// <summary>A gathering needs an organizer and a guest, neither of them in a mental state.</summary>
        public bool CanExecute(Map map) => map.mapPawns.FreeColonists.Count(p => !p.InMentalState) >= 2;

        public bool TryExecute(Map map)
        {
            if (!CanExecute(map)) return false;
            // A gathering here is only a line in map.gatherings and a letter, and no pawn goes
            // anywhere; the game starts a lord job that gathers the pawns.
            Pawn organizer = map.mapPawns.FreeColonists.Where(p => !p.InMentalState).RandomElement();
            map.gatherings.Add($"{def.label} by {organizer.Name.ToStringShort}");
            Find.LetterStack.ReceiveLetter(def.label.CapitalizeFirst(), string.Format(def.letterText, organizer.Name.ToStringShort), LetterDefOf.PositiveEvent, organizer);
            return true;
        }
    }

    public class IncidentParms
    {
        public IIncidentTarget target;
        public float points = -1f;
        public bool forced;

        public override string ToString() => $"target={target}, points={points}, forced={forced}";
    }

    public class IncidentDef : Def
    {
        public Type workerClass;
        public IncidentCategoryDef category;
        public bool pointsScaleable;
        public LetterDef letterDef;
        IncidentWorker worker;

        public IncidentWorker Worker
        {
            get
            {
                if (worker == null)
                {
                    worker = (IncidentWorker)Activator.CreateInstance(workerClass);
                    worker.def = this;
                }
                return worker;
            }
        }
    }

    public class IncidentWorker
    {
        public IncidentDef def;

        /// <summary>
        /// Only the worker's own check runs; the game's CanFireNow also applies general checks,
        /// such as refire delays, before it.
        /// </summary>
        public bool CanFireNow(IncidentParms parms) => CanFireNowSub(parms);

        public bool TryExecute(IncidentParms parms) => TryExecuteWorker(parms);

        protected virtual bool CanFireNowSub(IncidentParms parms) => true;

        protected virtual bool TryExecuteWorker(IncidentParms parms) => false;
    }

    public class Difficulty
    {
        /// <summary>How hard the game is; threat points scale with it.</summary>
        public float difficulty = 1f;
    }

    public class StorytellerDef : Def
    {
        public string portraitLarge;
        public List<Type> comps;
        Texture portrait;
        /// <summary>
        /// No image is loaded: the Texture only carries the path as its name, where the game loads
        /// it from the mod's textures.
        /// </summary>
        public Texture portraitLargeTex => portrait ?? (portrait = new Texture { name = portraitLarge });
    }

    public class StorytellerComp
    {
        public IncidentParms GenerateParms(IncidentCategoryDef incCat, IIncidentTarget target) => StorytellerUtility.DefaultParmsNow(incCat, target);
    }

    public class StorytellerComp_OnOffCycle : StorytellerComp { }
    public class StorytellerComp_RandomMain : StorytellerComp { }

    public class Storyteller
    {
        public StorytellerDef def;
        public List<StorytellerComp> storytellerComps;
        public Difficulty difficulty = new Difficulty();

        public Storyteller(StorytellerDef def)
        {
            this.def = def;
            storytellerComps = def.comps.Select(t => (StorytellerComp)Activator.CreateInstance(t)).ToList();
        }
    }

    public static class StorytellerUtility
    {
        /// <summary>A tenth of the map's wealth, scaled by difficulty, and never under 35.</summary>
        public static float DefaultThreatPointsNow(IIncidentTarget target) =>
            Math.Max(35f, ((Map)target).wealthWatcher.WealthTotal / 10f * Find.Storyteller.difficulty.difficulty);

        public static IncidentParms DefaultParmsNow(IncidentCategoryDef incCat, IIncidentTarget target) =>
            new IncidentParms { target = target, points = DefaultThreatPointsNow(target) };
    }

    public class GameConditionDef : Def
    {
        public Type conditionClass = typeof(GameCondition);
        public string endMessage;
        public string letterText;
    }

    public static class GameConditionMaker
    {
        public static GameCondition MakeCondition(GameConditionDef def, int duration)
        {
            var condition = (GameCondition)Activator.CreateInstance(def.conditionClass);
            condition.def = def;
            condition.Duration = duration;
            return condition;
        }
    }

    public class GameCondition : IExposable
    {
        public GameConditionDef def;
        public GameConditionManager gameConditionManager;
        protected bool suppressEndMessage;
        protected internal int startTick;
        int duration;

        public int Duration { get => duration; set => duration = value; }
        protected int TicksPassed => Find.TickManager.TicksGame - startTick;
        protected int TicksLeft => startTick + duration - Find.TickManager.TicksGame;
        protected Map SingleMap => gameConditionManager?.ownerMap;
        public bool Expired => TicksLeft <= 0;

        public virtual string Label => def.label;
        public virtual string LabelCap => Label.CapitalizeFirst();
        public virtual string Description => def.description;
        public virtual string TooltipString => LabelCap + "\n" + Description;
        public virtual bool ElectricityDisabled => false;

        public virtual float AnimalDensityFactor(Map map) => 1f;
        public virtual float PlantDensityFactor(Map map) => 1f;
        public virtual SkyTarget? SkyTarget(Map map) => null;
        public virtual float SkyTargetLerpFactor(Map map) => 1f;

        public virtual void Init() { }
        public virtual void GameConditionTick() { }

        /// <summary>The manager takes the condition out of its list after this.</summary>
        public virtual void End()
        {
            if (!suppressEndMessage && def.endMessage != null) Messages.Message(LabelCap + " " + def.endMessage, MessageTypeDefOf.NeutralEvent, true);
        }

        public virtual void ExposeData()
        {
            Scribe_Defs.Look(ref def, "def");
            Scribe_Values.Look(ref startTick, "startTick");
            Scribe_Values.Look(ref duration, "duration");
            Scribe_Values.Look(ref suppressEndMessage, "suppressEndMessage");
        }
    }

    public static class GameConditionUtility
    {
        /// <summary>Rises from 0 to 1 over the first lerpTime ticks and falls back to 0 over the last.</summary>
        public static float LerpInOutValue(float timePassed, float timeLeft, float lerpTime) =>
            Math.Max(0f, Math.Min(1f, Math.Min(timePassed, timeLeft) / lerpTime));
    }

    public struct CurvePoint
    {
        public float x, y;
        public CurvePoint(float x, float y) { this.x = x; this.y = y; }
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1})", x, y);
    }

    /// <summary>Straight lines between the points, level beyond the first and the last.</summary>
    public class SimpleCurve
    {
        readonly List<CurvePoint> points;

        public SimpleCurve(List<CurvePoint> points) => this.points = points.OrderBy(p => p.x).ToList();

        public int PointsCount => points.Count;

        public float Evaluate(float x)
        {
            if (x <= points[0].x) return points[0].y;
            for (int i = 1; i < points.Count; i++)
            {
                if (x <= points[i].x)
                {
                    CurvePoint a = points[i - 1], b = points[i];
                    return a.y + (b.y - a.y) * (x - a.x) / (b.x - a.x);
                }
            }
            return points[points.Count - 1].y;
        }
    }

    public struct SkyColorSet
    {
        public Color colorA, colorB, colorC;
        public float value;
        public SkyColorSet(Color colorA, Color colorB, Color colorC, float value) { this.colorA = colorA; this.colorB = colorB; this.colorC = colorC; this.value = value; }
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}", colorA, colorB, colorC, value);
    }

    public struct SkyTarget
    {
        public float glow;
        public SkyColorSet colors;
        public float trailing1, trailing2;
        public SkyTarget(float glow, SkyColorSet colors, float trailing1, float trailing2) { this.glow = glow; this.colors = colors; this.trailing1 = trailing1; this.trailing2 = trailing2; }
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}", glow, colors, trailing1, trailing2);
    }

    public static class ColoredText
    {
        public static Color DateTimeColor = new Color(0.6f, 0.8f, 1f, 1f);
    }

    /// <summary>A day is 60000 ticks and an hour 2500; a quadrum is 15 days and a year 4 quadrums.</summary>
    public static class GenDate
    {
        public const int TicksPerDay = 60000;

        /// <summary>
        /// Game ticks come back unchanged; the game adds the absolute tick at which the game
        /// started.
        /// </summary>
        public static long TickGameToAbs(int gameTick) => gameTick;

        /// <summary>The date at that place: each 15 degrees of longitude shifts the hour by one.</summary>
        public static string DateFullStringAt(long absTicks, Vector2 location)
        {
            long local = absTicks + (long)(location.x / 15f * 2500);
            long day = Math.Max(0, local) / 60000;
            // Only numbers are shown and years count from 1; the game names the quadrum and counts
            // years from 5500.
            return $"day {day % 15 + 1} of quadrum {day / 15 % 4 + 1}, year {day / 60 + 1}, {Math.Max(0, local) % 60000 / 2500}h";
        }

        /// <summary>
        /// The flags are ignored and spans are only ever given in days and hours; the game's
        /// version uses the flags to choose the form of the text.
        /// </summary>
        public static string ToStringTicksToPeriod(int numTicks, bool flag1, bool flag2, bool flag3, bool flag4)
        {
            int days = numTicks / 60000, hours = numTicks % 60000 / 2500;
            return days > 0 ? $"{days} days {hours} hours" : $"{hours} hours";
        }
    }
}
