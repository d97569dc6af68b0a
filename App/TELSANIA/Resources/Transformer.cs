using Newtonsoft.Json;
using UnityEngine;

namespace TELSANIA.Resources
{
/// <summary>
/// Wraps a Unity Transform and registers it under Guid so it can be found by id.
/// </summary>
public class Transformer : ITransformer, System.IDisposable
{
  public readonly Transform Transform;
  string _guid;
  public string Guid
  {
    get => _guid;
    set
    {
      // Points without a transform never register or change their guid.
      if (Transform == null)
        return;
      // Drops the old id before registering the new one so a renamed point is not found under
      // both.
      if (_guid != null)
        Transformers.Instance.TryRemove(Guid, this);
      _guid = value;
      if (_guid != null)
        Transformers.Instance.Set(Guid, this);
    }
  }

  public virtual ISelectable Selectable => null;

  public Transformer(Transform transform)
  {
    Transform = transform;
  }
  
  public void Dispose()
  {
    Transformers.Instance?.TryRemove(Guid, this);
  }

  public bool IsValid => Transform != null;
  public virtual string DisplayName => ToString();
  
  /// <summary>
  /// Raw copy with no coordinate conversion: longitude, latitude, altitude map to x, y, z, and
  /// heading, pitch, roll feed Euler x, y, z.
  /// </summary>
  public static void VbTransformToUnityRaw(VbTransform transform, out Vector3 position, out Quaternion rotation)
  {
    position = new Vector3((float)transform.Position.Longitude, (float)transform.Position.Latitude, (float)transform.Position.Altitude);
    rotation = Quaternion.Euler((float)transform.Rotation.Heading, (float)transform.Rotation.Pitch, (float)transform.Rotation.Roll);
  }

  public static VbTransform VbTransformFromUnityRaw(Vector3 position, Quaternion rotation)
  {
    var e = rotation.eulerAngles;
    return new VbTransform(
      new VbPosition(
        position.x,
        position.y,
        position.z),
      new VbRotation(
        e.x,
        e.y,
        e.z));
  }
  
  public virtual VbTransform LocalToWorld(ITransformer.Parameters parameters)
  {
    // Get the raw unity values
    VbTransformToUnityRaw(parameters.Transform, out var posIn, out var rotIn);
    // Transform from local space to world space
    var worldPos = Transform.TransformPoint(posIn);
    // Quaternion multiplication is (quaternion2 * quaternion1) for some reason
    var worldRot = Transform.rotation * rotIn;
    // Transform from the unity coordinates to TELSANIA coordinates
    return CoordinateConverter.Instance.WorldToVb(worldPos, worldRot);
  }

  /// <summary>
  /// Input arrives in world coordinates and is converted to Unity space, but output stays raw local
  /// values, mirroring LocalToWorld.
  /// </summary>
  public virtual VbTransform WorldToLocal(ITransformer.Parameters parameters)
  {
    // Get the raw unity values
    parameters.Transform.ToUnity(out var posIn, out var rotIn);
    // Transform from world space to local space
    var localPos = Transform.InverseTransformPoint(posIn);
    // Quaternion multiplication is not commutative
    var localRot = Quaternion.Inverse(Transform.rotation) * rotIn;
    // Transform from the unity coordinates to TELSANIA coordinates
    return VbTransformFromUnityRaw(localPos, localRot);
  }
}
}
