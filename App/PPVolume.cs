/*
 * Unity component exposing an inspector-assigned rendering Volume through IPPVolume.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class PPVolume : MonoBehaviour, IPPVolume
{
    #region Properties
    [field: SerializeField]
    public Volume Volume { get; private set; }
    #endregion Properties
}
