/*
 * Declares an empty subclass of BaseSuperScrollRect that adds no members of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GalvaBex.UI
{
    public class SuperScrollRect : BaseSuperScrollRect
    {

    }
}
