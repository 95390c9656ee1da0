// Starts the mod folder through the game's stand-in, gives a 25-year-old woman the male gene and
// prints what became of her.
using System;
using System.IO;
using System.Linq;
using ArchiteEternalYouth;
using RimWorld;
using Verse;

string modFolder = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
GameStart.LoadMod(modFolder, typeof(EternalYouth_Initialization).Assembly);

var race = new RaceProperties();
race.lifeStageAges.Add(new LifeStageAge { def = new LifeStageDef { label = "child", developmentalStage = DevelopmentalStage.Child }, minAge = 3f });
race.lifeStageAges.Add(new LifeStageAge { def = new LifeStageDef { label = "adult" }, minAge = 18f });
var pawn = new Pawn { def = new ThingDef { defName = "Human", race = race }, Name = "Mira", gender = Gender.Female };
pawn.ageTracker.AgeBiologicalTicks = 25 * GenDate.TicksPerYear;

pawn.genes.AddGene(EternalYouth_GeneDefOf.EternalYouth_Archon_Male);

Log.Messages.ForEach(Console.WriteLine);
Console.WriteLine($"{pawn.Name}: age {pawn.ageTracker.AgeBiologicalYears}, {pawn.gender}, conditions: {string.Join(", ", pawn.health.hediffSet.hediffs.Select(h => h.def.label))}");
