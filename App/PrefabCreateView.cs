/*
 * Binds the prefab creation panel's inputs, buttons and toggles to the IPrefabCreateView
 * properties and forwards user actions to EventReceiver. Awake wires the listeners and restores
 * the two creation toggles from local preferences. It also queues a check through DelayCall that
 * destroys the view if no receiver has been assigned by the time it runs. The toggles keep at
 * least one option on, and the pivot buttons are enabled only while resource creation is on.
 * Destroying the view releases its thumbnail and notifies the receiver once through OnHide.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PrefabCreateView : MonoBehaviour, IPrefabCreateView
{
	[field: Header("Inputs")]
	[field: SerializeField]
	public ValidatedInputField PrefabNameInput { get; private set; }

	[field: Header("Labels")]
	[field: SerializeField]
	public TMP_InputField ObjectCountLabel { get; private set; }

	[field: Header("Buttons")]
	[field: SerializeField]
	public Button TakeThumbnailButton { get; private set; }
	[field: SerializeField]
	public Button CenterPivotButton { get; private set; }
	[field: SerializeField]
	public Button ResetPivotButton { get; private set; }
	[field: SerializeField]
	public Button CreatePrefabButton { get; private set; }

	[field: Header("Image")]
	[field: SerializeField]
	public RawImage ScreenshotImage { get; private set; }

	[field: Header("Toggles")]
	[field: SerializeField]
	public Toggle CreateBimToggle { get; private set; }
	[field: SerializeField]
	public Toggle CreateResourceToggle { get; private set; }

	public IPrefabCreateViewEventReceiver EventReceiver { get; set; }
	public bool IsVisible => gameObject.activeSelf;
	/// <summary>
	/// Subscriptions go straight to the name field's Validate event, so callers add validators
	/// alongside the one Awake installs.
	/// </summary>
	public event Func<string, bool> ValidateNameInput
	{
		add => PrefabNameInput.Validate += value;
		remove => PrefabNameInput.Validate -= value;
	}

	private static readonly LocalPrefs.Bool CreateBimPref = LocalPrefs.Bool.Get("PrefabCreate.CreateBIM", true);
	private static readonly LocalPrefs.Bool CreateResourcePref = LocalPrefs.Bool.Get("PrefabCreate.CreateResource", true);

	public string PrefabName
	{
		get => PrefabNameInput.text;
		set => PrefabNameInput.text = value;
	}
	public int ObjectCount
	{
		set => ObjectCountLabel.text = value.ToString();
	}

	public Texture2D Thumbnail
	{
		get => ScreenshotImage.texture as Texture2D;
		set
		{
			ScreenshotImage.texture = value;
			HasThumbnail = value != null;
		}
	}
	public bool HasThumbnail { get; private set; }
	public void DestroyThumbnail()
	{
		// Only a texture the view was given is destroyed; assigning null afterwards also clears
		// HasThumbnail.
		if (HasThumbnail && Thumbnail != null)
			Thumbnail.Destroy();
		Thumbnail = null;
	}

	public bool CreateBim
	{
		get => CreateBimToggle.isOn;
		set => CreateBimToggle.isOn = value;
	}
	public bool CreateResource
	{
		get => CreateResourceToggle.isOn;
		set => CreateResourceToggle.isOn = value;
	}

	public bool CanCreatePrefab
	{
		get => CreatePrefabButton.interactable;
		set => CreatePrefabButton.SetInteractable(value);
	}

	protected virtual void Awake()
	{
		// While no receiver is assigned, any name passes validation.
		PrefabNameInput.Validate += name => EventReceiver == null || EventReceiver.ValidateNameInput(name);

		TakeThumbnailButton.onClick.AddListener(() => EventReceiver.TakeThumbnail());

		ResetPivotButton.onClick.AddListener(() => EventReceiver.ResetPivot());
		CenterPivotButton.onClick.AddListener(() => EventReceiver.CenterPivot());

		CreatePrefabButton.onClick.AddListener(() => EventReceiver.CreatePrefab());

		// Stored values are applied before the change listeners are added, so restoring them
		// neither rewrites the preferences nor calls the receiver. If both were saved as off, both
		// come back on.
		CreateBim = CreateBimPref;
		CreateResource = CreateResourcePref;
		if (!CreateBim && !CreateResource)
		{
			CreateBim = true;
			CreateResource = true;
		}

		CreateBimToggle.onValueChanged.AddListener(isOn =>
		{
			CreateBimPref.Value = isOn;
			EventReceiver.OnCreateBimChanged(isOn);
			// Switching BIM off forces the resource toggle on, and that toggle's own listener then
			// saves and reports the change, so both are never off at once.
			if (!isOn)
				CreateResourceToggle.isOn = true;
		});
		CreateResourceToggle.onValueChanged.AddListener(isOn =>
		{
			CreateResourcePref.Value = isOn;
			EventReceiver.OnCreateResourceChanged(isOn);
			if (!isOn)
				CreateBimToggle.isOn = true;
			// The pivot buttons follow the resource toggle; for example, unticking it greys out
			// Reset Pivot and Center Pivot.
			RefreshPivotControls(isOn);
		});

		RefreshPivotControls(CreateResource);

		DelayCall.AddUnique(() =>
		{
			if (EventReceiver == null)
				Hide();
		});
	}

	private void RefreshPivotControls(bool isOn)
	{
		ResetPivotButton.SetInteractable(isOn);
		CenterPivotButton.SetInteractable(isOn);
	}

	public void Hide()
	{
		// Guards against a view Unity has already destroyed, which compares equal to null.
		if (this != null)
			gameObject.Destroy();
	}

	protected virtual void OnDestroy()
	{
		DestroyThumbnail();
		if (EventReceiver != null)
		{
			EventReceiver.OnHide();
			// Cleared after OnHide so the receiver is not notified a second time.
			EventReceiver = null;
		}
	}
}
