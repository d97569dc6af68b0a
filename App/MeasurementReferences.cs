/*
 * Component that exposes its own transform through the measurement references interface.
 */
using UnityEngine;


public sealed class MeasurementReferences : MonoBehaviour, IMeasurementReferences
{
	Transform IMeasurementReferences.transform => transform;
}
