/*
 * Supplies the TrimBim versions of a project object's hit tester, property getter, model linker
 * and geolocator. It builds the properties handler off the main thread while a coroutine waits for
 * it.
 */
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;


public class ProjectObjectPC : ProjectObject {
  protected override void InitializeTrimBim() {
    _hitTester = new TrimBimHitTester(this);
    _propertyGetter = new TrimBimPropertyGetter(this);
    ModelLinker = new TrimBimModelLinker(this);
  }

  protected override IEnumerator InitializeTrimBimProperties(LoadPayload payload) {
    var notification = payload.Notification.AddSubNotification("Loading TrimBim Properties", NotificationStatus.Default);
    var trimBimModel = GetComponent<TrimBimModel>();
    // Construction runs on a thread-pool task and the coroutine yields one frame at a time until
    // it finishes. If the task faults, reading Result throws an AggregateException and the success
    // notification is never set.
    var createTask = Task.Run(() => new TrimBimPropertiesHandler(trimBimModel));
    while (!createTask.IsCompleted) yield return null;
    BimPropertiesHandler = createTask.Result;
    notification.Set("Loaded TrimBim Properties", NotificationStatus.Success);
  }

  protected override void GeoLocateTrimBim(Vector3 gridOffsetV3) {
    _geoLocator = new TrimBimGeoLocator(this, gridOffsetV3);
  }
}
