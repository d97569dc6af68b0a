/*
 * A selectable ground anchor whose position is held as an observable value.
 */
using UnityEngine;

public interface IArGroundAnchor : ISelectable {
   EventfulValue<VbPosition> Position { get; }
}
