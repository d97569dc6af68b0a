/*
 * Creates an annotation for a task id at a given position.
 */
using Newtonsoft.Json;
using UnityEngine;

public interface IAnnotationCreationController {

  void Create(int taskId, VbPosition position);
}
