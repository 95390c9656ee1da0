/*
 * Base gene that caps biological age, forces a sex and attaches an info condition once the pawn is
 * past the baby stage; two subclasses supply the sex and the condition def. The work runs only
 * once. PostAdd tries it immediately, and while the pawn is still a baby the tick handler retries
 * once an in-game hour, on a hash interval, until it succeeds. The saved flag stops it from rerunning after a
 * load, and removing the gene removes the condition.
 */
using RimWorld;
using Verse;

namespace ArchiteEternalYouth
{
    public abstract class Gene_EternalYouth : Gene
    {
        /// <summary>
        /// Set once CheckTransform gets past the baby check; saved with the pawn so a reload
        /// doesn't repeat the change.
        /// </summary>
        private bool initialized;

        protected abstract Gender TargetGender { get; }
        protected abstract HediffDef InfoHediff { get; }

        public override void PostAdd()
        {
            base.PostAdd();
            initialized = false;
            CheckTransform();
        }

        public override void TickInterval(int delta)
        {
            base.TickInterval(delta);
            // IsHashIntervalTick offsets the interval by the pawn's hash, so pawns waiting to
            // initialise don't all retry on the same tick.
            if (Active && !initialized && pawn.IsHashIntervalTick(GenDate.TicksPerHour, delta))
            {
                CheckTransform();
            }
        }

        private void CheckTransform()
        {
            if (pawn == null || !Active) return;

            // 婴儿阶段暂不初始化，等待成长后再处理
            if (pawn.ageTracker?.CurLifeStage?.developmentalStage == DevelopmentalStage.Baby)
                return;

            // Set before the changes below, so everything that follows runs at most once per gene.
            initialized = true;

            // 将生物年龄锁定为 13 岁
            if (pawn.ageTracker.AgeBiologicalYears > 13)
            {
                // Only ages above 13 are clamped, and younger pawns keep their age. Because the
                // flag stops reruns, aging after this point is not undone by this class.
                pawn.ageTracker.AgeBiologicalTicks = 46800000L;
            }

            // 性别转换
            if (pawn.gender != TargetGender)
            {
                pawn.gender = TargetGender;
                // The new gender only shows once the pawn's render graphics are rebuilt.
                pawn.Drawer.renderer.SetAllGraphicsDirty();
                Log.Message($"[ArchiteEternalYouth] {pawn.NameShortColored} transformed into {TargetGender} by Archite gene.");
            }

            // 添加信息面板 Hediff
            if (!pawn.health.hediffSet.HasHediff(InfoHediff))
            {
                // The condition is added only when missing, so a second gene or a reload doesn't
                // stack copies.
                pawn.health.AddHediff(InfoHediff);
            }
        }

        public override void PostRemove()
        {
            base.PostRemove();
            // Only the first condition of this def is removed.
            Hediff hediff = pawn.health.hediffSet.GetFirstHediffOfDef(InfoHediff);
            if (hediff != null)
            {
                pawn.health.RemoveHediff(hediff);
            }
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref initialized, "initialized", false);
        }
    }

    public class Gene_EternalYouth_Male : Gene_EternalYouth
    {
        protected override Gender TargetGender => Gender.Male;
        protected override HediffDef InfoHediff => EternalYouth_GeneDefOf.EternalYouth_Archon_MaleHediff;
    }

    public class Gene_EternalYouth_Female : Gene_EternalYouth
    {
        protected override Gender TargetGender => Gender.Female;
        protected override HediffDef InfoHediff => EternalYouth_GeneDefOf.EternalYouth_Archon_FemaleHediff;
    }
}
