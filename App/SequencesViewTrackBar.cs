using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// One horizontal track of keyframe markers; a click on the empty track asks for a new keyframe at
/// the clicked position (0..1 along the bar).
/// </summary>
public class SequencesViewTrackBar : MonoBehaviour, ISequencesViewTrackBar, IPointerClickHandler
{
    [field: SerializeField]
    public SequencesViewTrackBarItem ItemPrefab { get; private set; }
    [field: SerializeField]
    public RectTransform Content { get; private set; }

    private readonly List<ISequencesViewTrackBarItem> _keyframes = new List<ISequencesViewTrackBarItem>();

    public IReadOnlyList<ISequencesViewTrackBarItem> Keyframes => _keyframes;

    public event Action<float> OnNewKeyframeCreate = _ => { };

    public ISequencesViewTrackBarItem AddKeyframe(SequenceKeyframe sequenceKeyframe)
    {
        var item = Instantiate(ItemPrefab, Content);
        item.Init(sequenceKeyframe);
        _keyframes.Add(item);
        return item;
    }

    public void ClearKeyframes()
    {
        foreach (var item in _keyframes)
            Destroy(((SequencesViewTrackBarItem)item).gameObject);
        _keyframes.Clear();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(Content, eventData.position, eventData.pressEventCamera, out var local))
            OnNewKeyframeCreate(GetNormalizedPos(Content, local.x));
    }

    /// <summary>Position along the bar as a fraction of its width, from a local x.</summary>
    public static float GetNormalizedPos(RectTransform bar, float localX)
    {
        var rect = bar.rect;
        return Mathf.Clamp01((localX - rect.xMin) / rect.width);
    }
}
