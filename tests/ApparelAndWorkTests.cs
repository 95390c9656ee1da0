/*
 * Checks that a ten-year-old carrier of the male gene, still at the child developmental stage, may
 * wear and equip adult apparel on overhead, eye-cover or pack layers or with no worn graphic,
 * while a plain child may not. It also checks that such a carrier gets back work disabled by age
 * but keeps work disabled by its story.
 */
using RimWorld;
using Verse;
using Xunit;
using static ArchiteEternalYouth.EternalYouth_GeneDefOf;

namespace ArchiteEternalYouth.Tests
{
    public class ApparelAndWorkTests
    {
        /// <summary>
        /// The def name is built from the layer, so two items on the same layer share a def name.
        /// </summary>
        private static Apparel MakeApparel(ApparelLayerDef layer, string graphic, bool pack = false)
        {
            var apparel = new ApparelProperties { wornGraphicPath = graphic, renderAsPack = pack };
            apparel.layers.Add(layer);
            return new Apparel { def = new ThingDef { defName = "Apparel_" + layer.defName, apparel = apparel } };
        }

        [Fact]
        public void Child_carrier_may_wear_and_equip_safe_adult_apparel_but_not_body_apparel()
        {
            Pawn carrier = Game.MakePawn(10f, Gender.Male, EternalYouth_Archon_Male);
            Pawn child = Game.MakePawn(10f, Gender.Male);
            var shell = new ApparelLayerDef { defName = "Shell" };
            Apparel[] safe =
            {
                MakeApparel(ApparelLayerDefOf.Overhead, "Things/Hat"),
                MakeApparel(ApparelLayerDefOf.EyeCover, "Things/Visor"),
                MakeApparel(new ApparelLayerDef { defName = "Belt" }, "Things/Pack", pack: true),
                MakeApparel(shell, null),
            };
            foreach (Apparel apparel in safe)
            {
                Assert.True(apparel.PawnCanWear(carrier));
                Assert.True(EquipmentUtility.CanEquip(apparel, carrier, out _));
                Assert.False(apparel.PawnCanWear(child));
                Assert.False(EquipmentUtility.CanEquip(apparel, child, out _));
            }

            // This item is on the same shell layer as the graphic-less safe item, and only its
            // worn graphic differs, yet the carrier may not wear it; the stub's CanEquip then
            // gives a reason.
            Apparel parka = MakeApparel(shell, "Things/Parka");
            Assert.False(parka.PawnCanWear(carrier));
            Assert.False(EquipmentUtility.CanEquip(parka, carrier, out string reason));
            Assert.NotNull(reason);
            Assert.Equal(DevelopmentalStage.Child, carrier.DevelopmentalStage);
        }

        [Fact]
        public void Carrier_gets_age_disabled_work_back_but_not_work_disabled_otherwise()
        {
            // Mining needs age 13, so it is disabled by age at ten; art sets no minimum age and is
            // disabled for the carrier only through its story list.
            var mining = new WorkTypeDef { defName = "Mining", minAge = 13 };
            var art = new WorkTypeDef { defName = "Art" };
            DefDatabase<WorkTypeDef>.Add(mining);
            DefDatabase<WorkTypeDef>.Add(art);
            Pawn carrier = Game.MakePawn(10f, Gender.Male, EternalYouth_Archon_Male);
            carrier.storyDisabledWorkTypes.Add(art);
            Pawn child = Game.MakePawn(10f, Gender.Male);

            // The carrier keeps only art disabled, and the plain child loses only mining.
            Assert.Equal(new[] { art }, carrier.GetDisabledWorkTypes());
            Assert.Equal(new[] { mining }, child.GetDisabledWorkTypes());
        }
    }
}
