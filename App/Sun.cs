/*
 * Wraps a scene Light so that intensity, colour temperature, tint and shadows can be set as plain
 * values. It aims the light through two generated parent transforms: the outer one yaws by azimuth
 * and the inner one pitches by altitude. A manual mode sets these angles from a single rotation
 * value instead.
 */
using UnityEngine;

public class Sun : MonoBehaviour, ISun
{
    [field: SerializeField] public Light SunLight { get; private set; }

    public float Intensity { get => SunLight.intensity; set => SunLight.intensity = value; }
    public float Temperature { get => SunLight.colorTemperature; set => SunLight.colorTemperature = value; }
    public Color Filter { get => SunLight.color; set => SunLight.color = value; }
    /// <summary>
    /// Turning shadows on always picks soft shadows. Any shadow type other than None reads back as
    /// true.
    /// </summary>
    public bool Shadows { get => SunLight.shadows != LightShadows.None; set => SunLight.shadows = value ? LightShadows.Soft : LightShadows.None; }

    Transform _sunAzimuth;
    Transform _sunAltitude;
    SunPosition.Position _position;

    public SunPosition.Position Position
    {
        get => _position;
        set
        {
            _position = value;
            // The yaw is the azimuth plus 180 degrees, so an azimuth of 90 gives a yaw of 270. The
            // null checks cover sets made before Awake has built the transforms.
            if (_sunAzimuth != null) _sunAzimuth.localEulerAngles = new Vector3(0, (float)(_position.Azimuth + 180), 0);
            if (_sunAltitude != null) _sunAltitude.localEulerAngles = new Vector3((float)_position.Altitude, 0, 0);
        }
    }

    /// <summary>
    /// Builds the hierarchy azimuth → altitude → this light with zeroed local rotation, then
    /// re-applies the stored position because earlier sets could not reach the transforms.
    /// </summary>
    private void Awake()
    {
        _sunAzimuth = new GameObject("_sunAzimuth").transform;
        _sunAltitude = new GameObject("_sunAltitude").transform;

        transform.SetParent(_sunAltitude, false);
        transform.localEulerAngles = Vector3.zero;

        _sunAltitude.SetParent(_sunAzimuth, false);

        Position = _position;
    }

    public void SetManualRotation(float rotation)
    {
        _sunAzimuth.localEulerAngles = new Vector3(0, -90, 0);
        // Yaw is fixed at -90, and pitch is rotation minus 90. For example, a rotation of 90 gives
        // a pitch of 0.
        _sunAltitude.localEulerAngles = new Vector3(rotation - 90, 0, 0);
    }
}
