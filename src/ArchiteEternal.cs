/*
 * Harmony prefix and postfix pairs bracket a set of vanilla checks with paired Enter and Leave
 * calls on ClothingScope, ReproductionScope or InteractionScope: apparel and equipment checks,
 * fertility and pregnancy checks, ovum and embryo reports and menus, and romance eligibility.
 * Sterile is overridden only while ReproductionScope.active is set. Other patches act directly on
 * pawns for which EternalYouth_GeneDefOf.HasEitherGene is true: they force surgery completability
 * and romance, cancel damage to downed carriers, veto ShouldBeDead, and move colonists passed to
 * the world back onto a home map with a letter. Every Enter in a prefix has exactly one Leave in
 * the postfix of the same patch, so the pairs must stay balanced. Hediff_EternalYouthInfo builds a
 * tooltip that inverts the age factors and offsets of each stat for non-adult carriers.
 */
using HarmonyLib;
using RimWorld;
using RimWorld.Planet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace ArchiteEternalYouth
{
    /// <summary>
    /// 工具类,负责对服饰类型进行安全性筛选,防止年龄变化引起的服装层级冲突。
    /// </summary>
    public static class ApparelSafetyUtility
    {
        /// <summary>
        /// 判断给定的 Thing 是否在年龄变化穿戴场景下完全安全。
        /// </summary>
        /// <param name="thing">要检测的 Thing。</param>
        /// <returns>如果安全(包括头部, 眼部, 背包, 或无服饰), 返回 true; 否则返回 false。</returns>
        public static bool IsSafeForCrossAge(Thing thing)
        {
            // 如果不是服装, 直接放行
            if (thing?.def?.apparel is null) return true;

            // 如果服装没有任何贴图 (纯数值/Buff衣服), 直接绕过贴图渲染,无影响
            if (thing.def.apparel.wornGraphicPath.NullOrEmpty()) return true;

            // 【核心拦截】 如果是头套或眼罩, 点名放行
            if (thing.def.apparel.LastLayer == ApparelLayerDefOf.Overhead || thing.def.apparel.LastLayer == ApparelLayerDefOf.EyeCover) return true;
            
            // 【兼容拦截】 如果Mod作者明确将其渲染为背包, 尊重作者意图并放行
            if (thing is Apparel apparel && apparel.RenderAsPack()) return true;

            // 如果以上所有检查都未通过, 说明它是身体服饰, 不安全
            return false;
        }
    }

    /// <summary>
    /// 服装检测入口(PawnCanWear)— 对安全服饰(头、眼、背包或无贴图)的穿戴判断进入 ClothingScope。
    /// </summary>
    [HarmonyPatch(typeof(Apparel), "PawnCanWear")]
    public static class Patch_Apparel_PawnCanWear
    {
        /// <summary>
        /// The safety test runs again in Postfix on the same instance, so Enter and Leave fire as a
        /// pair whenever both calls give the same answer. Body apparel enters no scope at all.
        /// </summary>
        public static void Prefix(Apparel __instance)
        {
            if (ApparelSafetyUtility.IsSafeForCrossAge(__instance))
            {
                ClothingScope.Enter();
            }
        }

        /// <summary>
        /// Repeats the Prefix test so that Leave is called only when Prefix called Enter.
        /// </summary>
        public static void Postfix(Apparel __instance)
        {
            if (ApparelSafetyUtility.IsSafeForCrossAge(__instance))
            {
                ClothingScope.Leave();
            }
        }
    }

    /// <summary>
    /// 装备可用性校验(EquipmentUtility.CanEquip)— 对安全服饰的装备判断进入 ClothingScope。
    /// </summary>
    [HarmonyPatch(typeof(EquipmentUtility), "CanEquip", new Type[] { typeof(Thing), typeof(Pawn), typeof(string), typeof(bool) },
    new ArgumentType[] { ArgumentType.Normal, ArgumentType.Normal, ArgumentType.Out, ArgumentType.Normal })]
    public static class Patch_EquipmentUtility_CanEquip
    {
        // Only the thing argument is bound. The Type and ArgumentType arrays in the attribute
        // select the overload whose third parameter is an out string.
        public static void Prefix(Thing thing)
        {
            if (ApparelSafetyUtility.IsSafeForCrossAge(thing))
            {
                ClothingScope.Enter();
            }
        }

        // Same pairing rule as for PawnCanWear: the same test decides both Enter and Leave.
        public static void Postfix(Thing thing)
        {
            if (ApparelSafetyUtility.IsSafeForCrossAge(thing))
            {
                ClothingScope.Leave();
            }
        }
    }

    /// <summary>
    /// 怀孕入口(PregnancyUtility.CanEverProduceChild)— 识别生育判定路径，通过 ReproductionScope 进入繁殖上下文并在方法结束时离开。
    /// </summary>
    [HarmonyPatch(typeof(PregnancyUtility), "CanEverProduceChild")]
    public static class Patch_PregnancyEntry
    {
        /// <summary>
        /// The scope is entered on every call, whatever pawns are being checked.
        /// </summary>
        public static void Prefix() => ReproductionScope.Enter();
        public static void Postfix() => ReproductionScope.Leave();
    }

    /// <summary>
    /// 手术检查入口(Recipe_ExtractOvum.AvailableReport / Recipe_Surgery.AvailableOnNow)— 在检查期间进入 ReproductionScope。
    /// </summary>
    [HarmonyPatch(typeof(Recipe_ExtractOvum), "AvailableReport")]
    public static class Patch_SurgeryEntry_Report
    {
        /// <summary>
        /// Brackets the ovum extraction availability report for every pawn.
        /// </summary>
        public static void Prefix() => ReproductionScope.Enter();
        public static void Postfix() => ReproductionScope.Leave();
    }

    /// <summary>
    /// The patch targets the base Recipe_Surgery method, so the scope opens for every call to it,
    /// regardless of the recipe.
    /// </summary>
    [HarmonyPatch(typeof(Recipe_Surgery), "AvailableOnNow")]
    public static class Patch_SurgeryEntry_OnNow
    {
        public static void Prefix() => ReproductionScope.Enter();
        public static void Postfix() => ReproductionScope.Leave();
    }

    /// <summary>
    /// 不育判定(Pawn.Sterile)— 在 ReproductionScope 范围内且 pawn 持有 Eternal 基因时，强制不育判定为 false。
    /// </summary>
    [HarmonyPatch(typeof(Pawn), "Sterile")]
    public static class Patch_Pawn_Sterile
    {
        /// <summary>
        /// Only a true result is flipped, only while ReproductionScope.active is set, and only for
        /// carriers. Any Sterile call outside the bracketed checks keeps its vanilla answer.
        /// </summary>
        public static void Postfix(Pawn __instance, ref bool __result)
        {
            if (ReproductionScope.active && __result && EternalYouth_GeneDefOf.HasEitherGene(__instance))
            {
                __result = false;
            }
        }
    }

    /// <summary>
    /// 统计求值(StatWorker.GetValue)— 计算 Fertility 统计时进入 ReproductionScope。
    /// </summary>
    [HarmonyPatch(typeof(StatWorker), "GetValue", new Type[] { typeof(StatRequest), typeof(bool) })]
    public static class Patch_StatWorker_ReproductionContext
    {
        // ___stat reads the worker's private stat field. __state starts false and is set only for
        // the stat whose defName is "Fertility", so Postfix leaves only when this Prefix entered.
        public static void Prefix(StatDef ___stat, ref bool __state)
        {
            if (___stat != null && ___stat.defName == "Fertility")
            {
                ReproductionScope.Enter();
                __state = true;
            }
        }

        // __state is false for every other stat, so their calls never touch the scope.
        public static void Postfix(bool __state)
        {
            if (__state)
            {
                ReproductionScope.Leave();
            }
        }
    }

    /// <summary>
    /// 统计数据界面的可见性(ShouldShowFor)— 判断 Fertility 统计是否显示时进入 ReproductionScope。
    /// </summary>
    [HarmonyPatch(typeof(StatWorker), "ShouldShowFor")]
    public static class Patch_StatWorker_ShouldShow
    {
        /// <summary>
        /// Uses the same Fertility-only bracketing as GetValue, applied here to whether the stat is
        /// shown.
        /// </summary>
        public static void Prefix(StatDef ___stat, ref bool __state)
        {
            if (___stat != null && ___stat.defName == "Fertility")
            {
                ReproductionScope.Enter();
                __state = true;
            }
        }

        public static void Postfix(bool __state)
        {
            if (__state)
            {
                ReproductionScope.Leave();
            }
        }
    }

    /// <summary>
    /// 统计部分的解释文本(StatPart_FertilityByGenderAge.ExplanationPart)— 在生成生育统计解释文本时进入 ReproductionScope 上下文。
    /// </summary>
    [HarmonyPatch(typeof(StatPart_FertilityByGenderAge), "ExplanationPart")]
    public static class Patch_StatPart_FertilityByGenderAge_Explanation
    {
        /// <summary>
        /// Entered on every explanation build, whichever pawn the stat request concerns.
        /// </summary>
        public static void Prefix() => ReproductionScope.Enter();
        public static void Postfix() => ReproductionScope.Leave();
    }

    /// <summary>
    /// 受精报告(HumanOvum.CanFertilizeReport)— 在生成受精报告时进入 ReproductionScope。
    /// </summary>
    [HarmonyPatch(typeof(HumanOvum), nameof(HumanOvum.CanFertilizeReport))]
    public static class Patch_HumanOvum_CanFertilizeReport
    {
        /// <summary>
        /// Brackets the fertilize report for every ovum.
        /// </summary>
        public static void Prefix() => ReproductionScope.Enter();
        public static void Postfix() => ReproductionScope.Leave();
    }

    /// <summary>
    /// 卵子的 Gizmo 与浮动菜单 — 在生成期间进入 ReproductionScope。
    /// </summary>
    [HarmonyPatch(typeof(HumanOvum), nameof(HumanOvum.GetGizmos))]
    public static class Patch_HumanOvum_GetGizmos
    {
        /// <summary>
        /// Brackets gizmo creation for the ovum.
        /// </summary>
        public static void Prefix() => ReproductionScope.Enter();
        public static void Postfix() => ReproductionScope.Leave();
    }

    [HarmonyPatch(typeof(HumanOvum), nameof(HumanOvum.GetFloatMenuOptions))]
    public static class Patch_HumanOvum_GetFloatMenuOptions
    {
        /// <summary>
        /// Brackets float menu creation for the ovum the same way.
        /// </summary>
        public static void Prefix() => ReproductionScope.Enter();
        public static void Postfix() => ReproductionScope.Leave();
    }

    /// <summary>
    /// 胚胎植入报告(HumanEmbryo.CanImplantReport)— 在生成报告时进入 ReproductionScope。
    /// </summary>
    [HarmonyPatch(typeof(HumanEmbryo), nameof(HumanEmbryo.CanImplantReport))]
    public static class Patch_HumanEmbryo_CanImplantReport
    {
        /// <summary>
        /// Brackets the implant report for every embryo.
        /// </summary>
        public static void Prefix() => ReproductionScope.Enter();
        public static void Postfix() => ReproductionScope.Leave();
    }

    /// <summary>
    /// 胚胎的 Gizmo(HumanEmbryo.GetGizmos)— 在生成期间进入 ReproductionScope。
    /// </summary>
    [HarmonyPatch(typeof(HumanEmbryo), nameof(HumanEmbryo.GetGizmos))]
    public static class Patch_HumanEmbryo_GetGizmos
    {
        /// <summary>
        /// Brackets gizmo creation for the embryo.
        /// </summary>
        public static void Prefix() => ReproductionScope.Enter();
        public static void Postfix() => ReproductionScope.Leave();
    }

    /// <summary>
    /// 手术完成性(Recipe_ImplantEmbryo.CompletableEver)— 对持有基因的手术对象强制视为可完成，确保胚胎植入能够继续完成手术流程。
    /// </summary>
    [HarmonyPatch(typeof(Recipe_ImplantEmbryo), "CompletableEver")]
    public static class Patch_Recipe_ImplantEmbryo_Completable
    {
        /// <summary>
        /// Returning false skips the original, so for carriers CompletableEver is true without any
        /// vanilla test. Other pawns fall through to the original with __result untouched.
        /// </summary>
        public static bool Prefix(Pawn surgeryTarget, ref bool __result)
        {
            if (EternalYouth_GeneDefOf.HasEitherGene(surgeryTarget))
            {
                __result = true;
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// 怀孕概率的求值入口(PregnancyUtility.PregnancyChanceForPawn)— 在概率计算前进入 ReproductionScope。
    /// </summary>
    [HarmonyPatch(typeof(PregnancyUtility), nameof(PregnancyUtility.PregnancyChanceForPawn))]
    public static class Patch_PregnancyUtility_Chance
    {
        /// <summary>
        /// Brackets the whole chance calculation, for every pawn.
        /// </summary>
        public static void Prefix() => ReproductionScope.Enter();
        public static void Postfix() => ReproductionScope.Leave();
    }

    /// <summary>
    /// 送回家园(WorldPawns.PassToWorld)— 持有基因的殖民者被送往世界、处于 Free 或 Captured 状态且未被任务保留时，触发 Void-Anchor 流程，将其送回玩家家园地图。
    /// </summary>
    [HarmonyPatch(typeof(WorldPawns), nameof(WorldPawns.PassToWorld))]
    public static class Patch_WorldPawns_PassToWorld_EternalRescue
    {
        /// <summary>
        /// Runs after the pawn is already in WorldPawns. Only living colonists carrying the gene
        /// whose situation is Captured or Free and who are not held by a quest are sent home.
        /// </summary>
        public static void Postfix(Pawn pawn)
        {
            if (pawn != null && !pawn.Dead && pawn.IsColonist && EternalYouth_GeneDefOf.HasEitherGene(pawn))
            {
                WorldPawnSituation worldPawnSituation = Find.WorldPawns.GetSituation(pawn);
                if ((worldPawnSituation == WorldPawnSituation.Captured || worldPawnSituation == WorldPawnSituation.Free)
                    && !pawn.IsReservedByQuestOrQuestBeingGenerated())
                {
                    // One home map is chosen. With no home map the pawn stays in the world.
                    Map map = Find.AnyPlayerHomeMap;
                    if (map != null && Find.WorldPawns.Contains(pawn))
                    {
                        // The move is deferred until the current long event finishes. Contains is
                        // checked again inside because the pawn may have left the world in
                        // between. RemovePawn runs before spawning so the pawn is not both a world
                        // pawn and a spawned one.
                        LongEventHandler.ExecuteWhenFinished(delegate
                        {
                            if (Find.WorldPawns.Contains(pawn))
                            {
                                Find.WorldPawns.RemovePawn(pawn);
                                RescuePawnToHome(pawn, map);
                            }
                        });
                    }
                }
            }
        }
        private static void RescuePawnToHome(Pawn pawn, Map targetMap)
        {
            // The anchor is any spawned colonist other than the rescued pawn. Without one, the map
            // center is used.
            Pawn anchorPawn = targetMap.mapPawns.AllPawnsSpawned.FirstOrDefault(p => p.IsColonist && p != pawn);
            IntVec3 anchorCell = anchorPawn?.Position ?? targetMap.Center;

            // Looks for a random walkable cell within radius 4 of the anchor.
            if (!CellFinder.TryFindRandomSpawnCellForPawnNear(anchorCell, targetMap, out var spawnCell, 4, (IntVec3 c) => c.Walkable(targetMap)))
            {
                // If no cell is found, the pawn spawns on the anchor cell itself.
                spawnCell = anchorCell;
            }

            GenSpawn.Spawn(pawn, spawnCell, targetMap);

            // The skip effecter and sound come from Royalty defs, so they play only when Royalty
            // is active. The spawn happens either way.
            if (ModsConfig.RoyaltyActive)
            {
                EffecterDefOf.Skip_ExitNoDelay.Spawn(pawn, targetMap).Trigger(new TargetInfo(spawnCell, targetMap), TargetInfo.Invalid);
                SoundDefOf.Psycast_Skip_Exit.PlayOneShot(new TargetInfo(spawnCell, targetMap));
            }

            // Falls back to a fixed English name when no active gene is returned.
            string geneName = GeneUtility.GetActiveEternalYouthGene(pawn)?.LabelCap ?? "Archite Eternal";
            string mapName = targetMap.Parent.Label;
            string letterLabel = "ArchiteRescueLetterLabel".Translate(geneName);
            // The named arguments PAWN, GENE and TARGET are what the translation key refers to.
            string letterText = "ArchiteRescueLetterContent".Translate(pawn.Named("PAWN"), geneName.Named("GENE"), mapName.Named("TARGET"));

            // The pawn is passed as the letter's look target.
            Find.LetterStack.ReceiveLetter(letterLabel, letterText, LetterDefOf.NeutralEvent, pawn);

            Log.Message($"[ArchiteEternalYouth] Void-Anchor triggered for {pawn.NameShortColored}, rescued to {mapName}.");
        }
    }

    /// <summary>
    /// 倒地不死(TakeDamage + ShouldBeDead)— 持有基因的角色倒地后不再受到伤害，且不会被判定为死亡。
    /// </summary>
    [HarmonyPatch(typeof(Thing), nameof(Thing.TakeDamage))]
    public static class Patch_Thing_TakeDamage_EternalInvincible
    {
        /// <summary>
        /// Returning false skips the original TakeDamage entirely for downed carriers, and the
        /// caller gets a result with totalDamageDealt 0. Standing carriers take damage normally
        /// until they are downed.
        /// </summary>
        public static bool Prefix(Thing __instance, ref DamageWorker.DamageResult __result)
        {
            if (__instance is Pawn pawn && pawn.Downed && EternalYouth_GeneDefOf.HasEitherGene(pawn))
            {
                __result = new DamageWorker.DamageResult
                {
                    totalDamageDealt = 0
                };

                return false;
            }
            return true;
        }
    }

    [HarmonyPatch(typeof(Pawn_HealthTracker), "ShouldBeDead")]
    public static class Patch_Pawn_HealthTracker_ShouldBeDead_Eternal
    {
        /// <summary>
        /// Only a true answer is overridden, so a carrier is never judged dead here, whatever
        /// caused ShouldBeDead to return true.
        /// </summary>
        public static void Postfix(Pawn_HealthTracker __instance, ref bool __result)
        {
            if (__result)
            {
                // The private pawn field is looked up by reflection on each call. This runs only
                // when __result is true, which keeps it off the common path.
                Pawn pawn = (Pawn)AccessTools.Field(typeof(Pawn_HealthTracker), "pawn").GetValue(__instance);

                if (pawn != null && EternalYouth_GeneDefOf.HasEitherGene(pawn))
                {
                    __result = false;
                }
            }
        }
    }

    /// <summary>
    /// 恋爱按钮显示(CanDrawTryRomance)— 为持有基因且已生成的自由殖民者强行启用。
    /// </summary>
    [HarmonyPatch(typeof(SocialCardUtility), "CanDrawTryRomance")]
    public static class Patch_SocialCardUtility_CanDrawTryRomance
    {
        /// <summary>
        /// Enabled only for spawned free colonists. A carrier who is a prisoner or not spawned
        /// keeps the vanilla answer.
        /// </summary>
        public static void Postfix(Pawn pawn, ref bool __result)
        {
            if (!__result && EternalYouth_GeneDefOf.HasEitherGene(pawn))
            {
                if (pawn.Spawned && pawn.IsFreeColonist)
                {
                    __result = true;
                }
            }
        }
    }

    /// <summary>
    /// 恋爱资格判定(RelationsUtility.RomanceEligible / RomanceEligiblePair)— 判定在 InteractionScope 内执行，对持有基因的单位强制返回允许。
    /// </summary>
    [HarmonyPatch(typeof(RelationsUtility), nameof(RelationsUtility.RomanceEligible))]
    public static class Patch_RelationsUtility_RomanceEligible
    {
        /// <summary>
        /// Leave is called at the end of Postfix whatever the result, matching this Enter.
        /// </summary>
        public static void Prefix() => InteractionScope.Enter();
        public static void Postfix(Pawn pawn, ref AcceptanceReport __result)
        {
            // Replaces any refusal reason with plain acceptance. Assigning true and testing
            // !__result both rely on AcceptanceReport's bool conversions.
            if (!__result && EternalYouth_GeneDefOf.HasEitherGene(pawn))
            {
                __result = true;
            }
            InteractionScope.Leave();
        }
    }

    [HarmonyPatch(typeof(RelationsUtility), "RomanceEligiblePair")]
    public static class Patch_RelationsUtility_RomanceEligiblePair
    {
        public static void Prefix() => InteractionScope.Enter();
        public static void Postfix(Pawn initiator, Pawn target, ref AcceptanceReport __result)
        {
            if (!__result)
            {
                // Either side carrying the gene is enough, so a non-carrier paired with a carrier
                // is also allowed.
                if (EternalYouth_GeneDefOf.HasEitherGene(initiator) || EternalYouth_GeneDefOf.HasEitherGene(target))
                {
                    __result = true;
                }
            }
            // Leave runs whether or not the result was overridden.
            InteractionScope.Leave();
        }
    }

    /// <summary>
    /// Hediff_EternalYouthInfo — 显示当前生命阶段对各项统计(statFactors/statOffsets 及年龄统计部分)的影响，以及基因对其的逆转效率。
    /// </summary>
    public class Hediff_EternalYouthInfo : Hediff
    {
        /// <summary>
        /// The private age methods are resolved once and then invoked per stat part each time the
        /// tooltip is built.
        /// </summary>
        private static readonly MethodInfo m_AgeMultiplier = AccessTools.Method(typeof(StatPart_Age), "AgeMultiplier");
        private static readonly MethodInfo m_AgeOffset = AccessTools.Method(typeof(StatPart_AgeOffset), "AgeOffset");

        public override string TipStringExtra
        {
            get
            {
                // Adults get null, meaning no extra tooltip text. The reversal list applies only
                // to non-adult stages.
                if (pawn.ageTracker?.CurLifeStage?.developmentalStage == DevelopmentalStage.Adult)
                {
                    return null;
                }
                var sb = new StringBuilder();
                string baseTip = base.TipStringExtra;
                if (!string.IsNullOrEmpty(baseTip))
                {
                    sb.AppendLine(baseTip);
                }
                // Uses a fixed English header when the translation key is missing.
                string header = Translator.CanTranslate("ArchiteReversalEfficiency") ? (string)"ArchiteReversalEfficiency".Translate() : "Archite Reversal Efficiency:";

                bool hasAnyEffect = false;

                // Walks every StatDef each time the tip is requested. Stats disabled for the pawn
                // are skipped.
                foreach (var stat in DefDatabase<StatDef>.AllDefs)
                {
                    if (stat.Worker.IsDisabledFor(pawn)) continue;

                    // Age factors multiply into totalProtection and age offsets add into
                    // totalCorrection. The 0.0001 tolerance treats near-neutral values as having
                    // no impact.
                    float totalProtection = 1.0f; // 乘法保护(反向演算)
                    float totalCorrection = 0f;   // 加法修正(反向演算)
                    bool hasAgeImpact = false;

                    // 生命阶段的常规寿龄参数
                    if (pawn.ageTracker?.CurLifeStage != null)
                    {
                        // A factor within 0.0001 of 1 leaves totalProtection unchanged and does
                        // not mark the stat.
                        float baseFactor = StatUtility.GetStatFactorFromList(pawn.ageTracker.CurLifeStage.statFactors, stat);
                        if (Math.Abs(baseFactor - 1.0f) > 0.0001f)
                        {
                            totalProtection *= baseFactor;
                            hasAgeImpact = true;
                        }

                        float baseOffset = StatUtility.GetStatOffsetFromList(pawn.ageTracker.CurLifeStage.statOffsets, stat);
                        if (Math.Abs(baseOffset) > 0.0001f)
                        {
                            totalCorrection += baseOffset;
                            hasAgeImpact = true;
                        }
                    }

                    // 通过反射读取统计部分 (Age / AgeOffset)
                    if (stat.parts != null)
                    {
                        foreach (var p in stat.parts)
                        {
                            if (p is StatPart_Age)
                            {
                                // Invoked with the pawn as the only argument, and the boxed float
                                // is unboxed directly.
                                float m = (float)m_AgeMultiplier.Invoke(p, new object[] { pawn });
                                if (Math.Abs(m - 1.0f) > 0.0001f) { totalProtection *= m; hasAgeImpact = true; }
                            }
                            else if (p is StatPart_AgeOffset)
                            {
                                float o = (float)m_AgeOffset.Invoke(p, new object[] { pawn });
                                if (Math.Abs(o) > 0.0001f) { totalCorrection += o; hasAgeImpact = true; }
                            }
                        }
                    }

                    if (hasAgeImpact)
                    {
                        // 渲染标题(仅首次)
                        if (!hasAnyEffect)
                        {
                            sb.AppendLine(header.Colorize(Color.cyan));
                            hasAnyEffect = true;
                        }

                        List<string> valParts = new List<string>();
                        // The shown percentage is the reciprocal of the combined factor. For
                        // example, a life-stage factor of 0.8 and a StatPart_Age factor of 0.5
                        // combine to 0.4, shown as x250%.
                        if (Math.Abs(totalProtection - 1.0f) > 0.0001f)
                            valParts.Add("x" + (1.0f / totalProtection).ToStringPercent());

                        // 以相反符号显示修正值
                        if (Math.Abs(totalCorrection) > 0.0001f)
                        {
                            // The offset is shown negated. A combined offset of -0.2 prints as
                            // +0.2 in the stat's own style, and a positive total prints as the
                            // negative value with no added plus.
                            valParts.Add((-totalCorrection > 0 ? "+" : "") +
                                         (-totalCorrection).ToStringByStyle(stat.toStringStyle, ToStringNumberSense.Absolute));
                        }

                        // A stat line that throws NullReferenceException while being formatted is
                        // dropped, and the loop moves on to the next stat.
                        try
                        {
                            sb.AppendLine($" - {stat.LabelCap}: {string.Join(" & ", valParts)}");
                        }
                        catch (NullReferenceException)
                        {
                        }
                    }
                }

                // 若没有任何影响，仅返回原始提示
                if (!hasAnyEffect)
                {
                    // With no age-affected stat, only the trimmed base tip remains, or null when
                    // it is empty, so the header never appears alone.
                    return string.IsNullOrEmpty(baseTip) ? null : baseTip.TrimEnd();
                }

                // TrimEnd removes the newline left by the last AppendLine.
                return sb.ToString().TrimEnd();
            }
        }
    }
}
