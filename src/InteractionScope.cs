/*
 * Per-thread nesting counter that marks a romance scope. Leave never drops it below zero, so an
 * extra Leave just leaves it at zero.
 */
using System;

namespace ArchiteEternalYouth
{
    public static class InteractionScope
    {
        [ThreadStatic]
        private static int stack;

        public static bool active => stack > 0;

        public static void Enter() => stack++;
        public static void Leave() => stack = Math.Max(0, stack - 1);
    }
}
