/*
 * A pointer tool and selectable that is placed by position and normal, hit-tested by a ray, shown,
 * hidden and reset.
 */
using Deets;
using UnityEngine;

public interface ISectioningTool : IPointerTool, ISelectable
{
    Collider[] Colliders { get; }
    bool IsPlaced { get; }
    /// <summary>
    /// The only settable state here; placement itself goes through Place.
    /// </summary>
    bool IsBeingPlaced { get; set;  }
    bool IsActive { get; }
    bool HitTest(Ray ray);
    void Place(Vector3 pos, Vector3 normal);
    void ResetTool();
    void Show();
    void Hide();
}
