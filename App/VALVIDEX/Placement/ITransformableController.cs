/*
 * Declares four events about selected transforms: while transforming, on change, on translation
 * and once transformed. Each passes a read-only collection of Transform, which has no add or
 * remove members.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VALVIDEX.Placement
{
    public interface ITransformableController
    {
        event Action<IReadOnlyCollection<Transform>> OnSelectedTransforming;
        event Action<IReadOnlyCollection<Transform>> OnSelectedTransformChanged;
        event Action<IReadOnlyCollection<Transform>> OnSelectedTranslated;
        event Action<IReadOnlyCollection<Transform>> OnSelectedTransformed;
    }
}
