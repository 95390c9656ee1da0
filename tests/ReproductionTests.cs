/*
 * Checks that a carrier aged 20, which the gene holds at 13, passes the pregnancy, fertility stat,
 * ovum, embryo and implant checks while Sterile() still reports true, and that ordinary
 * 13-year-olds fail each of them.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Xunit;
using static ArchiteEternalYouth.EternalYouth_GeneDefOf;

namespace ArchiteEternalYouth.Tests
{
    public class ReproductionTests
    {
        [Fact]
        public void Child_carrier_is_fertile_inside_reproduction_checks_only()
        {
            // The fertility stat has only the gender-age part, so a 13-year-old's value comes from
            // that part alone.
            var fertility = new StatDef { defName = "Fertility", parts = new List<StatPart> { new StatPart_FertilityByGenderAge() } };
            Pawn carrier = Game.MakePawn(20f, Gender.Male, EternalYouth_Archon_Female);
            // A female given the male gene becomes male, so she can be the fertilizing side.
            Pawn maleCarrier = Game.MakePawn(20f, Gender.Female, EternalYouth_Archon_Male);
            Pawn girl = Game.MakePawn(13f, Gender.Female);
            Pawn boy = Game.MakePawn(13f, Gender.Male);
            Pawn man = Game.MakePawn(25f, Gender.Male);

            Assert.True(PregnancyUtility.CanEverProduceChild(carrier, man));
            Assert.True(carrier.GetStatValue(fertility) > 0f);
            Assert.True(PregnancyUtility.PregnancyChanceForPawn(carrier) > 0f);
            Assert.True(new Recipe_ExtractOvum().AvailableReport(carrier));
            Assert.True(new HumanOvum().CanFertilizeReport(maleCarrier));
            Assert.True(new HumanEmbryo().CanImplantReport(carrier));
            Assert.True(new Recipe_ImplantEmbryo().CompletableEver(carrier));
            // Sterile() read directly stays true, so fertility is granted only inside the checks
            // above.
            Assert.True(carrier.Sterile());

            Assert.False(PregnancyUtility.CanEverProduceChild(girl, man));
            Assert.Equal(0f, girl.GetStatValue(fertility));
            Assert.Equal(0f, PregnancyUtility.PregnancyChanceForPawn(girl));
            Assert.False(new Recipe_ExtractOvum().AvailableReport(girl));
            Assert.False(new HumanOvum().CanFertilizeReport(boy));
            Assert.False(new HumanEmbryo().CanImplantReport(girl));
            Assert.False(new Recipe_ImplantEmbryo().CompletableEver(girl));
        }
    }
}
