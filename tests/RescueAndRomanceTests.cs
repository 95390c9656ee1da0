/*
 * Each test gets a fresh 20 by 20 home map registered in Find.Maps and cleared on Dispose. A
 * carrier colonist passed to the world must be spawned back on the home map near an existing
 * colonist, with a letter naming the gene and the map. Non-carriers, quest-reserved pawns and
 * pawns without a home map stay in the world with no letter. A child carrier may romance, and it
 * makes a pair eligible.
 */
using System;
using HarmonyLib;
using RimWorld;
using Verse;
using Xunit;
using static ArchiteEternalYouth.EternalYouth_GeneDefOf;

namespace ArchiteEternalYouth.Tests
{
    public class RescueAndRomanceTests : IDisposable
    {
        private readonly Map home = new Map { Size = new IntVec3(20, 1, 20), IsPlayerHome = true };

        public RescueAndRomanceTests()
        {
            home.Parent.Label = "Oak Hollow";
            Find.Maps.Add(home);
        }

        public void Dispose() => Find.Maps.Clear();

        private Pawn Colonist(float years, GeneDef gene = null, string name = "Ava")
        {
            Pawn pawn = Game.MakePawn(years, Gender.Male, gene);
            pawn.Name = name;
            pawn.IsColonist = true;
            return pawn;
        }

        [Fact]
        public void Carrier_colonist_passed_to_the_world_comes_home_next_to_a_colonist_with_a_letter()
        {
            ModsConfig.RoyaltyActive = true;
            // Bo stands at (3, 3), and the later range 0 to 7 is that cell plus or minus the
            // default radius of 4.
            GenSpawn.Spawn(Colonist(30f, name: "Bo"), new IntVec3(3, 0, 3), home);
            Pawn carrier = Colonist(10f, EternalYouth_Archon_Male);
            // Counting first lets the check ignore letters that other tests left on the stack.
            int letters = Find.LetterStack.LettersListForReading.Count;

            // The pawn is despawned and recorded as a world pawn, yet it must end up back on home
            // and out of the world pawns.
            Find.WorldPawns.PassToWorld(carrier);

            Assert.Same(home, carrier.Map);
            Assert.False(Find.WorldPawns.Contains(carrier));
            Assert.InRange(carrier.Position.x, 0, 7);
            Assert.InRange(carrier.Position.z, 0, 7);
            Assert.Equal(letters + 1, Find.LetterStack.LettersListForReading.Count);
            Letter letter = Find.LetterStack.LettersListForReading[letters];
            Assert.Equal("Eternal youth (male): void anchor", letter.Label);
            Assert.Equal("Ava was lost to the world, but the Eternal youth (male) gene pulled them back through the void to Oak Hollow.", letter.Text);
        }

        [Fact]
        public void Non_carriers_quest_pawns_and_pawns_without_a_home_map_stay_in_the_world()
        {
            Pawn child = Colonist(10f);
            Pawn reserved = Colonist(10f, EternalYouth_Archon_Male);
            QuestUtility.reservedPawns.Add(reserved);
            Pawn homeless = Colonist(10f, EternalYouth_Archon_Male);
            int letters = Find.LetterStack.LettersListForReading.Count;

            Find.WorldPawns.PassToWorld(child);
            Find.WorldPawns.PassToWorld(reserved);
            // With no maps left, there is no player home for the last carrier to return to.
            Find.Maps.Clear();
            Find.WorldPawns.PassToWorld(homeless);

            foreach (Pawn pawn in new[] { child, reserved, homeless })
            {
                Assert.True(Find.WorldPawns.Contains(pawn));
                Assert.False(pawn.Spawned);
            }
            Assert.Equal(letters, Find.LetterStack.LettersListForReading.Count);
        }

        [Fact]
        public void Child_carrier_may_romance_and_pairs_with_one_carrier_are_eligible()
        {
            // Reflection reaches the private method so its result can be read.
            var canDrawTryRomance = AccessTools.Method(typeof(SocialCardUtility), "CanDrawTryRomance");
            Pawn carrier = Colonist(10f, EternalYouth_Archon_Male);
            Pawn child = Colonist(10f);
            Pawn otherChild = Colonist(10f);

            // Unspawned, the carrier fails the stub's Spawned requirement; once spawned, it passes
            // even though it is a child.
            Assert.False((bool)canDrawTryRomance.Invoke(null, new object[] { carrier }));
            GenSpawn.Spawn(carrier, new IntVec3(5, 0, 5), home);
            Assert.True((bool)canDrawTryRomance.Invoke(null, new object[] { carrier }));
            Assert.True(RelationsUtility.RomanceEligible(carrier, true, false));
            Assert.True(RelationsUtility.RomanceEligiblePair(carrier, child, false));
            // Two plain children stay ineligible, so a pair needs a carrier.
            Assert.False(RelationsUtility.RomanceEligiblePair(child, otherChild, false));
        }
    }
}
