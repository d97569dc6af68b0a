/*
 * Mirrors the sectioning settings into global shader keywords and the clip plane. One keyword
 * follows IsClipping, and BIM, resource and GIS each get a keyword that is on only while clipping
 * is on and that category is cut. The constructor subscribes to each setting and syncs once;
 * Dispose turns clipping off and unsubscribes.
 */
using System;
using Deets;
using UnityEngine;

public class SectioningController : IDisposable
{
  public readonly ISectioningSettings SectionSettings;
  
  private const string ClippingShaderKeyword       = "_CLIPPING_ON";
  private const string ClippingBIMShaderKeyword    = "_BIM_CLIPPING_ON";
  private const string ClippingResourceShaderKeyword = "_RESOURCE_CLIPPING_ON";
  private const string ClippingGISShaderKeyword      = "_GIS_CLIPPING_ON";

  public SectioningController(ISectioningSettings sectionSettings)
  {
    SectionSettings = sectionSettings;

    SectionSettings.IsClipping.OnValueChanged += SetClipping;
    
    SectionSettings.CutBim.OnValueChanged += OnCutBim;
    SectionSettings.CutResource.OnValueChanged += OnCutResource;
    SectionSettings.CutGis.OnValueChanged += OnCutGIS;
    
    SectionSettings.ClippingData.OnValueChanged += OnClipTransformed;
    
    // Syncs the keywords with the initial settings, since no change event has fired yet.
    SetClipping();
  }

  public void Dispose()
  {
    // Set before unsubscribing, so SetClipping can still react to the change and turn the keywords
    // off.
    SectionSettings.IsClipping.Value = false;
    SectionSettings.IsClipping.OnValueChanged -= SetClipping;
    
    SectionSettings.CutBim.OnValueChanged -= OnCutBim;
    SectionSettings.CutResource.OnValueChanged -= OnCutResource;
    SectionSettings.CutGis.OnValueChanged -= OnCutGIS;
    
    SectionSettings.ClippingData.OnValueChanged -= OnClipTransformed;
  }

  /// <summary>
  /// Re-evaluates the category keywords too, because each of them depends on IsClipping.
  /// </summary>
  private void SetClipping()
  {
    OnCutBim();
    OnCutResource();
    OnCutGIS();
    if (SectionSettings.IsClipping)
      Shader.EnableKeyword(ClippingShaderKeyword);
    else
      Shader.DisableKeyword(ClippingShaderKeyword);
  }

  private void OnCutBim()
  {
    if (SectionSettings.IsClipping && SectionSettings.CutBim)
      Shader.EnableKeyword(ClippingBIMShaderKeyword);
    else
      Shader.DisableKeyword(ClippingBIMShaderKeyword);
  }

  private void OnCutResource()
  {
    if (SectionSettings.IsClipping && SectionSettings.CutResource)
      Shader.EnableKeyword(ClippingResourceShaderKeyword);
    else
      Shader.DisableKeyword(ClippingResourceShaderKeyword);
  }

  private void OnCutGIS()
  {
    if (SectionSettings.IsClipping && SectionSettings.CutGis)
      Shader.EnableKeyword(ClippingGISShaderKeyword);
    else
      Shader.DisableKeyword(ClippingGISShaderKeyword);
  }

  private void OnClipTransformed()
  {
    Vector3 origin = SectionSettings.ClippingData.Value.Position;
    // The plane normal points opposite to Direction; only one plane, at Position, is passed.
    Vector3 normal = -SectionSettings.ClippingData.Value.Direction;
    ClipPlaneHelper.SetClipPlanes(new[] { origin }, new[] { normal });
  }
}
