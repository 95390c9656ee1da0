/*
 * Harmony patches that let pawns with the gene pass developmental-stage checks inside a clothing
 * scope, and that counter age effects on stats. The life-stage modifiers and the StatPart_Age and
 * StatPart_AgeOffset parts are read back and countered. A factor f is followed by a division by
 * f·f, and an offset o is followed by a subtraction of 2·o, so the net result is the inverse of
 * the age effect. Two explanation patches recompute the same numbers, so the stat breakdown lists
 * an entry under the gene's label that matches the change applied.
 */
using RimWorld;
using Verse;
using HarmonyLib;
using System.Reflection;
using System.Linq;
using System.Text;
using System;

namespace ArchiteEternalYouth
{
    // ============================================================
    // 服装作用域：放宽发育阶段检查（使用作用域栈）
    // ============================================================

    // 在服装作用域内，将发育阶段同时视为 Child 与 Adult
    [HarmonyPatch(typeof(Pawn), nameof(Pawn.DevelopmentalStage), MethodType.Getter)]
    public static class Patch_DevelopmentalStage_Liar
    {
        /// <summary>
        /// Applies only to pawns that pass HasEitherGene and only while ClothingScope.active is
        /// set; otherwise the game's own stage is returned.
        /// </summary>
        public static void Postfix(Pawn __instance, ref DevelopmentalStage __result)
        {
            if (EternalYouth_GeneDefOf.HasEitherGene(__instance))
            {
                if (ClothingScope.active)
                {
                    // Both flags are set at once, so a later test for either Child or Adult finds
                    // a match.
                    __result = DevelopmentalStage.Child | DevelopmentalStage.Adult;
                }
            }
        }
    }

    // 拦截位掩码判定，屏蔽服装作用域下的一切约束
    [HarmonyPatch(typeof(DevelopmentalStageExtensions), nameof(DevelopmentalStageExtensions.Has))]
    public static class Patch_DevelopmentalStageExtensions_Has
    {
        /// <summary>
        /// Inside a clothing scope the check becomes a plain bit overlap, and the original is
        /// skipped. Querying Child|Adult with Adult gives a nonzero AND, so the result is true.
        /// Outside the scope the original runs.
        /// </summary>
        public static bool Prefix(DevelopmentalStage developmentalStage, DevelopmentalStage query, ref bool __result)
        {
            if (ClothingScope.active)
            {
                __result = (developmentalStage & query) != 0;
                return false;
            }
            return true;
        }
    }

    // ============================================================
    // 属性缩放补偿与统计面板说明
    // ============================================================

    public static class GeneUtility
    {
        /// <summary>
        /// 共享判定源。判断 pawn 是否具有活跃的永生基因，婴儿阶段不计。
        /// 确保数值补偿与 StatWorker 说明面板标签保持同步。
        /// </summary>
        public static Gene GetActiveEternalYouthGene(Pawn pawn)
        {
            // Unlike HasEitherGene, this checks Gene.Active and the baby stage and has no age-tick
            // threshold. When both genes are active, the male gene is returned.
            if (pawn?.genes == null) return null;

            LifeStageDef curStage = pawn.ageTracker?.CurLifeStage;
            if (curStage?.developmentalStage == DevelopmentalStage.Baby)
            {
                return null;
            }

            Gene m = pawn.genes.GetGene(EternalYouth_GeneDefOf.EternalYouth_Archon_Male);
            if (m != null && m.Active) return m;

            Gene f = pawn.genes.GetGene(EternalYouth_GeneDefOf.EternalYouth_Archon_Female);
            if (f != null && f.Active) return f;

            return null;
        }
    }

    // 注入 StatWorker 详细面板说明（生命阶段补偿）
    [HarmonyPatch(typeof(StatWorker), nameof(StatWorker.GetOffsetsAndFactorsExplanation))]
    public static class Patch_StatWorker_GetExplanation
    {
        /// <summary>
        /// ___stat is the worker's private stat field, injected by Harmony. A line is added only
        /// when the pawn's current life stage has a factor or offset for this stat.
        /// </summary>
        public static void Postfix(StatWorker __instance, StatRequest req, StringBuilder sb, StatDef ___stat)
        {
            if (req.HasThing && req.Thing is Pawn pawn)
            {
                Gene activeGene = GeneUtility.GetActiveEternalYouthGene(pawn);
                if (activeGene == null) return;

                float stageFactor = 1.0f;
                float stageOffset = 0f;
                bool hasStageModifiers = false;

                if (pawn.ageTracker?.CurLifeStage != null)
                {
                    float sf = StatUtility.GetStatFactorFromList(pawn.ageTracker.CurLifeStage.statFactors, ___stat);
                    // Any factor other than exactly 1 counts as a modifier.
                    if (Math.Abs(sf - 1.0f) > 0f)
                    {
                        stageFactor *= sf;
                        hasStageModifiers = true;
                    }

                    float so = StatUtility.GetStatOffsetFromList(pawn.ageTracker.CurLifeStage.statOffsets, ___stat);
                    if (Math.Abs(so) > 0f)
                    {
                        stageOffset += so;
                        hasStageModifiers = true;
                    }
                }

                if (hasStageModifiers)
                {
                    string genesLabel = "StatsReport_Genes".Translate();
                    // The genes header is added only if the text doesn't already contain it, so it
                    // never appears twice.
                    if (!sb.ToString().Contains(genesLabel))
                    {
                        sb.AppendLine(genesLabel);
                    }

                    if (Math.Abs(stageFactor - 1.0f) > 0f)
                    {
                        // Shows the correction applied after the stage factor. For f = 0.8 this
                        // gives 1/0.64 = 1.5625, shown as 156%; together with the 0.8 already
                        // listed, the net effect is 1.25.
                        float invS = 1f / (stageFactor * stageFactor);
                        sb.AppendLine("    " + activeGene.LabelCap + ": " + invS.ToStringByStyle(ToStringStyle.PercentZero, ToStringNumberSense.Factor));
                    }
                    if (Math.Abs(stageOffset) > 0f)
                    {
                        // An offset o is shown as -2o. For o = 0.1 the line reads -0.2, and the
                        // net effect together with the stage entry is -0.1.
                        float invO = -2f * stageOffset;
                        sb.AppendLine("    " + activeGene.LabelCap + ": " + invO.ToStringByStyle(___stat.toStringStyle, ToStringNumberSense.Offset));
                    }
                }
            }
        }
    }

    // 在附加说明中为年龄 StatPart 独立加入永生条目
    [HarmonyPatch(typeof(StatWorker), nameof(StatWorker.GetAdditionalOffsetsAndFactorsExplanation))]
    public static class Patch_StatWorker_GetAdditionalExplanation
    {
        /// <summary>
        /// Reflection handles for the private age methods, resolved once. Each call passes the pawn
        /// as its only argument.
        /// </summary>
        private static readonly MethodInfo m_AgeMultiplier = AccessTools.Method(typeof(StatPart_Age), "AgeMultiplier");
        private static readonly MethodInfo m_AgeOffset = AccessTools.Method(typeof(StatPart_AgeOffset), "AgeOffset");

        public static void Postfix(StatWorker __instance, StatRequest req, StringBuilder sb, StatDef ___stat)
        {
            if (req.HasThing && req.Thing is Pawn pawn)
            {
                Gene activeGene = GeneUtility.GetActiveEternalYouthGene(pawn);
                if (activeGene == null) return;

                // A stat without parts has no age parts to explain.
                if (___stat.parts == null) return;

                float ageFactor = 1.0f;
                float ageOffset = 0f;
                bool hasAgeParts = false;

                // Several age parts combine: factors multiply and offsets add. Two StatPart_Age
                // parts at 0.9 and 0.8 give 0.72.
                foreach (StatPart part in ___stat.parts)
                {
                    if (part is StatPart_Age sa)
                    {
                        float af = (float)m_AgeMultiplier.Invoke(sa, new object[] { pawn });
                        if (Math.Abs(af - 1.0f) > 0f)
                        {
                            ageFactor *= af;
                            hasAgeParts = true;
                        }
                    }
                    else if (part is StatPart_AgeOffset sao)
                    {
                        float ao = (float)m_AgeOffset.Invoke(sao, new object[] { pawn });
                        if (Math.Abs(ao) > 0f)
                        {
                            ageOffset += ao;
                            hasAgeParts = true;
                        }
                    }
                }

                if (hasAgeParts)
                {
                    if (Math.Abs(ageFactor - 1.0f) > 0f)
                    {
                        float invF = 1f / (ageFactor * ageFactor);
                        // Unlike the life-stage entry, these lines have no indent and no genes
                        // header.
                        sb.AppendLine(activeGene.LabelCap + ": " + invF.ToStringByStyle(ToStringStyle.PercentZero, ToStringNumberSense.Factor));
                    }
                    if (Math.Abs(ageOffset) > 0f)
                    {
                        float invO = -2f * ageOffset;
                        sb.AppendLine(activeGene.LabelCap + ": " + invO.ToStringByStyle(___stat.toStringStyle, ToStringNumberSense.Offset));
                    }
                }
            }
        }
    }

    // 在年龄 StatPart 的变换中反向补偿年龄影响
    [HarmonyPatch(typeof(StatPart_Age), "TransformValue")]
    public static class Patch_StatPart_Age_TransformValue
    {
        /// <summary>
        /// StatPart_Age multiplies val by m before this runs, so val·m/(m·m) leaves val/m. For m =
        /// 0.5, a value of 10 becomes 5 and then 20.
        /// </summary>
        public static void Postfix(StatPart_Age __instance, StatRequest req, ref float val)
        {
            if (req.HasThing && req.Thing is Pawn pawn && EternalYouth_GeneDefOf.HasEitherGene(pawn))
            {
                float multiplier = (float)AccessTools.Method(typeof(StatPart_Age), "AgeMultiplier").Invoke(__instance, new object[] { pawn });
                val = val / (multiplier * multiplier);
            }
        }
    }

    [HarmonyPatch(typeof(StatPart_AgeOffset), "TransformValue")]
    public static class Patch_StatPart_AgeOffset_TransformValue
    {
        public static void Postfix(StatPart_AgeOffset __instance, StatRequest req, ref float val)
        {
            if (req.HasThing && req.Thing is Pawn pawn && EternalYouth_GeneDefOf.HasEitherGene(pawn))
            {
                float offset = (float)AccessTools.Method(typeof(StatPart_AgeOffset), "AgeOffset").Invoke(__instance, new object[] { pawn });
                // The part has already added its offset o, so subtracting 2o leaves val minus o.
                // For o = 0.2 on 1.0, the value becomes 1.2 and then 0.8.
                val = val - 2f * offset;
            }
        }
    }
}
