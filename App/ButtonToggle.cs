/*
 * Presents a two-state toggle by showing one of two graphics, and raises OnClick or OnDoubleClick
 * from a single Button. IsOn is read from the on graphic's active flag; setting it swaps both
 * graphics, retargets the button's transition graphic and has styled children recolour. Awake only
 * makes the off graphic mirror the on graphic and wires the click handler.
 */
using VALVIDEX.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ButtonToggle : MonoBehaviour
{
    public UnityEvent OnDoubleClick = new();
    public UnityEvent OnClick = new();

    private const double DoubleClickPeriod = 0.25;
    private const int DoubleClickFrames = 3;
    /// <summary>
    /// NaN makes the time test false until a click has been recorded, since any comparison with NaN
    /// is false.
    /// </summary>
    private double _lastClickTime = double.NaN;
    private int _lastClickFrame = -1;

    [field: Header("Button")]
    [field: SerializeField] public Button Button { get; private set; }

    [field: Header("Graphics")]
    [field: SerializeField] public Graphic OnGraphic { get; private set; }
    [field: SerializeField] public Graphic OffGraphic { get; private set; }

    protected virtual void OnValidate()
    {
        if (Button == null)
        {
            Button = GetComponentInChildren<Button>();
        }
    }

    protected virtual void Awake()
    {
        OffGraphic.gameObject.SetActive(!OnGraphic.gameObject.activeSelf);
        Button.onClick.AddListener(HandleClick);
    }

    public bool IsOn
    {
        get => OnGraphic.gameObject.activeSelf;
        set
        {
            OnGraphic.gameObject.SetActive(value);
            OffGraphic.gameObject.SetActive(!value);
            Button.targetGraphic = value ? OnGraphic : OffGraphic;
            SetChildrenStyles();
        }
    }

    private void HandleClick()
    {
        int frame = Time.frameCount;
        double time = Time.timeSinceLevelLoadAsDouble;
        // Either test alone counts as a double click: after a click at frame 100 and time 5.0, one
        // at frame 102 doubles (103 > 102), and one at frame 110 and time 5.2 doubles (5.25 >
        // 5.2).
        if (_lastClickFrame + DoubleClickFrames > frame || _lastClickTime + DoubleClickPeriod > time)
        {
            OnDoubleClick.Invoke();
        }
        else
        {
            OnClick.Invoke();
        }
        _lastClickFrame = frame;
        _lastClickTime = time;
    }

    private void SetChildrenStyles()
    {
        List<IStyledElement> elements = ObjectPool.AcquireList<IStyledElement>(0);
        // Inactive children are included, so the hidden graphic's styled elements are recoloured
        // too.
        GetComponentsInChildren(true, elements);
        foreach (IStyledElement element in elements)
        {
            element.UpdateColor();
        }
        ObjectPool.Release(elements);
    }
}
