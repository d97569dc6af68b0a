using UnityEngine;

/// <summary>
/// A passthrough button that directly opens the OSK.
/// </summary>
public class OSKPopper : MonoBehaviour
{
    [Inject] public IOSKController Controller { get; private set; }

    public void EnableOSK()
    {
        if (Controller == null)
        {
            // Falls back to resolving the concrete controller when injection has not filled the
            // property.
            Controller = Injector.TryResolve<OSKController>();
        }

        Controller.TryOpenOSK();
    }
}
