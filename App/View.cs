/*
 * A canvas view that is shown and hidden by activating its game object, raising OnShow and OnHide
 * as it goes. Hide also runs the OnHideOnce listeners a single time and discards pending
 * OnCancelOnce listeners. Cancel is wired to the close button in Awake and runs OnCancelOnce
 * before hiding. ShowAtMousePosition places the view at the cursor and flips it so it stays on
 * screen.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(GraphicRaycaster), typeof(Canvas))]
public class View : MonoBehaviour, IView, IPopupView
{
  public bool deactivateOnStart;

  [field: SerializeField]
  public Button CloseButton { get; private set; }

  [field: SerializeField]
  public RectTransform ContentRoot { get; private set; }
  
  public bool IsVisible
  {
    // Comparing this to null uses Unity's destroyed-object check, so a destroyed view reads as
    // hidden instead of throwing.
    get => this != null
      && gameObject.activeSelf;
    set
    {
      // Only an actual change calls Show or Hide, so setting the current value raises no events.
      if (IsVisible != value)
      {
        this.SetVisible(value);
      }
    }
  }
  
  public event Action OnShow = delegate { };
  public event Action OnHide = delegate { };
  public event Action OnHideOnce = delegate { };
  
  /// <summary>
  /// Invoked by <see cref="Cancel()"/> before the view is hidden.<br/>
  /// Cleared whenever <see cref="View.Hide()"/> is called.
  /// </summary>
  public event Action OnCancelOnce = delegate { };

  protected virtual void Awake()
  {
    if (CloseButton != null)
    {
      CloseButton.onClick.AddListener(Cancel);
    }
  }

  protected virtual void Start()
  {
    IsVisible = !deactivateOnStart;
  }

  protected virtual void OnEnable()
  {
    OnShow();
  }

  protected virtual void OnDisable()
  {
    OnHide();
  }

  public virtual void Show()
  {
    // Clearing the flag stops Start from hiding a view that was already shown before Start ran.
    if (deactivateOnStart)
    {
      deactivateOnStart = false;
    }

    gameObject.SetActive(true);
    OnShow();
  }

  public virtual void ShowAtMousePosition()
  {
    if (IsVisible)
    {
      return;
    }
    Show();
        
    var rt = GetComponent<RectTransform>();
    var rootCanvas = GetComponent<Canvas>().rootCanvas;
    var canvasRect = rootCanvas.GetComponent<RectTransform>();
    var screenRect = canvasRect.rect;
    var camera = rootCanvas.GetWorldCamera();
        
    
    RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, Input.mousePosition, camera, out var localPosition);
    rt.localPosition = localPosition;
    var rect = rt.rect;
    var anchoredPosition = rt.anchoredPosition;

    // Flips the view to the left of the cursor when its right edge would pass the canvas width,
    // and above the cursor when its bottom would drop below zero. Example: with canvas width 800,
    // x 700 and width 200, x becomes 500.
    if (anchoredPosition.x + rect.width > screenRect.width)
    {
      anchoredPosition.x -= rect.width;
    }

    
    if (anchoredPosition.y - rect.height < 0)
    {
      anchoredPosition.y += rect.height;
    }

    rt.anchoredPosition = anchoredPosition;
  }

  // ReSharper disable once MemberCanBeProtected.Global
  public virtual void Hide()
  {
    gameObject.SetActive(false);
    // Pending cancel listeners are discarded on every hide, so they only apply to the current
    // showing.
    OnCancelOnce = delegate { };
    OnHide();
    // These listeners run after OnHide and are then cleared, so each one runs for a single hide
    // only.
    Extensions.InvokeAndClear(ref OnHideOnce);
  }

  /// <summary>
  /// Usually called from <see cref="CloseButton"/>
  /// </summary>
  public virtual void Cancel()
  {
    OnCancelOnce();
    Hide();
  }
}
