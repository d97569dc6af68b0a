/*
 * Raises OnAdd and OnSelect from its two buttons, and maps CanAdd to the editor button's
 * interactability and CanSelect to whether the select button's object is active.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SearchSetBimLinksView : MonoBehaviour, ISearchSetBimLinksView
{
	[field: SerializeField] public Button SelectButton { get; private set; }
	[field: SerializeField] public Button EditorButton { get; private set; }
	[field: SerializeField] public Image AddEditLinkIcon { get; private set; }
	[field: SerializeField] public Sprite EditIcon { get; private set; }
	[field: SerializeField] public Sprite AddIcon { get; private set; }

	/// <summary>
	/// Empty default handlers let the click listeners raise the events without a null check, even
	/// before anything subscribes.
	/// </summary>
	public event Action OnAdd = () => { };
	public event Action OnSelect = () => { };

	public bool CanAdd
	{
		get => EditorButton.interactable;
		set => EditorButton.SetInteractable(value);
	}

	public bool CanSelect
	{
		get => SelectButton.gameObject.activeSelf;
		set => SelectButton.gameObject.SetActive(value);
	}

	protected virtual void Awake()
	{
		AddEditLinkIcon.sprite = EditIcon;
		EditorButton.onClick.AddListener(() => OnAdd());
		SelectButton.onClick.AddListener(() => OnSelect());
	}
}
