/*
 * Installs the view-states menu controller under the Views feature.
 */
using UnityEngine;
using Zenject;

public class ViewStatesMenuInstaller : SelectableMenuInstaller<ViewStatesMenuController>
{
	protected override Feature Feature => Features.Views;
}
