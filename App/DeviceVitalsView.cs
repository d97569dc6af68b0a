/*
 * Adds labelled rows to one of three sections (device, vitals and build) by cloning a single
 * template row. Each row is returned so that callers can update its value later.
 */
using UnityEngine;

/// <summary>
/// Displays the view of device and build vitals along with the TBNode the object is in.
/// </summary>
public class DeviceVitalsView : MonoBehaviour, IDeviceVitalsView
{
    [Header("Content Roots")]
    [SerializeField]
    private TBNodeItemParent _deviceContentRoot;

    [SerializeField]
    private TBNodeItemParent _vitalsContentRoot;

    [SerializeField]
    private TBNodeItemParent _buildContentRoot;

    [field: Header("Template Item")]
    [field: SerializeField]
    public TBNodeItemAttributeValue TemplateItem { get; private set; }

    public TBNodeItemAttributeValue AddDeviceItem(string header, string value)
    {
        return AddItem(_deviceContentRoot, header, value);
    }

    public TBNodeItemAttributeValue AddVitalItem(string header, string value)
    {
        return AddItem(_vitalsContentRoot, header, value);
    }

    public TBNodeItemAttributeValue AddBuildItem(string header, string value)
    {
        return AddItem(_buildContentRoot, header, value);
    }

    private TBNodeItemAttributeValue AddItem(TBNodeItemParent parent, string header, string value)
    {
        // Each row is a new copy of TemplateItem, with its label and value set before it is added
        // under the section root.
        var newItem = Instantiate(TemplateItem);
        newItem.SetLabel(header);
        newItem.SetValue(value);
        parent.AddChild(newItem);
        return newItem;
    }
}
