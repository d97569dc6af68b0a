/*
 * Shows one toast: it slides the visual in from the right, counts its lifetime down while not
 * hovered, and slides out before calling back its owner. Initialize stores the data and callbacks,
 * then starts both the entry animation and the countdown. Closing, clicking the action and the
 * countdown ending all go through DestroySelf. Pointer enter and exit pause and resume the
 * countdown and report the new state to the owner, which uses it to hold the layout steady.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ToastViewItem : MonoBehaviour
{
    [field: SerializeField]
    public Button ActionButton { get; private set; }

    [field: SerializeField]
    public Button CloseButton { get; private set; }

    [field: SerializeField]
    public GameObject Action { get; private set; }

    [field: SerializeField]
    public GameObject OkayVisual { get; private set; }

    [field: SerializeField]
    public GameObject InfoVisual { get; private set; }

    [field: SerializeField]
    public GameObject ErrorVisual { get; private set; }

    [field: SerializeField]
    public RectTransform ToastVisual { get; private set; }

    [field: SerializeField]
    public PointerHandler ToastPointerHandler { get; private set; }

    [field: SerializeField]
    public TBInputLabel MessageText { get; private set; }

    [field: SerializeField]
    public TMP_Text ActionText { get; private set; }

    [field: SerializeField]
    public Image ProgressImage { get; private set; }

    public bool IsPaused { get; private set; }

    ToastData _toastData;

    Action<ToastViewItem> _onDestroyed;
    Action<ToastViewItem, bool> _onPauseStateChanged;

    /// <summary>
    /// Seconds left before the toast closes itself, starting from the duration enum's numeric
    /// value.
    /// </summary>
    float _remainingDuration;
    private const float _animationDuration = 0.3f;

    void Awake()
    {
        ActionButton.onClick.AddListener(DoActionAndClose);
        CloseButton.onClick.AddListener(DestroySelf);
        ToastPointerHandler.OnPointerEnter += OnPointerEnter;
        ToastPointerHandler.OnPointerExit += OnPointerExit;
    }

    public void Initialize(ToastData toastData, Action<ToastViewItem> onDestroyed, Action<ToastViewItem, bool> onPauseStateChanged)
    {
        // Places the visual one width to the right, so AnimateToastIn slides it back to x = 0.
        ToastVisual.anchoredPosition = new Vector2(ToastVisual.rect.width, 0);
        ToastVisual.gameObject.SetActive(true);
        name = toastData.Message;

        _toastData = toastData;
        _onDestroyed = onDestroyed;
        _onPauseStateChanged = onPauseStateChanged;
        _remainingDuration = (int)_toastData.Duration;

        MessageText.text = _toastData.Message;
        ActionText.text = _toastData.ActionName;
        // The action element is shown only when there is an action to run.
        Action.SetActive(_toastData.Action != null);
        OkayVisual.SetActive(_toastData.ToastType == Toast.ToastType.Success);
        InfoVisual.SetActive(_toastData.ToastType == Toast.ToastType.Info);
        ErrorVisual.SetActive(_toastData.ToastType == Toast.ToastType.Error);
        ProgressImage.fillAmount = 1;

        StartCoroutine(AnimateToastIn());
        StartCoroutine(ToastLifeTime());
    }

    void DoActionAndClose()
    {
        _toastData.Action?.Invoke();
        // Clearing the action stops it from running again if the button is pressed during the exit
        // animation.
        _toastData.Action = null;
        DestroySelf();
    }

    public void StopCoroutines()
    {
        StopAllCoroutines();
    }

    public void HideToast()
    {
        StopAllCoroutines();
        ToastVisual.gameObject.SetActive(false);
    }

    /// <summary>
    /// Stops the entry animation and the countdown before the exit starts, so two movements never
    /// compete for the position.
    /// </summary>
    void DestroySelf()
    {
        ProgressImage.fillAmount = 0;
        StopAllCoroutines();
        StartCoroutine(AnimateToastOutAndDestroy());
    }

    private IEnumerator ToastLifeTime()
    {
        float elapsed = 0f;
        while (_remainingDuration > 0f)
        {
            if (!IsPaused)
            {
                elapsed += Time.deltaTime;
                _remainingDuration -= Time.deltaTime;
                // The fill shows the share of time left: for Medium (3 s), 1.5 s in gives 0.5.
                ProgressImage.fillAmount = Mathf.Clamp01(_remainingDuration / (int)_toastData.Duration);
            }
            yield return null;
        }
        DestroySelf();
    }

    IEnumerator AnimateToastIn()
    {
        // The target is computed when this method is called, not when the coroutine first runs;
        // starting from x equal to the width, the target is 0.
        return AnimateToastMovement(ToastVisual.anchoredPosition.x - ToastVisual.rect.width);
    }

    private IEnumerator AnimateToastOutAndDestroy()
    {
        return AnimateToastMovement(ToastVisual.anchoredPosition.x + ToastVisual.rect.width, () => _onDestroyed?.Invoke(this));
    }

    /// <summary>
    /// Each frame lerps from the current x toward the target with a rising t, which eases the
    /// motion out. Once elapsed reaches the duration, t is at least 1, and Lerp clamps it, so the
    /// last frame lands exactly on targetX before onComplete runs.
    /// </summary>
    private IEnumerator AnimateToastMovement(float targetX, Action onComplete = null)
    {
        float elapsed = 0f;
        while (elapsed < _animationDuration)
        {
            elapsed += Time.deltaTime;
            var t = elapsed / _animationDuration;
            ToastVisual.anchoredPosition = new Vector2(Mathf.Lerp(ToastVisual.anchoredPosition.x, targetX, t), ToastVisual.anchoredPosition.y);
            yield return null;
        }
        onComplete?.Invoke();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        IsPaused = true;
        _onPauseStateChanged?.Invoke(this, true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        IsPaused = false;
        _onPauseStateChanged?.Invoke(this, false);
    }
}
