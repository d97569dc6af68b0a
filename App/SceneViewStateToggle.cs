/*
 * Binds this GameObject's Toggle to one scene view mode while enabled and unbinds it on disable;
 * subclasses choose the mode.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

[RequireComponent(typeof(Toggle))]
public abstract class SceneViewStateToggle : MonoBehaviour
{
	private Toggle _toggle;

	[Inject]
	public readonly ISceneViewState SceneViewState;

	protected abstract EventfulValue<bool> Mode { get; }

	protected virtual void OnEnable()
	{
		if(TryGetComponent(out _toggle))
		{
			_toggle.Bind(Mode);
		}
		else
		{
			// _toggle stays null in this case, so OnDisable skips the unbind.
			Log.Error($"{nameof(SceneViewStateToggle)} requires a {nameof(Toggle)} component.");
		}
	}

	protected virtual void OnDisable()
	{
		if(_toggle != null)
		{
			_toggle.UnBind(Mode);
		}
	}
}
