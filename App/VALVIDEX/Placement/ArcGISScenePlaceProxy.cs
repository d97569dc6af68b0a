/*
 * Keeps one lazily created placement marker instance that is shown at a given pose and hidden
 * between uses.
 */
using UnityEngine;

namespace VALVIDEX.Placement
{
    public static class ArcGISScenePlaceProxy
    {

        public static GameObject Proxy { get; private set; }

        public static void Hide ()
        {
            if (Proxy != null)
                Proxy.SetActive(false);
        }

        public static void Show (Vector3 position, Quaternion rotation, float distance)
        {
            if (Proxy == null)
            {
                var assetReferences = Injector.Resolve<IAssetReferencesPC>();
                // Without a configured prefab, Show does nothing and Proxy stays null.
                if (assetReferences.ObjectPlacerPrefab == null)
                    return;                
                Proxy = Object.Instantiate(assetReferences.ObjectPlacerPrefab);
                Proxy.name = "ArcGISScenePlaceProxy";
            }

            Proxy.SetActive(true);
            Proxy.transform.SetPositionAndRotation(position, rotation);
            // The scale grows 10% per unit of distance, so a distance of 10 gives a scale of 2.
            Proxy.transform.localScale = Vector3.one * (1 + distance * 0.1f);
        }
    }
}
