/*
 * Shows text on the attached TextMesh; the two-argument SetText also clears it after the given
 * seconds, measured by the wall clock each frame. A time of zero never clears.
 */
using UnityEngine;
using System;

public class HudController : MonoBehaviour {

    TextMesh Mesh;
    float TimeOut;
    DateTime SetTime;
    void Start () {
        Mesh = GetComponent<TextMesh> ();
    }

    void Update () {
        if (TimeOut != 0f) {
            if ((DateTime.Now - SetTime).TotalSeconds > TimeOut) {
                TimeOut = 0f;
                Mesh.text = "";
            }
        }
    }

    public void SetText (string text) {
        if (!Mesh)
            return;
        Mesh.text = text;
    }

    public void SetText (string text, float time) {
        Mesh.text = text;
        TimeOut = time;
        SetTime = DateTime.Now;
    }

}
