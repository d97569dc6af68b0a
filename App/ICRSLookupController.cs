/*
 * Opens a CRS lookup at a location, resolves a CRS from a code, and sanitises typed input, with
 * results delivered through callbacks.
 */
using System;

public interface ICRSLookupController {
   void ActivateLookup(double latitude, double longitude, Action<CRSData> onCRSSelected, string defaultQuery = null);
   void GetOffsetFromCode(string code, double latitude, double longitude, Action<CRSData> onCRSFound, Action<string> onError = null);
   string GetSanitizedInput(string input);
}
