/*
 * Applies every Harmony patch class in this assembly once at game startup under one fixed Harmony
 * ID, then logs a confirmation message.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace ArchiteEternalYouth
{
    [StaticConstructorOnStartup]
    public static class EternalYouth_Initialization
    {
        static EternalYouth_Initialization()
        {
            new Harmony("com.archite.eternalyouth").PatchAll();
            Log.Message("[ArchiteEternalYouth] High-performance Harmony patches with full comments applied successfully.");
        }
    }
}
