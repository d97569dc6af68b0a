/*
 * Raises CallOnDisable whenever this component is disabled; the empty default handler removes any
 * need for a null check.
 */
using System;
using UnityEngine;


public class OnDisableEvent : MonoBehaviour
{
	public event Action CallOnDisable = () => { };
	protected virtual void OnDisable()
	{
		CallOnDisable();
	}
}
