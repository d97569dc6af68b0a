/*
 * Looks up measurements by GUID and toggles whether they are shown.
 */
using System.Collections.Generic;

public interface IMeasurementController {
   IReadOnlyDictionary<string, IMeasurementObject> GuidToMeasurement { get; }
   bool MeasurementsVisible { get; set; }
}
