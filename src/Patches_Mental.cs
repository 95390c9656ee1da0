/*
 * Patches that shield pawns with the gene from psychic effects and loss of consciousness. A
 * per-thread scope counter is raised around the psychic drone thought check, psychic lance
 * targeting and its on-screen drawing, psychic hediff resistance and mental-state abilities. While
 * the counter is raised, such a pawn's PsychicSensitivity reads as zero, so those checks see an
 * immune pawn while the stat stays normal elsewhere. Negative psychic mood effects are zeroed at
 * all times, psychic damage is absorbed, and consciousness is floored at full.
 */
using RimWorld;
using Verse;
using HarmonyLib;
using System.Linq;

namespace ArchiteEternalYouth
{
    /// <summary>
    /// Same nesting counter as ClothingScope but kept separate, so the two scopes never affect each
    /// other.
    /// </summary>
    public static class PsychicProtectionScope
    {
        [System.ThreadStatic]
        private static int stack;

        public static bool active => stack > 0;

        public static void Enter() => stack++;
        public static void Leave() => stack = System.Math.Max(0, stack - 1);
    }

    // ============================================================
    // 统计上归零：在心灵防护作用域内，将感应灵敏度（PsychicSensitivity）强制归零
    // ============================================================
    [HarmonyPatch(typeof(StatWorker), nameof(StatWorker.GetValue), new System.Type[] { typeof(StatRequest), typeof(bool) })]
    public static class Patch_StatWorker_PsychicSensitivity_Liar
    {
        public static void Postfix(StatWorker __instance, StatRequest req, ref float __result, StatDef ___stat)
        {
            // Only the PsychicSensitivity stat is changed, only inside a scope, and only through
            // the GetValue(StatRequest, bool) overload.
            if (___stat == StatDefOf.PsychicSensitivity && PsychicProtectionScope.active && req.HasThing)
            {
                Pawn pawn = req.Thing as Pawn;
                // A request whose thing is not a pawn is left unchanged.
                if (pawn != null && EternalYouth_GeneDefOf.HasEitherGene(pawn))
                {
                    __result = 0f;
                }
            }
        }
    }

    // ============================================================
    // 情绪上归零：阻止心灵类负面情绪
    // ============================================================
    [HarmonyPatch(typeof(Thought), nameof(Thought.MoodOffset))]
    public static class Patch_Thought_MoodOffset_PsychicProtection
    {
        public static void Postfix(Thought __instance, ref float __result)
        {
            // Positive results are kept, so only harmful psychic mood effects are removed.
            if (__result < 0f && EternalYouth_GeneDefOf.HasEitherGene(__instance.pawn))
            {
                // 拦截以 PsychicSensitivity 为乘数的 thought（如 PsychicDrone）或 PsychicHarmonizer thought
                if (__instance.def.effectMultiplyingStat == StatDefOf.PsychicSensitivity || __instance is Thought_PsychicHarmonizer)
                {
                    // This covers thoughts scaled by PsychicSensitivity, such as drone thoughts,
                    // and any Thought_PsychicHarmonizer.
                    __result = 0f;
                }
            }
        }
    }

    // ============================================================
    // 心灵防护作用域的入口
    // ============================================================
    [HarmonyPatch(typeof(ThoughtWorker_PsychicDrone), "CurrentStateInternal")]
    public static class Patch_ThoughtWorker_Drone_Scope
    {
        /// <summary>
        /// Each Prefix raises the counter and the matching Postfix lowers it, so nested patched
        /// calls stay balanced.
        /// </summary>
        public static void Prefix() => PsychicProtectionScope.Enter();
        public static void Postfix() => PsychicProtectionScope.Leave();
    }

    // Lance 的目标验证
    [HarmonyPatch(typeof(Verb_CastTargetEffectLances), "ValidateTarget")]
    public static class Patch_Lance_Scope
    {
        /// <summary>
        /// Target validation for the lance runs with the pawn's sensitivity reading as zero.
        /// </summary>
        public static void Prefix() => PsychicProtectionScope.Enter();
        public static void Postfix() => PsychicProtectionScope.Leave();
    }

    // 与 ValidateTarget 平行的入口同样进入作用域
    [HarmonyPatch(typeof(Verb_CastTargetEffectLances), "OnGUI")]
    public static class Patch_Lance_GUI_Scope
    {
        /// <summary>
        /// The same scope covers the drawing path, so what it shows matches the validation result.
        /// </summary>
        public static void Prefix() => PsychicProtectionScope.Enter();
        public static void Postfix() => PsychicProtectionScope.Leave();
    }

    // 能力施加心灵 Hediff 时的抵抗判定
    [HarmonyPatch(typeof(CompAbilityEffect_GiveHediffPsychic), "TryResist")]
    public static class Patch_AbilityHediff_Scope
    {
        /// <summary>
        /// The resistance check sees a sensitivity of zero.
        /// </summary>
        public static void Prefix() => PsychicProtectionScope.Enter();
        public static void Postfix() => PsychicProtectionScope.Leave();
    }

    // 能力施加精神状态
    [HarmonyPatch(typeof(CompAbilityEffect_GiveMentalState), "Apply")]
    public static class Patch_AbilityMentalState_Scope
    {
        /// <summary>
        /// The whole Apply call, not just its checks, runs inside the scope.
        /// </summary>
        public static void Prefix() => PsychicProtectionScope.Enter();
        public static void Postfix() => PsychicProtectionScope.Leave();
    }

    // ============================================================
    // 免疫心灵伤害 (Psychic Damage Immunity)
    // ============================================================
    [HarmonyPatch(typeof(Pawn), "PreApplyDamage")]
    public static class Patch_Pawn_PsychicDamageImmunity
    {
        /// <summary>
        /// For Psychic damage the hit is marked absorbed and the original PreApplyDamage is
        /// skipped; any other damage def goes through unchanged.
        /// </summary>
        public static bool Prefix(Pawn __instance, ref DamageInfo dinfo, ref bool absorbed)
        {
            if (dinfo.Def == DamageDefOf.Psychic && EternalYouth_GeneDefOf.HasEitherGene(__instance))
            {
                absorbed = true;
                return false;
            }
            return true;
        }
    }

    // ============================================================
    // 免昏迷 (Consciousness Protection)
    // ============================================================
    [HarmonyPatch(typeof(PawnCapacityUtility), nameof(PawnCapacityUtility.CalculateCapacityLevel))]
    public static class Patch_PawnCapacityUtility_ConsciousnessFloor
    {
        public static void Postfix(HediffSet diffSet, PawnCapacityDef capacity, ref float __result)
        {
            // Consciousness below 1.0 is raised to exactly 1.0, and higher values are kept. The
            // floor applies after every hediff has been counted.
            if (capacity == PawnCapacityDefOf.Consciousness && __result < 1.0f)
            {
                // A null diffSet passes null, which HasEitherGene rejects.
                if (EternalYouth_GeneDefOf.HasEitherGene(diffSet?.pawn))
                {
                    __result = 1.0f;
                }
            }
        }
    }
}
