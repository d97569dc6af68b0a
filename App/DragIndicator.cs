using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The pointer marker of a drag: its graphic's colour is the indicator's Color, and it is the
/// IDragIndicator instance while enabled. Disabling it hides it.
/// </summary>
public class DragIndicator : MonoBehaviour, IDragIndicator
{
	[field: SerializeField]
	public Graphic Graphic { get; private set; }

	public event Action<GameObject> OnHide = delegate { };
	public event Action<GameObject, Vector2, bool> OnUpdate = delegate { };

	public Color Color
	{
		get => Graphic.color;
		set => Graphic.color = value;
	}

	protected virtual void OnEnable()
	{
		IDragIndicator.Instance = this;
	}

	protected virtual void OnDisable()
	{
		if (IDragIndicator.Instance == (IDragIndicator)this)
		{
			IDragIndicator.Instance = null;
		}

		OnHide(gameObject);
	}
}
