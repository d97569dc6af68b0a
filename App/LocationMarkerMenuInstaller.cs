/*
 * Installs LocationMarkerMenuController through the shared selectable menu installer, tied to
 * Features.LocationMarkers.
 */
using Zenject;

public class LocationMarkerMenuInstaller : SelectableMenuInstaller<LocationMarkerMenuController>
{
	protected override Feature Feature => Features.LocationMarkers;
}
