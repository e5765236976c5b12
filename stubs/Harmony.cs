// Stand-in for Harmony.PatchAll(Type), a member of the mod loader's Harmony fork that is not served;
// it hands on to Lib.Harmony.
using System;

namespace HarmonyLib
{
    public static class HarmonyForkExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
