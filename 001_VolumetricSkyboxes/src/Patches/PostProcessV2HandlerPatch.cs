/*
 * Harmony patches that let the background camera share the post-processing render targets and keep
 * post-processing setup off the portal camera. After the handler builds or prepares its buffers,
 * the postfixes point the background camera at the same colour and depth buffers. The transpiler
 * adds an early check at the start of the pre-render callback that sends the portal camera
 * straight to the callback's first branch target. The background camera is found by name under the
 * main camera and cached.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace VolumetricSkyboxes.Patches;

[HarmonyPatch]
public class PostProcessV2HandlerPatch {
  private static Camera m_backgroundCam;

  [HarmonyPostfix]
  [HarmonyPatch(typeof(PostProcessV2_Handler), nameof(PostProcessV2_Handler.SetupRTs))]
  [HarmonyPriority(401)]
  public static void PostProcessV2_Handler_SetupRTs_Postfix(PostProcessV2_Handler __instance,
    RenderBuffer[] ___buffers, RenderTexture ___depthBuffer, Material ___screenNormal,
    ref bool ___reinitializeTextures) {
    if (GetBackgroundCamera() == null) {
      return;
    }

    // The background camera draws into the same colour and depth targets as the main camera, so
    // its output is composited with the main image.
    GetBackgroundCamera().SetTargetBuffers(___buffers, ___depthBuffer.depthBuffer);
    ___screenNormal.SetTexture("_DepthBuffer", ___depthBuffer);
  }

  [HarmonyTranspiler]
  [HarmonyPatch(typeof(PostProcessV2_Handler), nameof(PostProcessV2_Handler.OnPreRenderCallback))]
  public static IEnumerable<CodeInstruction> PostProcessV2_Handler_OnPreRenderCallback_Transpiler(
    IEnumerable<CodeInstruction> instructions) {
    List<CodeInstruction> newInstructions = new List<CodeInstruction>(instructions);

    MethodInfo equalityOperator = AccessTools.Method(typeof(Object), "op_Equality",
      new[] { typeof(Object), typeof(Object) });

    FieldInfo portalCameraField = AccessTools.Field(typeof(VolumetricSkyboxesPlugin), nameof(VolumetricSkyboxesPlugin.PortalCamera));

    Label retLabel = default;

    // Takes the target of the first branch-if-true in the method, and the check inserted below
    // jumps to that same label.
    foreach (CodeInstruction instruction in newInstructions) {
      if (instruction.opcode != OpCodes.Brtrue && instruction.opcode != OpCodes.Brtrue_S) {
        continue;
      }

      retLabel = (Label)instruction.operand;

      break;
    }

    newInstructions.InsertRange(0, [
      new CodeInstruction(OpCodes.Ldarg_1), // load Camera cam
      new CodeInstruction(OpCodes.Ldsfld, portalCameraField), // load VolumetricSkyboxesPlugin.PortalCamera
      new CodeInstruction(OpCodes.Call, equalityOperator), // call cam == VolumetricSkyboxesPlugin.PortalCamera
      new CodeInstruction(OpCodes.Brtrue, retLabel) // if (cam == VolumetricSkyboxesPlugin.PortalCamera) jump to the original branch target
    ]);

    return newInstructions;
  }

  [HarmonyPostfix]
  [HarmonyPatch(typeof(PostProcessV2_Handler), nameof(PostProcessV2_Handler.OnPreRenderCallback))]
  [HarmonyPriority(402)]
  public static void PostProcessV2_Handler_OnPreRenderCallback_Postfix(PostProcessV2_Handler __instance,
    RenderBuffer[] ___buffers, RenderTexture ___depthBuffer) {
    if (GetBackgroundCamera() == null) {
      return;
    }

    // Runs on every pre-render so the background camera stays bound to the current buffers.
    GetBackgroundCamera().SetTargetBuffers(___buffers, ___depthBuffer.depthBuffer);
  }

  private static Camera GetBackgroundCamera() {
    // Unity's null check is false for a destroyed camera, so a new lookup is made after the cached
    // one is destroyed.
    if (m_backgroundCam != null) {
      return m_backgroundCam;
    }

    m_backgroundCam = MonoSingleton<CameraController>.Instance?.cam?.transform.Find("Background Camera")?.GetComponent<Camera>();

    return m_backgroundCam;
  }
}
