/*
 * Declares four graphics quality levels, ordered from Low up to Ultra.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public enum GraphicsMode { Low, Medium, High, Ultra }
