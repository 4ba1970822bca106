// Stands in for the game's pawns and what the mod changes on them: health, thoughts, traits, inspirations and mental states.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse
{
    public enum Gender { None, Male, Female }

    public class Name
    {
        public string full;
        /// <summary>The first word of the full name.</summary>
        public string ToStringShort => full.Split(' ')[0];
        public override string ToString() => full;
    }

    public class RaceProperties
    {
        public bool humanlike;
        public bool animal;
        public bool Humanlike => humanlike;
    }

    public class Pawn
    {
        public Name Name { get; set; }
        public Gender gender;
        public PawnKindDef kindDef;
        public Faction faction;
        public Pawn_HealthTracker health = new Pawn_HealthTracker();
        public Pawn_MindState mindState = new Pawn_MindState();
        public Pawn_NeedsTracker needs = new Pawn_NeedsTracker();
        public Pawn_StoryTracker story;

        /// <summary>Humanlike pawns get a story with traits and a mood; others have neither.</summary>
        public Pawn(PawnKindDef kindDef, Faction faction, Gender gender, string name)
        {
            this.kindDef = kindDef;
            this.faction = faction;
            this.gender = gender;
            Name = new Name { full = name };
            if (RaceProps.Humanlike)
            {
                story = new Pawn_StoryTracker();
                needs.mood = new Need_Mood();
            }
        }

        public Faction Faction => faction;
        public RaceProperties RaceProps => kindDef.race;
        public bool IsColonist => Faction != null && Faction == Find.FactionManager.OfPlayer && RaceProps.Humanlike;
        public bool Inspired => mindState.inspirationHandler.curInspiration != null;
        public bool InMentalState => mindState.mentalState != null;
        public TaggedString NameShortColored => new TaggedString(Name.ToStringShort);
        public bool AnimalOrWildMan() => RaceProps.animal;

        /// <summary>One tick of the pawn's hediffs: their timers run down, and a hediff whose timer has run out goes.</summary>
        public void Tick()
        {
            foreach (var hediff in health.hediffSet.hediffs.ToList())
            {
                var disappears = hediff.TryGetComp<HediffComp_Disappears>();
                if (disappears != null && --disappears.ticksToDisappear <= 0) health.hediffSet.hediffs.Remove(hediff);
            }
        }

        public override string ToString() => Name.ToStringShort;
    }

    public class Pawn_HealthTracker
    {
        public HediffSet hediffSet = new HediffSet();

        public bool WouldDieAfterAddingHediff(Hediff hediff) => hediff.def.lethalSeverity > 0 && hediff.Severity >= hediff.def.lethalSeverity;

        /// <summary>
        /// The hediff is appended as it is; the game's AddHediff can merge it into an existing
        /// hediff of the same def instead.
        /// </summary>
        public void AddHediff(Hediff hediff) => hediffSet.hediffs.Add(hediff);
    }

    public class HediffSet
    {
        public List<Hediff> hediffs = new List<Hediff>();

        /// <summary>
        /// mustBeVisible is ignored and any hediff of the def is returned; in the game a true value
        /// passes over hidden hediffs.
        /// </summary>
        public Hediff GetFirstHediffOfDef(HediffDef def, bool mustBeVisible) => hediffs.FirstOrDefault(h => h.def == def);
    }

    public class HediffStage
    {
        public float minSeverity;
        public string label;
    }

    public class HediffDef : Def
    {
        public List<HediffStage> stages;
        public List<HediffCompProperties> comps;
        public float initialSeverity = 0.5f;
        public float lethalSeverity = -1f;
    }

    public class Hediff
    {
        public HediffDef def;
        public List<HediffComp> comps = new List<HediffComp>();
        public float Severity { get; set; }

        /// <summary>The def's label with the label of the last stage the severity has reached.</summary>
        public string Label
        {
            get
            {
                var stage = def.stages?.LastOrDefault(s => Severity >= s.minSeverity);
                return stage?.label == null ? def.label : $"{def.label} ({stage.label})";
            }
        }

        public T TryGetComp<T>() where T : HediffComp => comps.OfType<T>().FirstOrDefault();

        public override string ToString() => $"{Label} {Severity:0.00}";
    }

    public class HediffCompProperties
    {
    }

    public class HediffCompProperties_Disappears : HediffCompProperties
    {
        public IntRange disappearsAfterTicks;
    }

    public class HediffComp
    {
        public HediffCompProperties props;
    }

    public class HediffComp_Disappears : HediffComp
    {
        public int ticksToDisappear;
        public HediffCompProperties_Disappears Props => (HediffCompProperties_Disappears)props;
    }

    public static class HediffMaker
    {
        public static Hediff MakeHediff(HediffDef def, Pawn pawn)
        {
            var hediff = new Hediff { def = def, Severity = def.initialSeverity };
            // Only Disappears properties become comps and any other comp properties are dropped,
            // where the game makes a comp from each entry.
            foreach (var props in def.comps ?? new List<HediffCompProperties>())
            {
                if (props is HediffCompProperties_Disappears disappears)
                    hediff.comps.Add(new HediffComp_Disappears { props = props, ticksToDisappear = disappears.disappearsAfterTicks.RandomInRange });
            }
            return hediff;
        }
    }

    public class Pawn_MindState
    {
        public InspirationHandler inspirationHandler = new InspirationHandler();
        public MentalStateDef mentalState;
        public string mentalStateReason;
    }

    public class InspirationHandler
    {
        public InspirationDef curInspiration;
        public string reason;

        public bool TryStartInspiration_NewTemp(InspirationDef def, string reason)
        {
            if (curInspiration != null) return false;
            curInspiration = def;
            this.reason = reason;
            return true;
        }
    }

    public class Pawn_NeedsTracker
    {
        public Need_Mood mood;
    }

    public class Need_Mood
    {
        public ThoughtHandler thoughts = new ThoughtHandler();
    }

    public class ThoughtHandler
    {
        public MemoryThoughtHandler memories = new MemoryThoughtHandler();
    }

    public class MemoryThoughtHandler
    {
        public List<Thought_Memory> Memories = new List<Thought_Memory>();

        /// <summary>
        /// otherPawn is ignored and every memory is appended; the game's handler can instead merge
        /// a new memory into one already held.
        /// </summary>
        public void TryGainMemory(Thought_Memory newThought, Pawn otherPawn) => Memories.Add(newThought);
    }

    public class Thought_Memory
    {
        public ThoughtDef def;
        public int stage;
        public string LabelCap => def.stages[stage].label.CapitalizeFirst();
    }

    public static class ThoughtMaker
    {
        public static Thought_Memory MakeThought(ThoughtDef def, int forcedStage) => new Thought_Memory { def = def, stage = forcedStage };
    }

    public class Pawn_StoryTracker
    {
        public TraitSet traits = new TraitSet();
    }

    public class TraitSet
    {
        public List<Trait> allTraits = new List<Trait>();

        public void GainTrait(Trait trait) => allTraits.Add(trait);
    }

    public class Trait
    {
        public TraitDef def;
        public int degree;

        /// <summary>
        /// forced is not kept here, unlike the game's Trait, which records it.
        /// </summary>
        public Trait(TraitDef def, int degree, bool forced)
        {
            this.def = def;
            this.degree = degree;
        }

        public string Label => def.DataAtDegree(degree).label;
        public string LabelCap => Label.CapitalizeFirst();
    }

    public class MentalBreakWorker
    {
        public MentalBreakDef def;

        public bool TryStart(Pawn pawn, string reason, bool causedByMood)
        {
            if (pawn.InMentalState) return false;
            pawn.mindState.mentalState = def.mentalState;
            pawn.mindState.mentalStateReason = reason;
            Messages.Message($"{pawn.Name.ToStringShort}: {def.mentalState.label} ({reason})", null, true);
            return true;
        }
    }
}
