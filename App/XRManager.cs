 /*
  * Toggles the view between desktop mode and an OpenVR headset at runtime. Start stores the main
  * camera's field of view and whether OpenVR is supported, and Update starts ChangeDevice on F8.
  * ChangeDevice swaps the loaded device over several frames, switches the MouseOrbit and
  * KeyboardController components between modes, and shifts the CameraOffset child to cancel the
  * camera jump that tracking causes.
  */
 using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;


public class XRManager : MonoBehaviour
{
    bool IsXRenabled;
    float FieldOfView;
    bool OpenVRSupported = false;
    Vector3 Offset;
    // Start is called before the first frame update
    void Start()
    {
        FieldOfView = Camera.main.fieldOfView;

        // List supported XR devices (may include desktop as empty device)
        foreach (string device in XRSettings.supportedDevices)
        {
            if (device == "OpenVR")
            {
                // Only the exact name "OpenVR" counts, and F8 does nothing without it.
                OpenVRSupported = true;
            }
            Debug.Log("XR device: " + device);
        }       

    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.F8)&&OpenVRSupported)
        {
            StartCoroutine(ChangeDevice());
        }
    }

    public bool IsVRSupported()
    {
        return OpenVRSupported;
    }

    public IEnumerator ChangeDevice()
    {
        if (!IsXRenabled)
        {
            Offset = Camera.main.transform.position;
            XRSettings.LoadDeviceByName("OpenVR");
            // The device finishes loading on the next frame, so the name check below runs after
            // that.
            yield return null;

            // MUST enable XRSettings.enabled after device is loaded
            if (XRSettings.loadedDeviceName == "OpenVR")
            {
                XRSettings.enabled = true;
                transform.transform.rotation = Quaternion.identity;
                yield return null;
                // For example, a camera at (0,1,-10) before and at (0,2.6,-10) after gives Offset
                // (0,1.6,0), and CameraOffset is moved back by that amount.
                Offset = Camera.main.transform.position - Offset;
                IsXRenabled = true;
                GetComponent<MouseOrbit>().enabled = false;
                GetComponent<KeyboardController>().SetVRMode(true);
                transform.Find("CameraOffset").transform.Translate(-Offset);
            }
        }
        else
        {
            XRSettings.LoadDeviceByName("None");
            yield return null;
            IsXRenabled = false;
            Camera.main.fieldOfView = FieldOfView;
            transform.transform.rotation = Quaternion.identity;
            GetComponent<MouseOrbit>().enabled = true;
            GetComponent<KeyboardController>().SetVRMode(false);
            // Undoes the earlier shift using the same Offset.
            transform.Find("CameraOffset").transform.Translate(Offset);
        }
    }

    public bool IsVRModeEnabled()
    {
        return IsXRenabled;
    }
}
