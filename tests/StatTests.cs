/*
 * Checks that a child-stage carrier's stats counter both the child stage's factor and offset and
 * the age stat parts. Stat explanations must list the gene's counter lines only for a carrier past
 * babyhood, and the gene hediff's tooltip must list the reversals only while the carrier is not
 * adult. Each test registers stats under its own names because defs and the child stage's modifier
 * lists are static and grow across tests.
 */
using System.Collections.Generic;
using System.Text;
using RimWorld;
using Verse;
using Xunit;
using static ArchiteEternalYouth.EternalYouth_GeneDefOf;

namespace ArchiteEternalYouth.Tests
{
    public class StatTests
    {
        // A stat of base 10 that the child stage scales by 0.5 and offsets by 1.
        private static StatDef StageStat(string defName)
        {
            var stat = new StatDef { defName = defName, label = defName.ToLower(), defaultBaseValue = 10f };
            DefDatabase<StatDef>.Add(stat);
            Game.Child.statFactors.Add(new StatModifier { stat = stat, value = 0.5f });
            Game.Child.statOffsets.Add(new StatModifier { stat = stat, value = 1f });
            return stat;
        }

        // A stat of base 10 whose age parts multiply by 0.5 and add 2.
        private static StatDef AgePartStat(string defName) => new StatDef
        {
            defName = defName,
            defaultBaseValue = 10f,
            parts = new List<StatPart>
            {
                new StatPart_Age { curve = new SimpleCurve { new CurvePoint(0f, 0.5f) } },
                new StatPart_AgeOffset { curve = new SimpleCurve { new CurvePoint(0f, 2f) } },
            },
        };

        [Fact]
        public void Carrier_stats_counter_life_stage_and_age_parts()
        {
            StatDef stageStat = StageStat("Stage5");
            StatDef partStat = AgePartStat("Parts5");
            Pawn carrier = Game.MakePawn(10f, Gender.Male, EternalYouth_Archon_Male);
            Pawn child = Game.MakePawn(10f, Gender.Male);

            // The plain child gets 10 * 0.5 + 1 = 6.
            Assert.Equal(6f, child.GetStatValue(stageStat));
            // The carrier gets 6 * 4 - 2 = 22, the stage result times the gene's x4 factor minus
            // its 2 offset.
            Assert.Equal(6f / 0.25f - 2f, carrier.GetStatValue(stageStat));
            Assert.Equal(7f, child.GetStatValue(partStat));
            // Parts give the child 10 * 0.5 + 2 = 7 and the carrier 10 * 0.5 * 4 + 2 - 4 = 18.
            Assert.Equal((10f * 0.5f / 0.25f) + 2f - 4f, carrier.GetStatValue(partStat));
        }

        [Fact]
        public void Breakdown_lists_the_gene_lines_for_a_carrier_only()
        {
            StatDef stageStat = StageStat("Stage6");
            StatDef partStat = AgePartStat("Parts6");
            Pawn carrier = Game.MakePawn(10f, Gender.Male, EternalYouth_Archon_Male);

            var sb = new StringBuilder();
            stageStat.Worker.GetOffsetsAndFactorsExplanation(StatRequest.For(carrier), sb);
            Assert.Contains("    Eternal youth (male): x400%", sb.ToString());
            Assert.Contains("    Eternal youth (male): -2", sb.ToString());
            sb.Clear();
            partStat.Worker.GetAdditionalOffsetsAndFactorsExplanation(StatRequest.For(carrier), sb);
            // A leading newline makes both lines match only where a line begins.
            Assert.Contains("\nEternal youth (male): x400%", "\n" + sb);
            Assert.Contains("\nEternal youth (male): -4", "\n" + sb);

            // A plain child and a one-year-old carrier both get no gene lines.
            foreach (Pawn other in new[] { Game.MakePawn(10f, Gender.Male), Game.MakePawn(1f, Gender.Male, EternalYouth_Archon_Male) })
            {
                sb.Clear();
                stageStat.Worker.GetOffsetsAndFactorsExplanation(StatRequest.For(other), sb);
                partStat.Worker.GetAdditionalOffsetsAndFactorsExplanation(StatRequest.For(other), sb);
                Assert.DoesNotContain("Eternal youth", sb.ToString());
            }
        }

        [Fact]
        public void Info_tooltip_lists_reversals_for_a_non_adult_carrier_only()
        {
            StageStat("Stage14");
            // The carrier is made at 25, clamped to 13, and so is at the child stage.
            Pawn carrier = Game.MakePawn(25f, Gender.Male, EternalYouth_Archon_Male);
            Hediff info = carrier.health.hediffSet.GetFirstHediffOfDef(EternalYouth_Archon_MaleHediff);

            string tip = info.TipStringExtra;
            Assert.StartsWith("<color=#00FFFF>Archite reversal of age effects:</color>", tip);
            // Stats that earlier tests added to the child stage also appear, so only this stat's
            // line is checked.
            Assert.Contains(" - Stage14: x200% & -1", tip);

            // At 25 years the pawn is adult, so the tooltip becomes null.
            carrier.ageTracker.AgeBiologicalTicks = 25 * GenDate.TicksPerYear;
            Assert.Null(info.TipStringExtra);
        }
    }
}
