/*
 * Coroutine lookups for coordinate reference systems. They cover the region at a latitude and
 * longitude, a paged CRS search by offset and limit, and coordinate transforms to a target CRS.
 * Results come back through callbacks.
 */
using System.Collections.Generic;

public interface ICRSApi {
   /// <summary>
   /// onError may be left null on each of these calls.
   /// </summary>
   public System.Collections.IEnumerator GetRegion(double latitude, double longitude, string placeTypes, System.Action<ReverseGeolocationResult> onRegionsFound, System.Action<string> onError = null);
   public System.Collections.IEnumerator SearchCRSInRegion(string region, string crsKind, int offset, int limit, System.Action<CoordinateSearchResult, bool> onComplete, System.Action<string> onError = null);

   public System.Collections.IEnumerator GetOffsetCoordinates(double lat, double lon, string sourceSrs, int targetCrs, System.Action<TransformResult> onTransformResult, System.Action<string> onError = null);
}
