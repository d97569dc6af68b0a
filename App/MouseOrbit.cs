/*
 * Drives the camera with the mouse. A left click logs the identifier and property sets of the
 * picked instance and starts orbiting about the point under the cursor. A right drag looks around
 * in place, a middle drag pans, and the scroll wheel zooms toward the cursor. Update reads button
 * presses and asks the viewer for hits to set the pivot and the Multiplier; LateUpdate applies the
 * motion while the buttons are held. SetEnabled stops only LateUpdate, so clicks are still handled
 * and logged.
 */
using UnityEngine;
using Brimeto.Technology.TrimBim; 

public class MouseOrbit : MonoBehaviour {

	public float turnSpeed;
	public float panSpeed;
	public float zoomSpeed;

    bool IsEnabled = true;
	
	private Vector3 MouseOrigin;
	private bool IsPanning;
	private bool IsRotating;
	private bool IsLookAround;
	private Vector3 RotatePoint;
	private float CamZoom;
	/// <summary>
	/// Scales all motion through _movementMulti. It is 2 while orbiting and 1 while looking around;
	/// for panning and zooming it is the camera-to-hit distance, floored at 1, so distant targets
	/// move faster.
	/// </summary>
	private float Multiplier;
	private TrimBimViewer Viewer;

    void Start () {
        Viewer = FindObjectOfType<TrimBimViewer> ();
    }

    public void SetEnabled (bool enabled) {
		IsEnabled = enabled;
	}

	private void Update () {
		var ray = UnityEngine.Camera.main.ScreenPointToRay (Input.mousePosition);

        if (Input.GetMouseButtonDown (0)) {
            // The selection's first item is the identifier, matched by runtime type below, and its
            // second is the property sets. Nothing is logged when nothing is picked.
            if (Viewer.SelectInstance (ray, out var selection)) {
                var sb = new System.Text.StringBuilder ();
                // Identifier types not listed add no line, leaving only the property sets in the
                // log.
                switch (selection.Item1) {
                case DwgHandleIdentifier guid:
                    sb.AppendLine ($"GUID (DWG): {guid}");
                    break;
                case GuidIdentifier guid:
                    sb.AppendLine ($"GUID (IFC): {guid.AsIfcString ()}");
                    sb.AppendLine ($"GUID (MS): {guid.Guid}");
                    break;
                case SpatialHashIdentifier guid:
                    sb.AppendLine ($"GUID (SH): {guid}");
                    break;
                case NoIdentifier guid:
                    sb.AppendLine ($"GUID (None): {guid}");
                    break;
                case StringIdentifier guid:
                    sb.AppendLine ($"GUID (String): {guid}");
                    break;
                }
                foreach (var propertySet in selection.Item2) {
                    sb.AppendLine (propertySet.Name);
                    foreach (var property in propertySet.Properties) {
                        sb.AppendLine ($"\t{property}");
                    }
                }
                Debug.Log (sb);
            }
			MouseOrigin = Input.mousePosition;
            // The query gets the ray origin and a point one unit along the ray. Orbiting starts
            // only on a hit, and the pivot is the hit's first item.
            if (Viewer.GetControllerFocusDetails (ray.origin, ray.origin + ray.direction, out var hit)) {
                RotatePoint = hit.Item1;
            	Multiplier = 2f;
                IsRotating = true;
            }
		}
		// Look-around needs no hit, unlike orbiting and panning.
		if (Input.GetMouseButtonDown (1)) {
			MouseOrigin = Input.mousePosition;
			Multiplier = 1f;
			IsLookAround = true;
		}
		if (Input.GetMouseButtonDown (2)) {
			MouseOrigin = Input.mousePosition;
            if (Viewer.GetControllerFocusDetails (ray.origin, ray.origin + ray.direction, out var hit)) {
				// For example, a hit 20 units away gives Multiplier 20, so a mouse delta of 1 pans
				// 20 × 0.05 × panSpeed = panSpeed units.
				Multiplier = (Camera.main.transform.position - hit.Item1).magnitude;
				if (Multiplier < 1f)
					Multiplier = 1f;
				IsPanning = true;
			}
		}
		// Scroll input builds up in CamZoom, and LateUpdate applies it and then cuts it to a
		// quarter. A step of 0.1 is applied once and falls to 0.025, which the next Update clears.
		// A total of 0.05 or less is cleared before LateUpdate sees it.
		CamZoom += Input.GetAxis ("Mouse ScrollWheel");
		var absZoom = Mathf.Abs (CamZoom);
		if (absZoom > 0.05f) {
			MouseOrigin = Input.mousePosition;
			// With z set to 1, ScreenToWorldPoint gives the point one unit in front of the camera
			// under the cursor, which sets the zoom direction.
			MouseOrigin.z = 1;
            if (Viewer.GetControllerFocusDetails (ray.origin, ray.origin + ray.direction, out var hit)) {
				Multiplier = (Camera.main.transform.position - hit.Item1).magnitude;
				if (Multiplier < 1f)
					Multiplier = 1f;
			}
		} else {
			CamZoom = 0f;
		}
	}

	private void LateUpdate () {
		if (!IsEnabled) {
            return;
		}
		// Each mode lasts only while its button stays held.
		if (!Input.GetMouseButton (1))
            IsLookAround = false;
		if (!Input.GetMouseButton (2))
            IsPanning = false;
		if (!Input.GetMouseButton (0))
            IsRotating = false;
        // With Multiplier 2 while orbiting, a raw mouse delta of 1 turns by 0.1 × turnSpeed
        // degrees.
        var _movementMulti = 0.05f * Multiplier;
		if (IsRotating) {
            // Uses the raw per-frame mouse axis deltas rather than screen positions.
            var Delta = new Vector3 (Input.GetAxisRaw ("Mouse X"), Input.GetAxisRaw ("Mouse Y"), Input.mousePosition.z);
			var turnRight = -Delta.y * turnSpeed * _movementMulti;
			// Pitch is skipped when forward.y is beyond ±0.9 and the turn would go further. Yaw
			// about world up always applies, circling RotatePoint.
			if (!(transform.forward.y > 0.9f && turnRight < 0)
				&& !(transform.forward.y < -0.9f && turnRight > 0))
				transform.RotateAround (RotatePoint, transform.right, turnRight);
			transform.RotateAround (RotatePoint, Vector3.up, Delta.x * turnSpeed * _movementMulti);
			MouseOrigin = Input.mousePosition;
        }
        if (IsLookAround) {
			var Delta = new Vector3 (Input.GetAxisRaw ("Mouse X"), Input.GetAxisRaw ("Mouse Y"), Input.mousePosition.z);
			// Signs are opposite to orbiting, and the pivot is the camera's own position, so the
			// view turns instead of circling a target.
			var turnRight = Delta.y * turnSpeed * _movementMulti;
			if (!(transform.forward.y > 0.9f && turnRight < 0) 
				&& !(transform.forward.y < -0.9f && turnRight > 0))
				transform.RotateAround (transform.position, transform.right, turnRight);
			transform.RotateAround (transform.position, Vector3.up, -Delta.x * turnSpeed * _movementMulti);
			MouseOrigin = Input.mousePosition;
		}
        if (IsPanning) {
            var Delta = new Vector3 (Input.GetAxisRaw ("Mouse X"), Input.GetAxisRaw ("Mouse Y"), Input.mousePosition.z);
			// Negated so the scene follows the cursor: dragging right moves the camera left in its
			// own plane.
			var pan = -new Vector3(
				Delta.x * panSpeed * _movementMulti,
				Delta.y * panSpeed * _movementMulti,
				0
			);
            transform.Translate (pan, Space.Self);
            MouseOrigin = Input.mousePosition;
        }
        if (CamZoom != 0f) { 
			// Moves along the line from the camera toward the point under the cursor; positive
			// scroll moves toward it.
			var direction = (UnityEngine.Camera.main.ScreenToWorldPoint (MouseOrigin) - Camera.main.transform.position).normalized;
			direction *= CamZoom * zoomSpeed * _movementMulti;
			transform.Translate (direction, Space.World);
			CamZoom *= 0.25f;
		}
    }
}
