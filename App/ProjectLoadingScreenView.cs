/*
 * Binds the screen to one ProjectLoadingScreenData at a time. Show unbinds any earlier data,
 * pushes the current status, progress and continue state, and subscribes to their changes; Hide
 * unbinds and deactivates the screen. The view registers itself as the current screen in Awake and
 * starts hidden, so only Show makes it visible.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The screen over a loading project: tenant and project names, the status line and a progress
/// bar; once the project can be used its continue button takes the screen away.
/// </summary>
public class ProjectLoadingScreenView : MonoBehaviour, IProjectLoadingScreenView
{
	[SerializeField] private TMP_Text _tenantName;
	[SerializeField] private TMP_Text _projectName;
	[SerializeField] private TMP_Text _status;
	[SerializeField] private Slider _progress;
	[SerializeField] private Button _continueButton;

	private ProjectLoadingScreenData _data;

	public event Action<bool> OnShowHide = delegate { };

	/// <summary>
	/// Scales the current screen with the GUI scaling preference.
	/// </summary>
	public static void SetScale(float scale)
	{
		// The pattern match needs a non-null reference, and Unity's overloaded comparison then
		// also rejects a view that has been destroyed.
		if (IProjectLoadingScreenView.Current is ProjectLoadingScreenView view && view != null)
			view.transform.localScale = Vector3.one * scale;
	}

	protected virtual void Awake()
	{
		IProjectLoadingScreenView.Current = this;
		_continueButton.onClick.AddListener(Hide);
		gameObject.SetActive(false);
	}

	public bool TryGetData(out ProjectLoadingScreenData data)
	{
		data = _data;
		return data != null;
	}

	public void Show(ProjectLoadingScreenData data)
	{
		Unbind();
		_data = data;
		gameObject.SetActive(true);
		_tenantName.text = data.TenantName;
		_projectName.text = data.ProjectName;
		data.Status.InvokeAndRegisterOnValueChangedTo(SetStatus);
		data.Progress.InvokeAndRegisterOnValueChangedTo(SetProgress);
		data.CanContinue.InvokeAndRegisterOnValueChangedTo(SetCanContinue);
		data.OnLoadingComplete += OnLoadingComplete;
		OnShowHide(true);
		// Invoked last, after the screen is active and bound, so any work it starts reports into a
		// visible screen.
		data.OnShown?.Invoke();
	}

	public void Hide()
	{
		// Hiding with no data bound does nothing and raises no OnShowHide.
		if (_data == null) return;
		Unbind();
		gameObject.SetActive(false);
		OnShowHide(false);
	}

	private void Unbind()
	{
		if (_data == null) return;
		_data.Status.OnValueChangedTo -= SetStatus;
		_data.Progress.OnValueChangedTo -= SetProgress;
		_data.CanContinue.OnValueChangedTo -= SetCanContinue;
		_data.OnLoadingComplete -= OnLoadingComplete;
		_data = null;
	}

	private void SetStatus(string status) => _status.text = status;
	private void SetProgress(float progress) => _progress.value = progress;
	private void SetCanContinue(bool canContinue) => _continueButton.gameObject.SetActive(canContinue);
	/// <summary>
	/// Completion only sets progress to full; the screen stays up until the continue button or
	/// another caller hides it.
	/// </summary>
	private void OnLoadingComplete() => _data.Progress.Value = 1f;
}
