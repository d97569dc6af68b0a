/*
 * Deletes the resource keyframe being edited when Delete is clicked. It stays registered as a key
 * handler until it is disposed.
 */
using System;
using UnityEngine;

public class ResourceKeyframeDeleteController : IDisposable, IKeyInputHandler
{
	public readonly IResourceKeyframeEditor ResourceKeyframeEditor;
	public readonly IKeyInputManager KeyInputManager;

	public ResourceKeyframeDeleteController(IResourceKeyframeEditor resourceKeyframeEditor, IKeyInputManager keyInputManager)
	{
		ResourceKeyframeEditor = resourceKeyframeEditor;
		KeyInputManager = keyInputManager;
		// Undone in Dispose.
		KeyInputManager.AddHandler(this);
	}
	
	KeyInputPriority IKeyInputHandler.KeyPriority => KeyInputPriority.Normal;
	KeyCode[] IKeyInputHandler.KeysHandled { get; } = { KeyCode.Delete };

	public void Dispose()
	{
		KeyInputManager.RemoveHandler(this);
	}
	
	void IKeyInputHandler.OnKeyEvent(KeyInputEvent keyEvent)
	{
		// Other keys, other phases, or having no existing keyframe all return without touching the
		// event.
		if(keyEvent.Key != KeyCode.Delete || keyEvent.Phase != KeyInputPhase.Click || !ResourceKeyframeEditor.HasExistingKeyframe)
		{
			return;
		}
		
		// The event is marked used only if TryDelete succeeds; otherwise it stays unused.
		if (ResourceKeyframeEditor.TryDelete())
		{
			keyEvent.Use();
		}
	}
}
