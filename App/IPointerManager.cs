using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;


public interface IPointerManager
    : IPointerDownHandler
    , IPointerUpHandler
    , IDragHandler
    , IPointerEnterHandler
    , IPointerExitHandler
{
    /// <summary>
    /// Input button identifier for touch input.
    /// </summary>
    public const PointerEventData.InputButton TouchPointerButton = (PointerEventData.InputButton)(-1);


    /// <summary>
    /// Pointers that are currently down, keyed by pointer id.
    /// </summary>
    Dictionary<int, PointerEventData> IdToPointerDown { get; }


    bool HasNoPointersHovering { get; }
    Vector2 MouseDelta { get; }

    /// <summary>
    /// Handlers are untyped objects, so any type can register under a priority.
    /// </summary>
    void AddHandler(PointerPriority priority, object handler);
    void RemoveHandler(PointerPriority priority, object handler);
    void ClearPointers();

    /// <summary>
    /// A pointer has at most one claimer, and the claimer is that handler object.
    /// </summary>
    bool TryClaim(PointerEventData pointer, object handler);

    /// <summary>
    /// True if owner holds a claim on any pointer.
    /// </summary>
    bool HasClaimed(object owner);

    /// <summary>
    /// Was <paramref name="pointer"/> claimed?
    /// </summary>
    bool IsClaimed(PointerEventData pointer);

    /// <param name="pointer"></param>
    /// <param name="handler"></param>
    /// <returns>
    /// False if <paramref name="pointer"/> has not been claimed by <paramref name="handler"/>.<br/>
    /// True on successful unclaim.
    /// </returns>
    bool TryUnclaim(PointerEventData pointer, object handler);

    /// <summary>
    /// Was <paramref name="pointer"/> claimed by another <c>handler</c>?
    /// </summary>
    bool IsClaimedByOther(PointerEventData pointer, object handler);

    PointerEventData GetPointer(int id);

    void OnUpdate();
    /// <summary>
    /// Meant to be called per frame from an update loop.
    /// </summary>
    void UsePointer(PointerEventData pointer);
}
