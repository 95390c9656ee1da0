/*
 * Stands in for the game: stat values and their breakdown (base value, the life stage's factors and
 * offsets, then the stat's parts), age curves and capacities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Verse;

namespace Verse
{
    public struct CurvePoint
    {
        public float x;
        public float y;

        public CurvePoint(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    /// <summary>Points joined by straight lines; flat before the first and after the last.</summary>
    public class SimpleCurve : List<CurvePoint>
    {
        /// <summary>
        /// An empty curve throws here at this[0], while the game's SimpleCurve logs an error and
        /// gives 0.
        /// </summary>
        public float Evaluate(float x)
        {
            if (x <= this[0].x) return this[0].y;
            for (int i = 1; i < Count; i++)
            {
                if (x <= this[i].x)
                    return this[i - 1].y + (this[i].y - this[i - 1].y) * (x - this[i - 1].x) / (this[i].x - this[i - 1].x);
            }
            return this[Count - 1].y;
        }
    }

    public static class PawnCapacityUtility
    {
        /// <summary>1 plus the capacity offsets of the set's hediffs, never below 0.</summary>
        public static float CalculateCapacityLevel(HediffSet diffSet, PawnCapacityDef capacity)
        {
            float level = 1f;
            foreach (Hediff hediff in diffSet.hediffs)
                level += hediff.def.capMods.Where(m => m.capacity == capacity).Sum(m => m.offset);
            return Math.Max(0f, level);
        }
    }
}

namespace RimWorld
{
    public struct StatRequest
    {
        public Thing Thing { get; private set; }
        public bool HasThing => Thing != null;

        public static StatRequest For(Thing thing) => new StatRequest { Thing = thing };
    }

    public static class StatUtility
    {
        public static float GetStatFactorFromList(this List<StatModifier> modList, StatDef stat)
            => modList?.FirstOrDefault(m => m.stat == stat)?.value ?? 1f;

        public static float GetStatOffsetFromList(this List<StatModifier> modList, StatDef stat)
            => modList?.FirstOrDefault(m => m.stat == stat)?.value ?? 0f;
    }

    public static class StatExtension
    {
        public static float GetStatValue(this Thing thing, StatDef stat, bool applyPostProcess = true)
            => stat.Worker.GetValue(StatRequest.For(thing), applyPostProcess);
    }

    public class StatWorker
    {
        private StatDef stat;

        public void InitSetStat(StatDef newStat) => stat = newStat;

        /// <summary>
        /// Ignores applyPostProcess and clamps nothing, while the game clamps the result to the
        /// stat's minimum and maximum.
        /// </summary>
        public float GetValue(StatRequest req, bool applyPostProcess = true)
        {
            float val = GetValueUnfinalized(req, applyPostProcess);
            if (stat.parts != null)
            {
                foreach (StatPart part in stat.parts)
                    part.TransformValue(req, ref val);
            }
            return val;
        }

        /// <summary>The base value, times the life stage's factor, plus its offset.</summary>
        public float GetValueUnfinalized(StatRequest req, bool applyPostProcess = true)
        {
            float val = stat.defaultBaseValue;
            LifeStageDef stage = (req.Thing as Pawn)?.ageTracker.CurLifeStage;
            if (stage != null)
            {
                val *= StatUtility.GetStatFactorFromList(stage.statFactors, stat);
                val += StatUtility.GetStatOffsetFromList(stage.statOffsets, stat);
            }
            return val;
        }

        public void GetOffsetsAndFactorsExplanation(StatRequest req, StringBuilder sb)
        {
            LifeStageDef stage = (req.Thing as Pawn)?.ageTracker.CurLifeStage;
            if (stage == null) return;
            float factor = StatUtility.GetStatFactorFromList(stage.statFactors, stat);
            if (factor != 1f)
                sb.AppendLine("    " + stage.LabelCap + ": " + factor.ToStringByStyle(ToStringStyle.PercentZero, ToStringNumberSense.Factor));
            float offset = StatUtility.GetStatOffsetFromList(stage.statOffsets, stat);
            if (offset != 0f)
                sb.AppendLine("    " + stage.LabelCap + ": " + offset.ToStringByStyle(stat.toStringStyle, ToStringNumberSense.Offset));
        }

        public void GetAdditionalOffsetsAndFactorsExplanation(StatRequest req, StringBuilder sb)
        {
            if (stat.parts == null) return;
            foreach (StatPart part in stat.parts)
            {
                string text = part.ExplanationPart(req);
                if (!text.NullOrEmpty()) sb.AppendLine(text);
            }
        }

        /// <summary>
        /// Always true here, and IsDisabledFor is always false. The game decides both from the
        /// stat's and the pawn's settings.
        /// </summary>
        public bool ShouldShowFor(StatRequest req) => true;

        public bool IsDisabledFor(Thing thing) => false;
    }

    public abstract class StatPart
    {
        public abstract void TransformValue(StatRequest req, ref float val);

        public abstract string ExplanationPart(StatRequest req);
    }

    public class StatPart_Age : StatPart
    {
        /// <summary>Multiplier by biological age in years.</summary>
        public SimpleCurve curve;

        public override void TransformValue(StatRequest req, ref float val)
        {
            if (req.Thing is Pawn pawn) val *= AgeMultiplier(pawn);
        }

        public override string ExplanationPart(StatRequest req)
            => req.Thing is Pawn pawn ? "Age: " + AgeMultiplier(pawn).ToStringByStyle(ToStringStyle.PercentZero, ToStringNumberSense.Factor) : null;

        private float AgeMultiplier(Pawn pawn) => curve.Evaluate(pawn.ageTracker.AgeBiologicalYearsFloat);
    }

    public class StatPart_AgeOffset : StatPart
    {
        /// <summary>Offset by biological age in years.</summary>
        public SimpleCurve curve;

        public override void TransformValue(StatRequest req, ref float val)
        {
            if (req.Thing is Pawn pawn) val += AgeOffset(pawn);
        }

        public override string ExplanationPart(StatRequest req)
            => req.Thing is Pawn pawn ? "Age: " + AgeOffset(pawn).ToStringByStyle(ToStringStyle.FloatTwo, ToStringNumberSense.Offset) : null;

        private float AgeOffset(Pawn pawn) => curve.Evaluate(pawn.ageTracker.AgeBiologicalYearsFloat);
    }

    /// <summary>Fertility is 0 for a sterile pawn.</summary>
    public class StatPart_FertilityByGenderAge : StatPart
    {
        /// <summary>
        /// Only zeroes a sterile pawn, while the game's part also scales fertility by gender and
        /// age curves.
        /// </summary>
        public override void TransformValue(StatRequest req, ref float val)
        {
            if (req.Thing is Pawn pawn && pawn.Sterile()) val = 0f;
        }

        public override string ExplanationPart(StatRequest req)
            => req.Thing is Pawn pawn && pawn.Sterile() ? "Sterile: x0%" : null;
    }
}
