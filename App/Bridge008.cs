// Bridge until 008_VALVIDEX/src/Extensions.cs joins the build (it needs the UI and TMPro stand-ins):
// its Material.SetKeyword, which SubObjectRenderFlags calls. Delete this file when Extensions.cs is in.
using UnityEngine;

public static class Bridge008
{
    public static void SetKeyword(this Material material, string keyword, bool enabled)
    {
        if (enabled)
            material.EnableKeyword(keyword);
        else
            material.DisableKeyword(keyword);
        material.SetFloat(keyword, enabled ? 1f : 0f);
    }
}
