/*
 * Boolean eventful value exposed as ISafeMode, adding no members.
 */
using VALVIDEX.Controller;
using UnityEngine;

public class SafeMode : EventfulValue<bool>, ISafeMode
{
}
