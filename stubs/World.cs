/*
 * Stands in for the game: maps on a small grid, spawning, world pawns, letters, quests, work,
 * reproduction, psychic effects and romance, as far as src/ calls them. Effecters and sound are
 * not rebuilt: their members do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;
using Verse;

namespace Verse
{
    /// <summary>
    /// Stub types the tests drive. Spawning places a pawn on a Map by setting its position and map
    /// and adding it to mapPawns. CellFinder chooses among free cells around a root. WorldPawns
    /// records a situation for each pawn. The reproduction, psychic and romance checks reduce to
    /// sex and sterility, psychic sensitivity above zero, and adulthood, so the tests can see any
    /// change in those inputs through these results.
    /// </summary>
    public struct AcceptanceReport
    {
        private AcceptanceReport(bool accepted, string reason)
        {
            Accepted = accepted;
            Reason = reason;
        }

        public bool Accepted { get; }
        public string Reason { get; }

        public static AcceptanceReport WasAccepted => true;

        public static implicit operator AcceptanceReport(bool value) => new AcceptanceReport(value, null);
        public static implicit operator AcceptanceReport(string reason) => new AcceptanceReport(false, reason);
        public static implicit operator bool(AcceptanceReport report) => report.Accepted;
    }

    public class Gizmo { }

    public class FloatMenuOption { }

    public static class ModsConfig
    {
        public static bool RoyaltyActive { get; set; }
    }

    public struct IntVec3
    {
        public int x;
        public int y;
        public int z;

        public IntVec3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public bool InBounds(Map map) => x >= 0 && z >= 0 && x < map.Size.x && z < map.Size.z;
    }

    public struct TargetInfo
    {
        public TargetInfo(IntVec3 cell, Map map)
        {
            Cell = cell;
            Map = map;
        }

        public IntVec3 Cell { get; }
        public Map Map { get; }

        public static TargetInfo Invalid => default;
    }

    public class Map
    {
        public IntVec3 Size;
        public bool IsPlayerHome;
        public MapParent Parent = new MapParent();
        public MapPawns mapPawns = new MapPawns();

        public IntVec3 Center => new IntVec3(Size.x / 2, 0, Size.z / 2);
    }

    public class MapPawns
    {
        public List<Pawn> AllPawnsSpawned = new List<Pawn>();
    }

    public static class GenGrid
    {
        /// <summary>
        /// In this stub, any in-bounds cell counts as walkable, while the game also consults the
        /// map's path grid.
        /// </summary>
        public static bool Walkable(this IntVec3 c, Map map) => c.InBounds(map);
    }

    public static class CellFinder
    {
        private static readonly System.Random random = new System.Random();

        /// <summary>A random free cell within the radius of root that passes the validator.</summary>
        public static bool TryFindRandomSpawnCellForPawnNear(IntVec3 root, Map map, out IntVec3 result, int firstTryWithRadius = 4, Predicate<IntVec3> extraCellValidator = null)
        {
            var cells = new List<IntVec3>();
            for (int dx = -firstTryWithRadius; dx <= firstTryWithRadius; dx++)
            {
                for (int dz = -firstTryWithRadius; dz <= firstTryWithRadius; dz++)
                {
                    var c = new IntVec3(root.x + dx, 0, root.z + dz);
                    if (c.InBounds(map) && (extraCellValidator == null || extraCellValidator(c))
                        && !map.mapPawns.AllPawnsSpawned.Any(p => p.Position.Equals(c)))
                        cells.Add(c);
                }
            }
            result = cells.Count > 0 ? cells[random.Next(cells.Count)] : root;
            return cells.Count > 0;
        }
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing newThing, IntVec3 loc, Map map)
        {
            newThing.Position = loc;
            newThing.Map = map;
            if (newThing is Pawn pawn) map.mapPawns.AllPawnsSpawned.Add(pawn);
            return newThing;
        }
    }

    public class Effecter
    {
        public void Trigger(TargetInfo A, TargetInfo B) { }
    }

    public class Letter
    {
        public string Label;
        public string Text;
        public LetterDef def;
        public Thing lookTarget;
    }

    public class LetterStack
    {
        private readonly List<Letter> letters = new List<Letter>();

        public List<Letter> LettersListForReading => letters;

        public void ReceiveLetter(string label, string text, LetterDef textLetterDef, Thing lookTarget = null)
            => letters.Add(new Letter { Label = label, Text = text, def = textLetterDef, lookTarget = lookTarget });
    }
}

namespace Verse.Sound
{
    public static class SoundStarter
    {
        public static void PlayOneShot(this SoundDef soundDef, TargetInfo info) { }
    }
}

namespace RimWorld.Planet
{
    public class MapParent
    {
        public string Label { get; set; }
    }

    public enum WorldPawnSituation { None, Free, Captured, Dead }

    public class WorldPawns
    {
        private readonly Dictionary<Pawn, WorldPawnSituation> pawns = new Dictionary<Pawn, WorldPawnSituation>();

        /// <summary>Despawns the pawn and keeps it, dead or free.</summary>
        public void PassToWorld(Pawn pawn)
        {
            if (pawn.Spawned) pawn.DeSpawn();
            pawns[pawn] = pawn.Dead ? WorldPawnSituation.Dead : WorldPawnSituation.Free;
        }

        public WorldPawnSituation GetSituation(Pawn p) => pawns.TryGetValue(p, out var situation) ? situation : WorldPawnSituation.None;

        public bool Contains(Pawn p) => pawns.ContainsKey(p);

        public void RemovePawn(Pawn p) => pawns.Remove(p);
    }
}

namespace RimWorld
{
    public static class QuestUtility
    {
        public static readonly HashSet<Pawn> reservedPawns = new HashSet<Pawn>();

        public static bool IsReservedByQuestOrQuestBeingGenerated(this Pawn pawn) => reservedPawns.Contains(pawn);
    }

    public static class PawnUtility
    {
        public static bool IsWorkTypeDisabledByAge(Pawn pawn, WorkTypeDef workType, out int minAgeRequired)
        {
            minAgeRequired = workType.minAge;
            return pawn.ageTracker.AgeBiologicalYears < minAgeRequired;
        }
    }

    public static class EquipmentUtility
    {
        public static bool CanEquip(Thing thing, Pawn pawn, out string cantReason, bool checkBonded = true)
        {
            cantReason = null;
            if (thing is Apparel apparel && !apparel.PawnCanWear(pawn))
            {
                cantReason = "Not made for this developmental stage";
                return false;
            }
            return true;
        }
    }

    public static class PregnancyUtility
    {
        public static AcceptanceReport CanEverProduceChild(Pawn first, Pawn second)
        {
            if (first.Sterile() || second.Sterile()) return "Sterile";
            return first.gender != second.gender ? AcceptanceReport.WasAccepted : "Same sex";
        }

        public static float PregnancyChanceForPawn(Pawn pawn) => pawn.Sterile() ? 0f : 1f;

        /// <summary>Accepts a pawn of the given sex that is not sterile.</summary>
        internal static AcceptanceReport FertileOfSex(Thing thing, Gender sex)
        {
            if (!(thing is Pawn pawn) || pawn.gender != sex) return "Wrong sex";
            return pawn.Sterile() ? "Sterile" : AcceptanceReport.WasAccepted;
        }
    }

    public class Recipe_Surgery
    {
        public bool AvailableOnNow(Thing thing) => true;
    }

    public class Recipe_ExtractOvum : Recipe_Surgery
    {
        public AcceptanceReport AvailableReport(Thing thing) => PregnancyUtility.FertileOfSex(thing, Gender.Female);
    }

    public class Recipe_ImplantEmbryo : Recipe_Surgery
    {
        public bool CompletableEver(Pawn surgeryTarget) => !surgeryTarget.Sterile();
    }

    public class HumanOvum : Thing
    {
        public AcceptanceReport CanFertilizeReport(Pawn pawn) => PregnancyUtility.FertileOfSex(pawn, Gender.Male);

        public IEnumerable<Gizmo> GetGizmos() => Enumerable.Empty<Gizmo>();

        public IEnumerable<FloatMenuOption> GetFloatMenuOptions(Pawn selPawn) => Enumerable.Empty<FloatMenuOption>();
    }

    public class HumanEmbryo : Thing
    {
        public AcceptanceReport CanImplantReport(Pawn pawn) => PregnancyUtility.FertileOfSex(pawn, Gender.Female);

        public IEnumerable<Gizmo> GetGizmos() => Enumerable.Empty<Gizmo>();
    }

    public class Thought
    {
        public Pawn pawn;
        public ThoughtDef def;

        public float MoodOffset()
        {
            float offset = def.baseMoodEffect;
            if (def.effectMultiplyingStat != null) offset *= pawn.GetStatValue(def.effectMultiplyingStat);
            return offset;
        }
    }

    public class Thought_PsychicHarmonizer : Thought { }

    public class ThoughtWorker_PsychicDrone
    {
        public bool CurrentState(Pawn p) => CurrentStateInternal(p);

        /// <summary>The drone reaches a pawn that has any psychic sensitivity.</summary>
        private bool CurrentStateInternal(Pawn p) => p.GetStatValue(StatDefOf.PsychicSensitivity) > 0f;
    }

    public class Verb_CastTargetEffectLances
    {
        public bool ValidateTarget(Thing target, bool showMessages = true)
            => target is Pawn pawn && pawn.GetStatValue(StatDefOf.PsychicSensitivity) > 0f;

        /// <summary>Drawing is not rebuilt; the target's validity is what it would show.</summary>
        public void OnGUI(Thing target) => ValidateTarget(target, false);
    }

    public class CompAbilityEffect_GiveHediffPsychic
    {
        public HediffDef hediffDef;

        public void Apply(Pawn target)
        {
            if (!TryResist(target)) target.health.AddHediff(hediffDef);
        }

        private bool TryResist(Pawn pawn) => pawn.GetStatValue(StatDefOf.PsychicSensitivity) <= 0f;
    }

    public class CompAbilityEffect_GiveMentalState
    {
        public void Apply(Pawn target)
        {
            if (target.GetStatValue(StatDefOf.PsychicSensitivity) > 0f) target.InMentalState = true;
        }
    }

    public static class SocialCardUtility
    {
        private static bool CanDrawTryRomance(Pawn pawn) => pawn.ageTracker.Adult && pawn.Spawned && pawn.IsFreeColonist;
    }

    public static class RelationsUtility
    {
        public static AcceptanceReport RomanceEligible(Pawn pawn, bool initiator, bool forOpinionExplanation)
            => pawn.ageTracker.Adult ? AcceptanceReport.WasAccepted : "Too young";

        public static AcceptanceReport RomanceEligiblePair(Pawn initiator, Pawn target, bool forOpinionExplanation)
            => initiator.ageTracker.Adult && target.ageTracker.Adult ? AcceptanceReport.WasAccepted : "Too young";
    }
}

namespace UnityEngine
{
    /// <summary>
    /// This stub has no alpha channel, unlike UnityEngine.Color, so cyan here is (0, 1, 1) where
    /// Unity gives (0, 1, 1, 1).
    /// </summary>
    public struct Color
    {
        public float r;
        public float g;
        public float b;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }

        public static Color cyan => new Color(0f, 1f, 1f);
    }
}
