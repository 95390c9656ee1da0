/*
 * Compares a ten-year-old carrier of the male gene with a plain child of the same age across
 * psychic and survival checks. The carrier is passed over by the drone, lances, psychic hediffs
 * and mental states, gets no harmful psychic mood, and takes no psychic damage. It takes no damage
 * once downed and is not judged dead from a lethal wound. Its PsychicSensitivity still reads 1
 * outside those checks, and the plain child gets each effect.
 */
using RimWorld;
using Verse;
using Xunit;
using static ArchiteEternalYouth.EternalYouth_GeneDefOf;

namespace ArchiteEternalYouth.Tests
{
    public class ProtectionTests
    {
        [Fact]
        public void Carrier_is_immune_inside_psychic_checks_and_normal_elsewhere()
        {
            Pawn carrier = Game.MakePawn(10f, Gender.Male, EternalYouth_Archon_Male);
            Pawn child = Game.MakePawn(10f, Gender.Male);
            var shock = new HediffDef { defName = "PsychicShock" };
            // Both moods scale by psychic sensitivity, the drone negatively and the soothe
            // positively, so the pair shows which side the carrier loses.
            var drone = new ThoughtDef { defName = "PsychicDrone", baseMoodEffect = -10f, effectMultiplyingStat = StatDefOf.PsychicSensitivity };
            var soothe = new ThoughtDef { defName = "PsychicSoothe", baseMoodEffect = 5f, effectMultiplyingStat = StatDefOf.PsychicSensitivity };
            var harmonized = new ThoughtDef { defName = "Harmonized", baseMoodEffect = -3f };

            Assert.False(new ThoughtWorker_PsychicDrone().CurrentState(carrier));
            Assert.False(new Verb_CastTargetEffectLances().ValidateTarget(carrier));
            new CompAbilityEffect_GiveHediffPsychic { hediffDef = shock }.Apply(carrier);
            Assert.False(carrier.health.hediffSet.HasHediff(shock));
            new CompAbilityEffect_GiveMentalState().Apply(carrier);
            Assert.False(carrier.InMentalState);
            // The drone's -10 scaled by sensitivity gives 0, so the carrier counts as having none
            // inside this mood.
            Assert.Equal(0f, new Thought { pawn = carrier, def = drone }.MoodOffset());
            // The harmonizer thought has no scaling stat, yet it still reads 0 for the carrier.
            Assert.Equal(0f, new Thought_PsychicHarmonizer { pawn = carrier, def = harmonized }.MoodOffset());
            // Soothe keeps its full +5, so only harmful psychic mood is removed.
            Assert.Equal(5f, new Thought { pawn = carrier, def = soothe }.MoodOffset());
            Assert.Equal(0f, carrier.TakeDamage(new DamageInfo(DamageDefOf.Psychic, 10f)).totalDamageDealt);
            // Non-psychic damage still lands in full while the carrier is standing.
            Assert.Equal(10f, carrier.TakeDamage(new DamageInfo(new DamageDef { defName = "Cut" }, 10f)).totalDamageDealt);
            // Read directly, the stat stays at 1, which is also the factor that gives the child
            // -10 below.
            Assert.Equal(1f, carrier.GetStatValue(StatDefOf.PsychicSensitivity));

            Assert.True(new ThoughtWorker_PsychicDrone().CurrentState(child));
            Assert.True(new Verb_CastTargetEffectLances().ValidateTarget(child));
            new CompAbilityEffect_GiveHediffPsychic { hediffDef = shock }.Apply(child);
            Assert.True(child.health.hediffSet.HasHediff(shock));
            new CompAbilityEffect_GiveMentalState().Apply(child);
            Assert.True(child.InMentalState);
            Assert.Equal(-10f, new Thought { pawn = child, def = drone }.MoodOffset());
            Assert.Equal(10f, child.TakeDamage(new DamageInfo(DamageDefOf.Psychic, 10f)).totalDamageDealt);
        }

        [Fact]
        public void Carrier_consciousness_is_floored_at_one()
        {
            var moving = new PawnCapacityDef { defName = "Moving" };
            var coma = new HediffDef { defName = "Coma" };
            // The same coma takes 0.75 from both capacities, so the two results isolate the
            // consciousness floor.
            coma.capMods.Add(new PawnCapacityModifier { capacity = PawnCapacityDefOf.Consciousness, offset = -0.75f });
            coma.capMods.Add(new PawnCapacityModifier { capacity = moving, offset = -0.75f });
            Pawn carrier = Game.MakePawn(10f, Gender.Male, EternalYouth_Archon_Male);
            Pawn child = Game.MakePawn(10f, Gender.Male);
            carrier.health.AddHediff(coma);
            child.health.AddHediff(coma);

            // The carrier's consciousness reads 1 while its moving drops to 1 - 0.75 = 0.25, the
            // same as the child's consciousness.
            Assert.Equal(1f, PawnCapacityUtility.CalculateCapacityLevel(carrier.health.hediffSet, PawnCapacityDefOf.Consciousness));
            Assert.Equal(0.25f, PawnCapacityUtility.CalculateCapacityLevel(carrier.health.hediffSet, moving));
            Assert.Equal(0.25f, PawnCapacityUtility.CalculateCapacityLevel(child.health.hediffSet, PawnCapacityDefOf.Consciousness));
        }

        [Fact]
        public void Downed_carrier_takes_no_damage_and_a_carrier_is_never_judged_dead()
        {
            var cut = new DamageDef { defName = "Cut" };
            var wound = new HediffDef { defName = "MortalWound", lethalSeverity = 1f };
            Pawn carrier = Game.MakePawn(10f, Gender.Male, EternalYouth_Archon_Male);
            Pawn child = Game.MakePawn(10f, Gender.Male);

            Assert.Equal(10f, carrier.TakeDamage(new DamageInfo(cut, 10f)).totalDamageDealt);
            carrier.health.Downed = true;
            // Once downed, the same 10-point cut deals 0.
            Assert.Equal(0f, carrier.TakeDamage(new DamageInfo(cut, 10f)).totalDamageDealt);

            // The wound's lethal severity is 1, so the child is dead and the carrier is not.
            carrier.health.AddHediff(wound);
            child.health.AddHediff(wound);
            Assert.False(carrier.Dead);
            Assert.True(child.Dead);
        }
    }
}
