/*
 * Writes a frame-rate reading to the TMP_Text on the same object, at most once every
 * _hudRefreshRate seconds of unscaled time.
 */
using TMPro;
using UnityEngine;

public class ShowFPS : MonoBehaviour
{
    [SerializeField]
    private float _hudRefreshRate = 1f;

    private TMP_Text _fpsText;

    private const int _fpsCap = 100;

    private float _timer;

    private void Start()
    {
        _fpsText = GetComponent<TMP_Text>();
    }

    private void Update()
    {
        if (Time.unscaledTime > _timer)
        {
            // Based on the last frame alone and truncated; a 0.016 s frame gives 62.
            int fps = (int)(1f / Time.unscaledDeltaTime);
            _fpsText.text = "FPS: " + fps;
            _timer = Time.unscaledTime + _hudRefreshRate;
        }
    }
}
