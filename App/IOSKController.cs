/*
 * Attempts to open the OSK and returns whether it succeeded.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface IOSKController {
	bool TryOpenOSK();
}
