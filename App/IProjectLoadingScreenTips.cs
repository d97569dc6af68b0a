/*
 * Declares one call that returns a random tip string for the loading screen.
 */
using UnityEngine;

public interface IProjectLoadingScreenTips
{
    string GetRandomTip();
}
