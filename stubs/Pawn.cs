/*
 * Stands in for the game: things and pawns with their age, gene and health trackers, hediffs,
 * damage, apparel and the text helpers that src/ calls. Drawing is not rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RimWorld;
using UnityEngine;

namespace Verse
{
    public enum Gender { None, Male, Female }

    [Flags]
    public enum DevelopmentalStage { None = 0, Baby = 2, Child = 4, Adult = 8 }

    public static class DevelopmentalStageExtensions
    {
        /// <summary>True when every flag of query is set in developmentalStage.</summary>
        public static bool Has(this DevelopmentalStage developmentalStage, DevelopmentalStage query)
            => (developmentalStage & query) == query;
    }

    public class Thing
    {
        private static int nextID;

        public ThingDef def;
        public int thingIDNumber = nextID++;

        public IntVec3 Position { get; set; }
        public Map Map { get; set; }
        public bool Spawned => Map != null;

        /// <summary>
        /// Only reports the amount unless PreApplyDamage absorbs it. No injury or hediff is added,
        /// while the game passes the damage to the def's damage worker.
        /// </summary>
        public DamageWorker.DamageResult TakeDamage(DamageInfo dinfo)
        {
            var result = new DamageWorker.DamageResult();
            PreApplyDamage(ref dinfo, out bool absorbed);
            if (!absorbed) result.totalDamageDealt = dinfo.Amount;
            return result;
        }

        public virtual void PreApplyDamage(ref DamageInfo dinfo, out bool absorbed) => absorbed = false;

        public void DeSpawn()
        {
            Map.mapPawns.AllPawnsSpawned.Remove(this as Pawn);
            Map = null;
        }
    }

    public class Pawn : Thing
    {
        public string Name;
        public Gender gender;
        public Pawn_GeneTracker genes;
        public Pawn_AgeTracker ageTracker;
        public Pawn_HealthTracker health;
        public List<WorkTypeDef> storyDisabledWorkTypes = new List<WorkTypeDef>();

        public Pawn()
        {
            genes = new Pawn_GeneTracker(this);
            ageTracker = new Pawn_AgeTracker(this);
            health = new Pawn_HealthTracker(this);
        }

        public Pawn_DrawTracker Drawer { get; } = new Pawn_DrawTracker();
        public string NameShortColored => Name;
        public bool Dead => health.Dead;
        public bool Downed => health.Downed;
        public bool IsColonist { get; set; }
        public bool IsFreeColonist => IsColonist;
        public bool InMentalState { get; set; }

        public DevelopmentalStage DevelopmentalStage => ageTracker.CurLifeStage.developmentalStage;

        /// <summary>
        /// Only the life stage counts here, while the game's Sterile also checks the pawn's
        /// hediffs, such as sterilization.
        /// </summary>
        public bool Sterile() => !ageTracker.Adult;

        /// <summary>
        /// Builds a new list on each call and ignores permanentOnly, so removals from a returned
        /// list don't carry over to the next call. The game caches this list per pawn.
        /// </summary>
        public List<WorkTypeDef> GetDisabledWorkTypes(bool permanentOnly = false)
            => DefDatabase<WorkTypeDef>.AllDefs
                .Where(w => PawnUtility.IsWorkTypeDisabledByAge(this, w, out _) || storyDisabledWorkTypes.Contains(w))
                .ToList();

        public override void PreApplyDamage(ref DamageInfo dinfo, out bool absorbed)
            => base.PreApplyDamage(ref dinfo, out absorbed);
    }

    public class Pawn_AgeTracker
    {
        private Pawn pawn;
        private long ageBiologicalTicksInt;

        public Pawn_AgeTracker(Pawn newPawn) => pawn = newPawn;

        public long AgeBiologicalTicks
        {
            get => ageBiologicalTicksInt;
            set => ageBiologicalTicksInt = value;
        }

        public float AgeBiologicalYearsFloat => (float)ageBiologicalTicksInt / GenDate.TicksPerYear;
        public int AgeBiologicalYears => (int)(ageBiologicalTicksInt / GenDate.TicksPerYear);

        /// <summary>The last of the race's life stages whose age the pawn has reached.</summary>
        public LifeStageDef CurLifeStage
            => pawn.def?.race?.lifeStageAges.LastOrDefault(a => a.minAge <= AgeBiologicalYearsFloat)?.def;

        public bool Adult => CurLifeStage?.developmentalStage == DevelopmentalStage.Adult;
    }

    public class Gene : IExposable
    {
        public GeneDef def;
        public Pawn pawn;
        public Gene overriddenByGene;

        public virtual bool Active => overriddenByGene == null;
        public string LabelCap => def.LabelCap;

        public virtual void PostAdd() { }
        public virtual void PostRemove() { }
        public virtual void TickInterval(int delta) { }
        public virtual void ExposeData() { }
    }

    public class Pawn_GeneTracker
    {
        private Pawn pawn;
        private List<Gene> genes = new List<Gene>();

        public Pawn_GeneTracker(Pawn newPawn) => pawn = newPawn;

        public List<Gene> GenesListForReading => genes;

        public Gene GetGene(GeneDef geneDef) => genes.FirstOrDefault(g => g.def == geneDef);

        /// <summary>
        /// Keeps one list and never sets overriddenByGene, while the game's tracker takes a
        /// xenogene flag, keeps endogenes and xenogenes apart and recomputes overrides.
        /// </summary>
        public Gene AddGene(GeneDef geneDef)
        {
            var gene = (Gene)Activator.CreateInstance(geneDef.geneClass);
            gene.def = geneDef;
            gene.pawn = pawn;
            genes.Add(gene);
            gene.PostAdd();
            return gene;
        }

        public void RemoveGene(Gene gene)
        {
            genes.Remove(gene);
            gene.PostRemove();
        }
    }

    public class Hediff
    {
        public HediffDef def;
        public Pawn pawn;
        public float Severity;

        public virtual string TipStringExtra => null;
    }

    public class HediffSet
    {
        public Pawn pawn;
        public List<Hediff> hediffs = new List<Hediff>();

        public HediffSet(Pawn newPawn) => pawn = newPawn;

        public bool HasHediff(HediffDef def) => hediffs.Any(h => h.def == def);

        public Hediff GetFirstHediffOfDef(HediffDef def) => hediffs.FirstOrDefault(h => h.def == def);
    }

    public class Pawn_HealthTracker
    {
        private Pawn pawn;
        public HediffSet hediffSet;

        public Pawn_HealthTracker(Pawn pawn)
        {
            this.pawn = pawn;
            hediffSet = new HediffSet(pawn);
        }

        public bool Dead { get; private set; }
        public bool Downed { get; set; }

        /// <summary>
        /// A hediff of a def already present is added alongside it and never merged, as the game
        /// may do. A lethal severity only sets Dead and runs no death handling.
        /// </summary>
        public Hediff AddHediff(HediffDef def)
        {
            var hediff = (Hediff)Activator.CreateInstance(def.hediffClass);
            hediff.def = def;
            hediff.pawn = pawn;
            hediff.Severity = def.initialSeverity;
            hediffSet.hediffs.Add(hediff);
            if (ShouldBeDead()) Dead = true;
            return hediff;
        }

        /// <summary>
        /// Only drops the hediff, while the game's RemoveHediff also calls the hediff's
        /// PostRemoved.
        /// </summary>
        public void RemoveHediff(Hediff hediff) => hediffSet.hediffs.Remove(hediff);

        private bool ShouldBeDead()
            => hediffSet.hediffs.Any(h => h.def.lethalSeverity > 0f && h.Severity >= h.def.lethalSeverity);
    }

    public class Pawn_DrawTracker
    {
        public PawnRenderer renderer = new PawnRenderer();
    }

    public class PawnRenderer
    {
        public void SetAllGraphicsDirty() { }
    }

    public struct DamageInfo
    {
        public DamageInfo(DamageDef def, float amount)
        {
            Def = def;
            Amount = amount;
        }

        public DamageDef Def { get; }
        public float Amount { get; }
    }

    public class DamageWorker
    {
        public class DamageResult
        {
            public float totalDamageDealt;
        }
    }

    public enum ToStringStyle { FloatTwo, PercentZero }

    public enum ToStringNumberSense { Absolute, Offset, Factor }

    public static class GenText
    {
        public static bool NullOrEmpty(this string str) => string.IsNullOrEmpty(str);

        public static string CapitalizeFirst(this string str)
            => str.NullOrEmpty() ? str : char.ToUpperInvariant(str[0]) + str.Substring(1);

        public static string ToStringPercent(this float f) => (f * 100f).ToString("F0", CultureInfo.InvariantCulture) + "%";

        public static string ToStringByStyle(this float f, ToStringStyle style, ToStringNumberSense numberSense = ToStringNumberSense.Absolute)
        {
            string text = style == ToStringStyle.PercentZero ? f.ToStringPercent() : f.ToString("0.##", CultureInfo.InvariantCulture);
            if (numberSense == ToStringNumberSense.Factor) return "x" + text;
            return numberSense == ToStringNumberSense.Offset && f >= 0f ? "+" + text : text;
        }

        public static string Colorize(this string str, Color color)
            => $"<color=#{(int)(color.r * 255):X2}{(int)(color.g * 255):X2}{(int)(color.b * 255):X2}>{str}</color>";
    }

    public static class Gen
    {
        public static bool IsHashIntervalTick(this Thing t, int interval, int delta)
            => (Find.TickManager.TicksGame + t.thingIDNumber) % interval < delta;
    }
}

namespace RimWorld
{
    using Verse;

    public static class GenDate
    {
        public const int TicksPerHour = 2500;
        public const int TicksPerYear = 3600000;
    }

    public class Apparel : Thing
    {
        /// <summary>
        /// Checks only the developmental stage and ignores ignoreGender, while the game's
        /// PawnCanWear also applies the apparel's gender rule.
        /// </summary>
        public bool PawnCanWear(Pawn pawn, bool ignoreGender = false)
            => def.apparel.developmentalStageFilter.Has(pawn.DevelopmentalStage);

        public bool RenderAsPack() => def.apparel.renderAsPack;
    }
}
