/*
 * Covers the gene's lifecycle. At startup the gene and hediff classes must be bound, and every
 * Harmony Prefix and Postfix the mod declares must be applied under its id. Adding the gene to an
 * older pawn sets its age to 13, forces the gene's sex and adds its hediff once, and removing the
 * gene removes the hediff. A baby is changed only once grown, and after a save and load the gene
 * does not clamp again. The carrier check has an exact tick threshold.
 */
using System;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using Verse;
using Xunit;
using static ArchiteEternalYouth.EternalYouth_GeneDefOf;

namespace ArchiteEternalYouth.Tests
{
    public class GeneTests
    {
        [Fact]
        public void Start_binds_the_defs_applies_every_patch_under_one_id_and_logs()
        {
            Assert.Equal(typeof(Gene_EternalYouth_Male), EternalYouth_Archon_Male.geneClass);
            Assert.Equal(typeof(Gene_EternalYouth_Female), EternalYouth_Archon_Female.geneClass);
            Assert.Equal(typeof(Hediff_EternalYouthInfo), EternalYouth_Archon_MaleHediff.hediffClass);
            Assert.Equal(typeof(Hediff_EternalYouthInfo), EternalYouth_Archon_FemaleHediff.hediffClass);

            // Gathers the public static Prefix and Postfix methods of every type in the mod
            // assembly marked with HarmonyPatch.
            var declared = typeof(EternalYouth_Initialization).Assembly.GetTypes()
                .Where(t => t.IsDefined(typeof(HarmonyPatch), false))
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .Where(m => m.Name == "Prefix" || m.Name == "Postfix");
            // Gathers every prefix and postfix Harmony has applied under the mod's owner id; the
            // set comparison ignores order and fails on an extra or a missing patch either way.
            var applied = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo)
                .SelectMany(info => info.Prefixes.Concat(info.Postfixes))
                .Where(p => p.owner == "com.archite.eternalyouth")
                .Select(p => p.PatchMethod);
            Assert.Equal(declared.ToHashSet(), applied.ToHashSet());
            Assert.Contains("[ArchiteEternalYouth] High-performance Harmony patches with full comments applied successfully.", Log.Messages);
        }

        [Fact]
        public void Gene_clamps_age_forces_sex_adds_the_condition_once_and_removes_it()
        {
            // A female aged 25 given the male gene must come out at age 13 and male.
            Pawn pawn = Game.MakePawn(25f, Gender.Female, EternalYouth_Archon_Male);

            Assert.Equal(13, pawn.ageTracker.AgeBiologicalYears);
            Assert.Equal(Gender.Male, pawn.gender);
            // A second copy of the same gene must not add a second hediff.
            Gene second = pawn.genes.AddGene(EternalYouth_Archon_Male);
            Assert.Single(pawn.health.hediffSet.hediffs, h => h.def == EternalYouth_Archon_MaleHediff);

            // Removing only the second copy already removes the hediff.
            pawn.genes.RemoveGene(second);
            Assert.False(pawn.health.hediffSet.HasHediff(EternalYouth_Archon_MaleHediff));
        }

        [Fact]
        public void Baby_waits_until_grown_and_the_saved_flag_stops_a_rerun_after_loading()
        {
            // At one year the female gene leaves the pawn's sex and health unchanged.
            Pawn pawn = Game.MakePawn(1f, Gender.Male, EternalYouth_Archon_Female);
            Gene gene = pawn.genes.GenesListForReading[0];
            Assert.Equal(Gender.Male, pawn.gender);
            Assert.Empty(pawn.health.hediffSet.hediffs);

            // The pawn is aged to 20 and one tick interval runs, so the gene clamps the age, sets
            // the sex and adds the hediff.
            pawn.ageTracker.AgeBiologicalTicks = 20 * GenDate.TicksPerYear;
            gene.TickInterval(2500);
            Assert.Equal(13, pawn.ageTracker.AgeBiologicalYears);
            Assert.Equal(Gender.Female, pawn.gender);
            Assert.True(pawn.health.hediffSet.HasHediff(EternalYouth_Archon_FemaleHediff));

            // Round-trips the gene's saved state into a fresh instance of the same gene class on
            // the same pawn.
            var saved = Scribe.Save(gene);
            var loaded = (Gene)Activator.CreateInstance(gene.def.geneClass);
            loaded.def = gene.def;
            loaded.pawn = pawn;
            Scribe.Load(loaded, saved);
            pawn.ageTracker.AgeBiologicalTicks = 20 * GenDate.TicksPerYear;
            // The same aging and tick now leave the age at 20, so the loaded state marks the
            // change as already done.
            loaded.TickInterval(2500);
            Assert.Equal(20, pawn.ageTracker.AgeBiologicalYears);
        }

        [Fact]
        public void Carrier_gate_needs_an_active_not_overridden_gene_and_the_age_threshold()
        {
            Pawn carrier = Game.MakePawn(2f, Gender.Male, EternalYouth_Archon_Male);
            // One tick under 10800000 fails and exactly 10800000 passes, so the threshold is
            // inclusive.
            carrier.ageTracker.AgeBiologicalTicks = 10800000L - 1;
            Assert.False(HasEitherGene(carrier));
            carrier.ageTracker.AgeBiologicalTicks = 10800000L;
            Assert.True(HasEitherGene(carrier));

            // An overridden gene no longer counts, and a pawn with no gene fails as well.
            carrier.genes.GenesListForReading[0].overriddenByGene = new Gene();
            Assert.False(HasEitherGene(carrier));
            Assert.False(HasEitherGene(Game.MakePawn(10f, Gender.Male)));
        }
    }
}
