using UnityEngine;

/// <summary>
/// The notifications icon; its loading indicator shows while IsLoading is set.
/// </summary>
public class NotificationIconView : MonoBehaviour, INotificationIconView
{
	[field: SerializeField]
	public GameObject LoadingIndicator { get; private set; }

	public bool IsLoading
	{
		get => LoadingIndicator.activeSelf;
		set => LoadingIndicator.SetActive(value);
	}
}
