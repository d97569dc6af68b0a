/*
 * Confirms a generic raycast hit against the TrimBim model's own raycast. It stores the instance
 * id only when both distances agree.
 */
using VALVIDEX.Utility;
using Brimeto.Technology.TrimBim.Unity;
using UnityEngine;

public class TrimBimHitTester : HitTester {
  TrimBimModel _model;

  public TrimBimHitTester(IProjectObject behaviour) : base(behaviour) { }

  public override bool IsHitVisible(ref VBRaycastHit hit) {
    // The model is looked up lazily and cached once found.
    if (_model || ProjectObject.TryGetComponent(out _model)) {
      _model.Raycast(hit.Ray, out Brimeto.Technology.TrimBim.Unity.RaycastHit vbHit);
      if (vbHit != null && vbHit.InstanceID != -1
                       && Mathf.Approximately(hit.Distance, (float)vbHit.Distance)) {
        hit.InstanceId = vbHit.InstanceID;
        return true;
      }
    }
    return false;
  }
}
