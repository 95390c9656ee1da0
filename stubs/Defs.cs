/*
 * Stands in for the game: the def classes and the DefOf holders that src/ names, and the def
 * database. The game's own defs named in a DefOf class are made by GameStart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;

namespace Verse
{
    public class Def
    {
        internal static readonly List<Def> database = new List<Def>();

        public string defName;
        public string label;

        public string LabelCap => label.CapitalizeFirst();
    }

    public static class DefDatabase<T> where T : Def
    {
        public static IEnumerable<T> AllDefs => Def.database.OfType<T>();

        /// <summary>
        /// A missing name gives null here without a message, while the game's GetNamed logs an
        /// error by default when no def matches.
        /// </summary>
        public static T GetNamed(string defName) => AllDefs.FirstOrDefault(d => d.defName == defName);

        public static void Add(T def) => Def.database.Add(def);
    }

    public class GeneDef : Def
    {
        public Type geneClass = typeof(Gene);
    }

    public class HediffDef : Def
    {
        public Type hediffClass = typeof(Hediff);
        public float initialSeverity = 1f;
        /// <summary>Severity at which the hediff kills; 0 or less for never.</summary>
        public float lethalSeverity = -1f;
        public List<PawnCapacityModifier> capMods = new List<PawnCapacityModifier>();
    }

    public class PawnCapacityModifier
    {
        public PawnCapacityDef capacity;
        public float offset;
    }

    public class PawnCapacityDef : Def { }

    public class DamageDef : Def { }

    public class LifeStageDef : Def
    {
        public DevelopmentalStage developmentalStage = DevelopmentalStage.Adult;
        public List<StatModifier> statFactors = new List<StatModifier>();
        public List<StatModifier> statOffsets = new List<StatModifier>();
    }

    public class LifeStageAge
    {
        public LifeStageDef def;
        public float minAge;
    }

    public class RaceProperties
    {
        /// <summary>Life stages by the biological age in years at which each begins.</summary>
        public List<LifeStageAge> lifeStageAges = new List<LifeStageAge>();
    }

    public class ThingDef : Def
    {
        public RaceProperties race;
        public ApparelProperties apparel;
    }

    public class EffecterDef : Def
    {
        /// <summary>
        /// Ignores target and map and plays nothing, while the game's Spawn makes an effecter for
        /// this def and triggers it at the target.
        /// </summary>
        public Effecter Spawn(Thing target, Map map) => new Effecter();
    }

    public class SoundDef : Def { }
}

namespace RimWorld
{
    public class StatDef : Def
    {
        public Type workerClass = typeof(StatWorker);
        public float defaultBaseValue = 1f;
        public ToStringStyle toStringStyle;
        public List<StatPart> parts;
        private StatWorker workerInt;

        public StatWorker Worker
        {
            get
            {
                if (workerInt == null)
                {
                    workerInt = (StatWorker)Activator.CreateInstance(workerClass);
                    workerInt.InitSetStat(this);
                }
                return workerInt;
            }
        }
    }

    public class StatModifier
    {
        public StatDef stat;
        public float value;
    }

    public class WorkTypeDef : Def
    {
        /// <summary>The biological age in years below which the work type is disabled.</summary>
        public int minAge;
    }

    public class ThoughtDef : Def
    {
        public float baseMoodEffect;
        public StatDef effectMultiplyingStat;
    }

    public class ApparelLayerDef : Def { }

    public class ApparelProperties
    {
        public string wornGraphicPath;
        public List<ApparelLayerDef> layers = new List<ApparelLayerDef>();
        public DevelopmentalStage developmentalStageFilter = DevelopmentalStage.Adult;
        public bool renderAsPack;

        public ApparelLayerDef LastLayer => layers[layers.Count - 1];
    }

    public class LetterDef : Def { }

    [DefOf]
    public static class StatDefOf
    {
        public static StatDef PsychicSensitivity;
    }

    [DefOf]
    public static class DamageDefOf
    {
        public static DamageDef Psychic;
    }

    [DefOf]
    public static class PawnCapacityDefOf
    {
        public static PawnCapacityDef Consciousness;
    }

    [DefOf]
    public static class ApparelLayerDefOf
    {
        public static ApparelLayerDef Overhead;
        public static ApparelLayerDef EyeCover;
    }

    [DefOf]
    public static class EffecterDefOf
    {
        public static EffecterDef Skip_ExitNoDelay;
    }

    [DefOf]
    public static class SoundDefOf
    {
        public static SoundDef Psycast_Skip_Exit;
    }

    [DefOf]
    public static class LetterDefOf
    {
        public static LetterDef NeutralEvent;
    }
}
