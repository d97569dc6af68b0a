using UnityEngine;

/// <summary>
/// A view that its controller shows and hides by activating its GameObject.
/// </summary>
public interface IActivateComponent
{
	GameObject gameObject { get; }
}
