/*
 * Shows one on-screen label for a location marker: a panel with text, a tail and a line from the
 * panel, all tinted one colour. A toggle selects the label within a group. Toggling on shows the
 * panel in the main colour; toggling off hides it and switches to the light colour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class LocationMarkerItem : MonoBehaviour
{
    [field: Header("Line Renderer")]
    [field: SerializeField]
    public UILineRenderer LineRenderer { get; private set; }  

    [field: Header("Transforms")]
    [field: SerializeField]
    public RectTransform Panel { get; private set; }
    [field: SerializeField]
    public RectTransform Tail { get; private set; }

    [field: Header("Graphics")]
    [field: SerializeField]
    public Graphic PanelBorderGraphic { get; private set; }
    [field: SerializeField]
    public Graphic TailBorderGraphic { get; private set; }

    [field: Header("Texts")]
    [field: SerializeField]
    public TMP_Text Label { get; private set; }

    [field: Header("Toggle")]
    [field: SerializeField]
    public Toggle MainToggle { get; private set; }

    private void Awake()
    {
        SetColor(ColourHelper.ReviewColour);
    }

    public void UpdateRenderer()
    {
        // Moves the line's first point to the panel's bottom centre; for example, anchored (0,100)
        // with height 40 gives (0,80). Editing the points array in place needs SetVerticesDirty so
        // the mesh is rebuilt.
        LineRenderer.Points[0] = Panel.anchoredPosition + Vector2.down * Panel.sizeDelta.y / 2;
        LineRenderer.SetVerticesDirty();
    }

    public void SetLabel(string label)
    {
        Label.text = label;
    }

    public void SetColor(Color color)
    {
        PanelBorderGraphic.color = color;
        TailBorderGraphic.color = color;
        LineRenderer.color = color;
    }

    public void SetToggleGroup(ToggleGroup toggleGroup)
    {
        MainToggle.group = toggleGroup;
    }

    public void SetToggled(bool isOn)
    {
        Panel.gameObject.SetActive(isOn);
        SetColor(isOn ? ColourHelper.LorsaniaMapsMainColour : ColourHelper.LorsaniaMapsLightColour);
    }

    public void SetNonInteractive()
    {
        MainToggle.interactable = false;
    }

}
