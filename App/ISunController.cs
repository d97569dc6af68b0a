/*
 * Raises a bool event when night is toggled.
 */
using System;
using UnityEngine;

public interface ISunController
{
	event Action<bool> OnNightToggled;

}
