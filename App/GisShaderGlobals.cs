/*
 * Wraps shader globals for overall alpha, base-map alpha and the terrain-normals keyword,
 * resetting them to full alpha with normals on at startup and after each scene load.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

public static class GisShaderGlobals {
  public static readonly GlobalKeyword TerrainNormalsKeyword = GlobalKeyword.Create(GisShaderGlobals.TerrainNormalsName);
  public const string GlobalAlphaName = "_GlobalAlpha";
  public const string BaseMapAlphaName = "_BaseMapAlpha";
  public const string TerrainNormalsName = "_TERRAIN_NORMALS";

  public static float GlobalAlpha {
    get => Shader.GetGlobalFloat(GlobalAlphaName);
    // Values are clamped to 0..1 on write, so setting 1.5 stores 1 and setting -0.2 stores 0.
    set => Shader.SetGlobalFloat(GlobalAlphaName, Mathf.Clamp01(value));
  }

  public static float BaseAlpha {
    get => Shader.GetGlobalFloat(BaseMapAlphaName);
    set => Shader.SetGlobalFloat(BaseMapAlphaName, Mathf.Clamp01(value));
  }

  public static bool TerrainNormals {
    get => Shader.IsKeywordEnabled(TerrainNormalsKeyword);
    set => Shader.SetKeyword(TerrainNormalsKeyword, value);
  }

  [RuntimeInitializeOnLoadMethod]
  static void Initialize() {
    SetDefaults();
    SceneManager.OnSceneLoaded += delegate { 
      SetDefaults();
    };
  }

  static void SetDefaults() {
    GlobalAlpha = 1;
    BaseAlpha = 1;
    TerrainNormals = true;
  }
}
