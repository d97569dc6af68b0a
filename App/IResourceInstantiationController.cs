/*
 * Places a linked resource as a project object at a world position; the work zone guid is
 * optional.
 */
using TELSANIA.Resources;
using UnityEngine;

public interface IResourceInstantiationController
{
    void InstantiateProjectObject(LinkedResource resource, Vector3 worldPosition, string workZoneGUID = null);
}
