/*
 * A selectable, transformable mesh item that can be styled, shown and hidden.
 */
using UnityEngine;

public interface IBimLinkVisualisationViewItem : ISceneSelectable, ITransformableObject, IHasMesh {
	void SetStyle(AnimatedStyleData animatedStyleData, Vector3 defaultPosition);
	void Show();
	void Hide();
}
