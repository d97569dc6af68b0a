/*
 * Moves and turns this object each frame from keyboard or gamepad input. The keyboard is tried
 * first, and joystick axes are read only when no keyboard move or turn happened this frame. Both
 * paths go through Move, which scales translation by the model size outside VR, and Rotate, and
 * both of these set IsMoving. F or the right bumper toggles IsGravity. VR mode slows keyboard
 * movement and turns off pitching.
 */
using UnityEngine;

public class KeyboardController : MonoBehaviour {

    bool isVR;
    bool EnableJoysticks = true;
    bool IsMoving;
    float ModelSize = 10f;

    public bool IsGravity;

    void Start () {
        DetectJoysticks ();
    }

    void Update () {
        // IsMoving is reset each frame so that any keyboard Move or Rotate can suppress joystick
        // handling. On the frame F is pressed the keyboard path is skipped, so joystick input may
        // still run.
        IsMoving = false;
        if (Input.GetKeyDown (KeyCode.F)) {
            IsGravity = !IsGravity;
        } else {
            KeyboardMovement ();
        }
        if (!IsMoving && EnableJoysticks) {
            JoystickMovement ();
        }
    }

    void DetectJoysticks () {
        // An empty name in any slot turns joystick handling off, and nothing here sets
        // EnableJoysticks back to true.
        foreach (string name in Input.GetJoystickNames ()) {
            Debug.Log ("Found joystick: " + name);
            if (name.Length == 0) {
                EnableJoysticks = false;
            }
        }
    }

    public void SetModelSize (float size) {
        // Stored as a tenth of the given size, so SetModelSize(50) makes Move scale deltas by 5
        // outside VR.
        ModelSize = size / 10f;
    }

    public void SetVRMode (bool mode) {
        isVR = mode;
    }

    void JoystickMovement () {
        float RotateSpeed = 75f * Time.deltaTime;
        float MovingSpeed = 2f * Time.deltaTime;
        float FloatSpeed = 1f * Time.deltaTime;

        // Cubing keeps each axis's sign and its -1..1 range but damps small deflections: 0.5
        // becomes 0.125, so slight stick offsets barely move the view.
        float HorizontalAxis = Mathf.Pow (Input.GetAxis ("HorizontalAxis"), 3f);
        float VerticalAxis = Mathf.Pow (Input.GetAxis ("VerticalAxis"), 3f);
        float HorizontalAxis2 = Mathf.Pow (Input.GetAxis ("HorizontalAxis2"), 3f);
        float VerticalAxis2 = Mathf.Pow (Input.GetAxis ("VerticalAxis2"), 3f);
        float RightTrigger = Mathf.Pow (Input.GetAxis ("RightTrigger"), 3f);
        // Negated so that, for input of the same sign, the left trigger moves opposite to the
        // right trigger.
        float LeftTrigger = -Mathf.Pow (Input.GetAxis ("LeftTrigger"), 3f);
        if (Input.GetButton ("LeftStickButton")) {
            MovingSpeed *= 3f;
            FloatSpeed *= 3f;
        }

        // Directions come from the main camera, not this transform, and include its vertical tilt,
        // so pushing forward while looking down also descends.
        Vector3 KeyControlsMove = Camera.main.transform.right * HorizontalAxis + Camera.main.transform.forward * VerticalAxis;
        float motorVelocity = KeyControlsMove.magnitude;
        if (motorVelocity != 0f) {
            Move (KeyControlsMove.normalized * motorVelocity * MovingSpeed);
        }
        if (RightTrigger != 0f) {
            Move (Vector3.up * FloatSpeed * RightTrigger);
        }
        if (LeftTrigger != 0f) {
            Move (Vector3.up * FloatSpeed * LeftTrigger);
        }
        if (HorizontalAxis2 != 0f) {
            Rotate (RotateSpeed * HorizontalAxis2, Vector3.up);
        }
        // Positive rotation about transform.right pitches the view down, so each direction is
        // refused only once forward.y passes 0.9 that way, about 64 degrees. Pitch is skipped
        // entirely in VR.
        if (VerticalAxis2 > 0f && transform.forward.y >= -0.9f && !isVR) {
            Rotate (RotateSpeed * VerticalAxis2, transform.right);
        } else if (VerticalAxis2 < 0f && transform.forward.y <= 0.9f && !isVR) {
            Rotate (RotateSpeed * VerticalAxis2, transform.right);
        }
        if (Input.GetButtonDown ("RightBumper")) {
            IsGravity = !IsGravity;
        }
    }

    float HorizontalKeyboard () {
        if (Input.GetKey (KeyCode.D))
            return 1f;
        if (Input.GetKey (KeyCode.A))
            return -1f;
        return 0f;
    }

    float VerticalKeyboard () {
        if (Input.GetKey (KeyCode.W))
            return 1f;
        if (Input.GetKey (KeyCode.S))
            return -1f;
        return 0f;
    }

    void KeyboardMovement () {
        // Per-second speeds multiplied by Time.deltaTime: 3 by default, 6 with LeftShift, 1 in VR
        // without LeftShift.
        float spead = 3f;
        float rotateSpead = 30f;
        if (isVR && !Input.GetKey (KeyCode.LeftShift)) {
            spead = 1;
        } else if (Input.GetKey (KeyCode.LeftShift)) {
            spead = 6;
        }
        float verticalMotor = VerticalKeyboard ();
        float horionalMotor = HorizontalKeyboard ();
        // With W and D both held and the camera axes perpendicular, the vector's magnitude is
        // about 1.41, so diagonal movement is faster.
        Vector3 KeyControlsMove = Camera.main.transform.right * horionalMotor + Camera.main.transform.forward * verticalMotor;
        float motorVelocity = KeyControlsMove.magnitude;

        if (motorVelocity != 0f) {
            Move (KeyControlsMove.normalized * motorVelocity * spead * Time.deltaTime);
        }
        if (Input.GetKey (KeyCode.E)) {
            Move (Vector3.up * spead * Time.deltaTime);
        } else if (Input.GetKey (KeyCode.Q)) {
            Move ((-Vector3.up) * spead * Time.deltaTime);
        }

        // UpArrow applies a negative angle to pitch up and is refused once forward.y exceeds 0.9;
        // DownArrow mirrors this.
        if (Input.GetKey (KeyCode.UpArrow) && !isVR) {
            if (transform.forward.y <= 0.9f) {
                Rotate ((-Time.deltaTime) * rotateSpead, transform.right);
            }
        } else if (Input.GetKey (KeyCode.DownArrow) && !isVR) {
            if (transform.forward.y >= -0.9f) {
                Rotate (Time.deltaTime * rotateSpead, transform.right);
            }
        }
        // Z and X yaw about world up at 30 degrees per second, in VR as well.
        if (Input.GetKey (KeyCode.Z)) {
            Rotate ((-Time.deltaTime) * rotateSpead, Vector3.up);
        } else if (Input.GetKey (KeyCode.X)) {
            Rotate (Time.deltaTime * rotateSpead, Vector3.up);
        }
    }

    void Move (Vector3 delta) {
        // Outside VR the delta is multiplied by ModelSize (default 10); in VR it is applied
        // unscaled. Translation is in world space to match the camera-relative directions.
        float spead = ModelSize;
        if (isVR) {
            spead = 1f;
        }
        transform.Translate (delta * spead, Space.World);
        IsMoving = true;
    }

    void Rotate (float amount, Vector3 axis) {
        // Turns in place about this object's own position; the angle is in degrees.
        transform.RotateAround (transform.position, axis, amount);
        IsMoving = true;
    }
}
