// Replacement for NativeAssemblerInjection's MethodUtil: hands the patching on to Harmony.
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace NativeAssemblerInjection
{
    public static class MethodUtil
    {
        private static readonly Dictionary<MethodBase, MethodBase> sources = new Dictionary<MethodBase, MethodBase>();

        [System.ThreadStatic]
        private static MethodBase running;

        // From now on every call of dest runs source, except the calls made while source runs.
        public static void ReplaceMethod(MethodBase source, MethodBase dest) {
            sources[dest] = source;
            new Harmony("NativeAssemblerInjection").Patch(dest,
                new HarmonyMethod(typeof (MethodUtil).GetMethod("Prefix", BindingFlags.NonPublic | BindingFlags.Static)));
        }

        private static bool Prefix(MethodBase __originalMethod, object __instance, object[] __args, ref object __result) {
            if (running == __originalMethod) {
                return true;
            }
            var outer = running;
            running = __originalMethod;
            try {
                __result = sources[__originalMethod].Invoke(__instance, __args);
            } finally {
                running = outer;
            }
            return false;
        }
    }
}
