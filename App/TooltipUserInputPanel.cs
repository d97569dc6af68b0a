using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a tooltip's text at the pointer. For a persistent tooltip the text can be edited: Save
/// hands the new text on as the tooltip's next version, Revert drops the edit, Cancel closes.
/// </summary>
public class TooltipUserInputPanel : MonoBehaviour, ITooltipUserInputPanel
{
	public event Action OnCancelTooltip = delegate { };
	public event Action OnRefreshTooltip = delegate { };
	public event Action<IPersistentHoverTooltip, string> OnVersionTooltip = delegate { };

	[field: SerializeField]
	public TMP_Text Text { get; private set; }
	[field: SerializeField]
	public TMP_InputField Input { get; private set; }
	[field: SerializeField]
	public Button SaveButton { get; private set; }
	[field: SerializeField]
	public Button RevertButton { get; private set; }
	[field: SerializeField]
	public Button CancelButton { get; private set; }

	private IPersistentHoverTooltip _persistent;

	/// <summary>
	/// True while a persistent tooltip's text has unsaved changes.
	/// </summary>
	public bool Editing => _persistent != null && Input.text != _persistent.Text;

	protected virtual void Awake()
	{
		SaveButton.onClick.AddListener(Save);
		RevertButton.onClick.AddListener(Revert);
		CancelButton.onClick.AddListener(() => OnCancelTooltip());
		gameObject.SetActive(false);
	}

	public void Show(HoverTooltip hoverTooltip, Vector2 mousePos)
	{
		transform.position = mousePos;
		Text.text = hoverTooltip.Text;
		_persistent = hoverTooltip as IPersistentHoverTooltip;
		bool editable = _persistent != null;
		Input.gameObject.SetActive(editable);
		SaveButton.gameObject.SetActive(editable);
		RevertButton.gameObject.SetActive(editable);
		if (editable)
			Input.text = _persistent.Text;
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		_persistent = null;
		gameObject.SetActive(false);
	}

	private void Save()
	{
		if (Editing)
			OnVersionTooltip(_persistent, Input.text);
	}

	private void Revert()
	{
		if (_persistent == null)
			return;
		Input.text = _persistent.Text;
		OnRefreshTooltip();
	}
}
