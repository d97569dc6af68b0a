/*
 * Player shown at a transform or hidden, exposing its rig transform and a teleport-activated
 * event.
 */
using System;
using UnityEngine;

public interface IXRPlayer
{
    event Action<bool> OnTeleportActivated;

    void Show(VbTransform vbTransform);
    void Hide();
    Transform RigTransform { get; }
}
