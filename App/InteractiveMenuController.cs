using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Controller for managing the interactive menu functionality.
/// </summary>
public class InteractiveMenuController : IKeyInputHandler, IDisposable
{
	/// <summary>
	/// Reference to the selection interface.
	/// </summary>
	public readonly ISelection Selection;

	/// <summary>
	/// Reference to the interactive menu data interface.
	/// </summary>
	public readonly IInteractiveMenuData Data;

	/// <summary>
	/// Reference to the character mode interface.
	/// </summary>
	public readonly IInteractiveCharacter Character;

	/// <summary>
	/// Reference to the car mode interface.
	/// </summary>
	public readonly IInteractiveCar Car;

	/// <summary>
	/// Reference to the canvas view interface.
	/// </summary>
	public IInteractiveCanvas InteractiveCanvasView => Injector.TryResolve<IInteractiveCanvas>();

	/// <summary>
	/// Reference to the key input manager interface.
	/// </summary>
	public readonly IKeyInputManager KeyInputManager;

	/// <summary>
	/// Reference to the camera mode interface.
	/// </summary>
	public readonly ICameraMode CameraMode;

	/// <summary>
	/// Reference to the coroutine runner interface.
	/// </summary>
	public readonly ICoroutineRunner CoroutineRunner;

	/// <summary>
	/// Reference to the preferences interface.
	/// </summary>
	public readonly IPreferences Preferences;

	/// <summary>
	/// The delegate returning the current camera instance.
	/// </summary>
	public readonly ICamera.GetCameraDelegate GetCamera;

	/// <summary>
	/// The last camera location, to which camera will be focused 
	/// after interactive mode is disabled.
	/// </summary>
	private VbTransform _restoreCameraPoint = default;

	/// <summary>
	/// Currently selected instance of <see cref="IInteractive"/>.
	/// </summary>
	private IInteractive _selectedInteractive;

	/// <summary>
	/// The current <see cref="Coroutine"/> of restoring camera position.
	/// </summary>
	private Coroutine _cameraSetPosCo = null;

	/// <summary>
	/// Backup of previously selected <see cref="CameraControlMode"/>.
	/// </summary>
	private CameraControlMode _previousMode;

	public InteractiveMenuController(ISelection selection, IInteractiveMenuData data, IInteractiveCharacter character, IInteractiveCar car,
		IKeyInputManager keyInputManager, ICameraMode cameraMode, ICoroutineRunner coroutineRunner, IPreferences preferences, ICamera.GetCameraDelegate getCamera)
	{
		Selection = selection;
		Data = data;
		Character = character;
		Car = car;
		KeyInputManager = keyInputManager;
		CameraMode = cameraMode;
		CoroutineRunner = coroutineRunner;
		Preferences = preferences;
		GetCamera = getCamera;

		// Undone in Dispose.
		Preferences.InvertMouseY.OnValueChangedTo += InvertMouseY;
		KeyInputManager.AddHandler(this);
		Data.OnInteractiveClicked += OnInteractiveClicked;
		Data.OnInteractiveDropped += OnInteractiveDropped;
		ApplyInvertMouseY();
	}

	/// <summary>
	/// Disposes the controller and removes event handlers.
	/// </summary>
	public void Dispose()
	{
		// Handlers are removed before the exit, so nothing reacts to input or drops while the
		// camera is being restored.
		Preferences.InvertMouseY.OnValueChangedTo -= InvertMouseY;
		KeyInputManager.RemoveHandler(this);
		Data.OnInteractiveClicked -= OnInteractiveClicked;
		Data.OnInteractiveDropped -= OnInteractiveDropped;

		// The exit also returns the camera mode and cursor, which would otherwise stay in
		// first-person when the controller goes away.
		if (Data.InteractiveModeActive)
			ExitInteractiveMode();
	}

	/// <summary>
	/// Called when an interactive is clicked.
	/// </summary>
	private void OnInteractiveClicked(InteractiveToggle button) => Selection.SetContents(button);

	/// <summary>
	/// Called when an interactive is dropped in the scene.
	/// </summary>
	public void OnInteractiveDropped(InteractiveToggle toggle, VbTransform vbTransform)
	{
		SceneView.Open();

		// Only the character and car toggles are handled; any other toggle type throws before any
		// state is changed.
		_selectedInteractive = toggle switch
		{
			InteractiveCharacterToggle => Character,
			InteractiveCarToggle => Car,
			_ => throw new ArgumentOutOfRangeException(nameof(toggle), toggle, null)
		};

		Selection.Clear();
		// The camera pose is captured before interactive mode changes it, so the exit can return
		// to it.
		_restoreCameraPoint = GetCamera().GetCameraTransform(); 
		Data.InteractiveModeActive.Value = true;
		
		// A drop without a usable point (NaN or default) places the interactive at the current
		// camera pose instead.
		if (vbTransform.IsNaN || vbTransform == default)
		{
			vbTransform = _restoreCameraPoint;
		}

		InteractiveCanvasView?.ShowOptions(_selectedInteractive);
		_selectedInteractive.Show(vbTransform);

		// The mode is saved just before it is forced to first-person, so the exit restores the
		// user's own mode.
		_previousMode = CameraMode.ControlMode.Value;

		CameraMode.ControlMode.Value = CameraControlMode.FirstPerson;
		CameraMode.IsModeViewVisible.Value = false;
		// The cursor is locked and hidden so mouse movement drives the interactive's camera.
		SetCursorActive(false);
	}

	/// <summary>
	/// Exits the interactive mode.
	/// </summary>
	private void ExitInteractiveMode()
	{
		// Guards against a double exit, which would start a second camera restore and reapply the
		// saved mode.
		if (!Data.InteractiveModeActive)
			return;

		Data.InteractiveModeActive.Value = false;

		InteractiveCanvasView?.Hide();
		_selectedInteractive?.Hide();

		CameraMode.IsModeViewVisible.Value = true;
		CameraMode.ControlMode.Value = _previousMode;
		
		// The handle is kept for the coroutine and cleared when it finishes.
		_cameraSetPosCo = CoroutineRunner.StartCoroutine(SetCameraPosition());
	}

	/// <summary>
	/// Sets the camera position with delay.
	/// </summary>
	IEnumerator SetCameraPosition()
	{
		// Waiting two frames lets the mode change and the deactivated virtual camera take effect
		// before the camera is moved; without it the focus could be overridden.
		yield return null;
		yield return null;

		GetCamera().FocusToCameraLocation(_restoreCameraPoint.Position, _restoreCameraPoint.Rotation);
		// Field of view is reapplied because the interactive's virtual camera may have changed it.
		Preferences.CameraFov.InvokeOnValueChanged();

		SetCursorActive(true);
		_cameraSetPosCo = null;
	}

	/// <summary>
	/// Toggles the cursor state.
	/// </summary>
	private void ToggleCursorState() => SetCursorActive(!Cursor.visible);

	/// <summary>
	/// Sets the cursor state.
	/// </summary>
	private void SetCursorActive(bool isActive)
	{
		Cursor.lockState = isActive ? CursorLockMode.None : CursorLockMode.Locked;
		Cursor.visible = isActive;
	}

	#region IKeyInputHandler

	/// <summary>
	/// Immediate priority means these keys are seen before other handlers while interactive mode is
	/// active.
	/// </summary>
	KeyInputPriority IKeyInputHandler.KeyPriority => KeyInputPriority.Immediate;
	KeyCode[] IKeyInputHandler.KeysHandled { get; } = { KeyCode.Escape, KeyCode.R, KeyCode.Tab, KeyCode.C };

	/// <summary>
	/// Handles taken actions based on provided inputs.
	/// </summary>
	void IKeyInputHandler.OnKeyEvent(KeyInputEvent keyEvent)
	{
		// Only key presses while interactive mode is active count; each matching key is marked as
		// used so other handlers skip it.
		if (!Data.InteractiveModeActive || keyEvent.Phase != KeyInputPhase.Pressed)
			return;

		if (keyEvent.Key == KeyCode.Escape)
		{
			ExitInteractiveMode();
			keyEvent.Use();
		}

		// R is checked after Escape with no early return, but after an exit the mode is inactive
		// and the key is already consumed.
		if (keyEvent.Key == KeyCode.R)
		{
			_selectedInteractive.ResetPositions();
			keyEvent.Use();
		}

		if (keyEvent.Key == KeyCode.Tab)
		{
			InteractiveCanvasView?.ToggleDockedPanel();
			keyEvent.Use();
		}

		if (keyEvent.Key == KeyCode.C)
		{
			ToggleCursorState();
			keyEvent.Use();
		}
	}

	#endregion

	/// <summary>
	/// Inverts the mouse Y-axis for character and car.
	/// </summary>
	private void InvertMouseY(bool isInverted)
	{
		// The preference goes to both interactives, including the hidden one, so switching keeps
		// the setting.
		Character.InvertMouseY(isInverted);
		Car.InvertMouseY(isInverted);
	}

	/// <summary>
	/// Applies the current mouse Y-axis inversion preference.
	/// </summary>
	private void ApplyInvertMouseY() => InvertMouseY(Preferences.InvertMouseY.Value);
}
