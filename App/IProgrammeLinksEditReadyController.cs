/*
 * Reports whether programme links can be edited right now.
 */
using UnityEngine;

public interface IProgrammeLinksEditReadyController
{
    bool IsEditReady();
}
