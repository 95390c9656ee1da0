/*
 * Two more patches for pawns that pass HasEitherGene. One counters life-stage stat modifiers on
 * the unfinalized stat value, and the other removes age-based entries from the list of disabled
 * work types. The stat math is the same as in the life-stage explanation patch, so the breakdown
 * and the value agree.
 */
using HarmonyLib;
using RimWorld;
using Verse;
using System;
using System.Collections.Generic;

namespace ArchiteEternalYouth
{
    // ============================================================
    // 统计属性全局最终防线 (Stat Post-Finalization Buffer)
    // 解决部分自定义代码绕过 GetOffsetsAndFactorsExplanation 钩子的问题
    // ============================================================
    [HarmonyPatch(typeof(StatWorker), "GetValueUnfinalized")]
    public static class Patch_StatWorker_GetValueUnfinalized
    {
        public static void Postfix(StatRequest req, ref float __result, StatDef ___stat)
        {
            if (req.HasThing && req.Thing is Pawn pawn)
            {
                if (EternalYouth_GeneDefOf.HasEitherGene(pawn))
                {
                    // Without a life stage there is nothing to counter.
                    if (pawn.ageTracker == null || pawn.ageTracker.CurLifeStage == null) return;

                    LifeStageDef stage = pawn.ageTracker.CurLifeStage;
                    
                    // 补偿年龄倍数因子
                    float factor = StatUtility.GetStatFactorFromList(stage.statFactors, ___stat);
                    // A stage factor f nets to 1/f. With f = 0.5 and a base of 10, the game gives
                    // 5, and dividing by 0.25 gives 20. A stat with no stage factor gets 1 and is
                    // unchanged.
                    __result = __result / (factor * factor);

                    // 补偿年龄偏移偏置
                    float offset = StatUtility.GetStatOffsetFromList(stage.statOffsets, ___stat);
                    // 直接摘掉 -2*offset
                    __result = __result - 2 * offset;
                }
            }
        }
    }

    // ============================================================
    // 工作强度禁区强制解除 (Disabled Work Types Override)
    // 移除因年龄而被禁用的工作类型
    // ============================================================
    [HarmonyPatch(typeof(Pawn), nameof(Pawn.GetDisabledWorkTypes))]
    public static class Patch_Pawn_GetDisabledWorkTypes
    {
        public static void Postfix(Pawn __instance, List<WorkTypeDef> __result)
        {
            if (__result != null && EternalYouth_GeneDefOf.HasEitherGene(__instance))
            {
                // Walks backward so RemoveAt doesn't shift entries not yet visited.
                for (int i = __result.Count - 1; i >= 0; i--)
                {
                    WorkTypeDef workDef = __result[i];
                    // Only work types that IsWorkTypeDisabledByAge flags are removed; types
                    // disabled for other reasons stay in the list.
                    if (PawnUtility.IsWorkTypeDisabledByAge(__instance, workDef, out _))
                    {
                        __result.RemoveAt(i);
                    }
                }
            }
        }
    }
}
