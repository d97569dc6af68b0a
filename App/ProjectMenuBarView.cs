/*
 * Shows a button that raises OnUpdateProjectPressed and then hides this menu bar; the event starts
 * with an empty handler.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ProjectMenuBarView : MonoBehaviour, IProjectMenuBarView
{
	[field: SerializeField] public Button OnUpdateProjectButton { get; private set; }

	private void Awake()
	{
		OnUpdateProjectButton.onClick.AddListener(() =>
		{
			OnUpdateProjectPressed();
			gameObject.SetActive(false);
		});
	}

	public event Action OnUpdateProjectPressed = () => { };
}
