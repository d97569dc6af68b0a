using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collects colliders on a layer within a screen rectangle and passes them to processHits.
/// </summary>
public interface IFrustumQueryController {
	void Activate(Camera camera, Rect screenRect, int layer, System.Action<HashSet<Collider>> processHits);
}
