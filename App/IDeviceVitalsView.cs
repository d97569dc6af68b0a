/// <summary>
/// Adds device, vital and build rows of header and value, and returns the value item of each row.
/// </summary>
public interface IDeviceVitalsView
{
   TBNodeItemAttributeValue AddDeviceItem(string header, string value);
   TBNodeItemAttributeValue AddVitalItem(string header, string value);
   TBNodeItemAttributeValue AddBuildItem(string header, string value);
}
