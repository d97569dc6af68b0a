/*
 * Base for resource inspector views: shared unit-of-measure options, a zero-text constant and an
 * error-image toggle helper.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Zenject;
using System.Diagnostics.CodeAnalysis;
using TELSANIA;
using TELSANIA.Resources;

public abstract class ResourcesInspectorView : MonoBehaviour
{
    #region Static Members

    public const string Zero = "0";

    public static readonly List<string> UnitOfMeasureOptions = new List<string>()
    {
        "None","In m","m²","m³"
    };

    #endregion

    protected static void CheckError(GameObject image, ref int count, bool condition)
    {
        // Returning when the image is already in the requested state means the count changes only
        // on transitions, so repeated empty values count once.
        if(image.activeSelf == condition) {
            return;
        }

        image.SetActive(condition);

        if(condition) { count++; }
        else          { count--; }
    }
}
