/*
 * Holds the gene and info-condition definitions, which the game's DefOf loader fills by matching
 * field names. It also holds the shared gate test that almost every patch calls before changing a
 * pawn. That test reads the pawn's biological age ticks from a private field through a reflection
 * handle that is looked up once and cached.
 */
using RimWorld;
using Verse;
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection;

namespace ArchiteEternalYouth
{
    [DefOf]
    public static class EternalYouth_GeneDefOf
    {
        public static GeneDef EternalYouth_Archon_Male;
        public static GeneDef EternalYouth_Archon_Female;
        public static HediffDef EternalYouth_Archon_MaleHediff;
        public static HediffDef EternalYouth_Archon_FemaleHediff;

        // 缓存反射 FieldInfo
        private static readonly FieldInfo f_ageTicks = AccessTools.Field(typeof(Pawn_AgeTracker), "ageBiologicalTicksInt");

        static EternalYouth_GeneDefOf()
        {
            DefOfHelper.EnsureInitializedInCtor(typeof(EternalYouth_GeneDefOf));
        }

        // 事实基础：所有血统担保加成的唯一来源（年龄时钟也必须附属于此要件）
        public static bool HasEitherGene(Pawn pawn)
        {
            // A null pawn, or one without a gene tracker or age tracker, never qualifies.
            if (pawn?.genes == null || pawn.ageTracker == null) return false;

            bool geneActive = false;
            List<Gene> genes = pawn.genes.GenesListForReading;
            for (int i = 0; i < genes.Count; i++)
            {
                Gene g = genes[i];
                // A gene counts only while no other gene overrides it, and the first match ends
                // the loop.
                if ((g.def == EternalYouth_Archon_Male || g.def == EternalYouth_Archon_Female)
                    && g.overriddenByGene == null)
                {
                    geneActive = true;
                    break;
                }
            }
            if (!geneActive) return false;

            // A pawn whose biological age ticks are below this fixed threshold fails even when it
            // carries an active gene.
            if ((long)f_ageTicks.GetValue(pawn.ageTracker) < 10800000L) return false;

            return true;
        }
    }
}
