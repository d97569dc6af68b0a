/*
 * Exposes one static Create delegate for each popup type T, which an enabled PopupFactory sets to
 * its own method. That method instantiates Prefab under ContentRoot. Callers use
 * IPopupFactory<T>.Create without holding a reference to the factory.
 */
using System;
using UnityEngine;
using WinDocky;

public interface IPopupFactory<T> where T : IPopup
{
	public static Func<T> Create { get; protected set; }
}
public abstract class PopupFactory<T, U> : MonoBehaviour, IPopupFactory<T> where T : IPopup where U : MonoBehaviour, T
{
	[field: SerializeField]
	public U Prefab { get; protected set; }

	[field: SerializeField]
	public Transform ContentRoot { get; protected set; }

	/// <summary>
	/// Defaults ContentRoot to this transform when it is left empty in the inspector.
	/// </summary>
	protected virtual void OnValidate()
	{
		if (ContentRoot == null)
		{
			ContentRoot = base.transform;
		}
	}

	protected virtual void OnEnable()
	{
		// All factories for T share this static slot, so the most recently enabled one wins and
		// disabling any of them clears it.
		IPopupFactory<T>.Create = Create;
	}

	protected virtual void OnDisable()
	{
		IPopupFactory<T>.Create = null;
	}

	private T Create()
	{
		// The prefab is deactivated during Instantiate so the clone starts inactive and is centred
		// before it is activated. The prefab's own active flag is then restored.
		bool activeSelf = Prefab.gameObject.activeSelf;
		Prefab.gameObject.SetActive(value: false);
		U instance = UnityEngine.Object.Instantiate(Prefab, ContentRoot);
		instance.PopupContent.Transform.SetCentered();
		Prefab.gameObject.SetActive(activeSelf);
		instance.gameObject.SetActive(value: true);
		return instance;
	}
}
