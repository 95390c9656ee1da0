/*
 * Shared fixture for every test. A module initializer finds the nearest folder holding Defs, loads
 * the mod from it, and gives the test race baby, child and adult stages starting at ages 0, 3 and
 * 18. MakePawn then builds pawns of that race at a chosen age, optionally with a gene added.
 */
using System.IO;
using System.Runtime.CompilerServices;
using ArchiteEternalYouth;
using RimWorld;
using Verse;
using Xunit;

// The game state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ArchiteEternalYouth.Tests
{
    /// <summary>Starts the mod once through the stand-in's start and makes pawns of a three-stage race.</summary>
    public static class Game
    {
        public static readonly LifeStageDef Baby = new LifeStageDef { defName = "HumanlikeBaby", label = "baby", developmentalStage = DevelopmentalStage.Baby };
        public static readonly LifeStageDef Child = new LifeStageDef { defName = "HumanlikeChild", label = "child", developmentalStage = DevelopmentalStage.Child };
        public static readonly LifeStageDef Adult = new LifeStageDef { defName = "HumanlikeAdult", label = "adult" };
        private static readonly ThingDef Human = new ThingDef { defName = "Human", race = new RaceProperties() };

        [ModuleInitializer]
        internal static void Start()
        {
            string root = Directory.GetCurrentDirectory();
            while (!Directory.Exists(Path.Combine(root, "Defs"))) root = Path.GetDirectoryName(root);
            GameStart.LoadMod(root, typeof(EternalYouth_Initialization).Assembly);
            Human.race.lifeStageAges.Add(new LifeStageAge { def = Baby, minAge = 0f });
            Human.race.lifeStageAges.Add(new LifeStageAge { def = Child, minAge = 3f });
            Human.race.lifeStageAges.Add(new LifeStageAge { def = Adult, minAge = 18f });
        }

        public static Pawn MakePawn(float years, Gender gender, GeneDef gene = null)
        {
            var pawn = new Pawn { def = Human, gender = gender, Name = "Pawn" + years };
            // Age is stored in ticks, so ten years becomes 10 * GenDate.TicksPerYear and reads
            // back as AgeBiologicalYears 10.
            pawn.ageTracker.AgeBiologicalTicks = (long)(years * GenDate.TicksPerYear);
            // The gene is added after the age is set, so a gene that reacts on being added sees
            // the final age.
            if (gene != null) pawn.genes.AddGene(gene);
            return pawn;
        }
    }
}
