/*
 * Transpiles GameConditionManager.DoConditionsUI so that, after each Brfalse instruction, the
 * condition at the current loop index is passed to ConditionChecker.CheckConditionType, which
 * opens the dialog only for moon weeks.
 */
using HarmonyLib;
using RimWorld;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Verse;

namespace MoonWeeks
{
    [HarmonyPatch(typeof(GameConditionManager), "DoConditionsUI")]
    public class Patch_GameConditionManager
    {
        public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            MethodInfo checker = AccessTools.Method(typeof(ConditionChecker), "CheckConditionType");
            FieldInfo activeConditions = AccessTools.Field(typeof(GameConditionManager), "activeConditions");
            MethodInfo getItem = AccessTools.Method(typeof(List<GameCondition>), "get_Item");

            List<CodeInstruction> codes = new List<CodeInstruction>(instructions);

            for (int i = 0; i < codes.Count; i++)
            {
                yield return codes[i];

                // After each Brfalse, the inserted code loads this manager's activeConditions
                // list, indexes it with local variable 1 and calls the checker. This requires
                // local 1 to hold the loop index at that point and the call to leave the stack
                // balanced.
                if (codes[i].opcode == OpCodes.Brfalse)
                {
                    yield return new CodeInstruction(OpCodes.Ldarg_0);
                    yield return new CodeInstruction(OpCodes.Ldfld, activeConditions);
                    yield return new CodeInstruction(OpCodes.Ldloc_1);
                    yield return new CodeInstruction(OpCodes.Callvirt, getItem);
                    yield return new CodeInstruction(OpCodes.Call, checker);
                }

            }
        }
    }
}
