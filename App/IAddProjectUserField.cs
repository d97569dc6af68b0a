/*
 * Lets a caller enable or disable input on a project user field.
 */
using UnityEngine;

public interface IAddProjectUserField
{
   void SetInteractable(bool isInteractable);
}
