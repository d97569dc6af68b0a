/*
 * One removable entry in the hierarchy popup: it shows a header text and runs the given action
 * when its delete button is clicked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CustomHierarchyViewButton : MonoBehaviour
{
	[field: Header("Buttons")]
	[field: SerializeField] public Button DeleteButton { get; private set; }

	[field: Header("Texts")]
	[field: SerializeField] public TBInputLabel Header { get; private set; }

	public void SetButton(string headerText, Action onDeleteAction)
	{
		Header.text = headerText;
		DeleteButton.onClick.SetListener(() => onDeleteAction());
	}
}
