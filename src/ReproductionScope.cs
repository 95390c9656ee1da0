/*
 * Per-thread nesting counter that marks a reproduction scope (fertility, pregnancy, surgery, ovum
 * and embryo checks). Leave never drops it below zero, so an extra Leave just leaves it at zero.
 */
using System;

namespace ArchiteEternalYouth
{
    public static class ReproductionScope
    {
        [ThreadStatic]
        private static int stack;

        public static bool active => stack > 0;

        public static void Enter() => stack++;
        public static void Leave() => stack = Math.Max(0, stack - 1);
    }
}
