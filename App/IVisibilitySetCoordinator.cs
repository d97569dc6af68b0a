/*
 * Sets the visibility set list, reacts to a quality for some sets, and stops tracking and clears.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IVisibilitySetCoordinator 
{
	void OnVisibilitySetQuality(List<VisibilitySet> sets, VisibilitySetQuality quality);
	void SetVisibilitySets(List<VisibilitySet> visibilitySets);
	void StopTrackingAndClear();
}
