/*
 * Reads the MSAA sample count from the active Universal Render Pipeline asset.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public static class RenderingPipelineUtils {
  public static int GetRenderPipelineAntiAliasing() {
    return (GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset).msaaSampleCount;
  }
}
