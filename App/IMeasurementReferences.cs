/*
 * Requires a lowercase transform property, matching the one on a Unity Component.
 */
using UnityEngine;

public interface IMeasurementReferences {
   Transform transform { get; }
}
