/*
 * Raises an event when the update-project button is pressed.
 */
using System;

public interface IProjectMenuBarView
{
    event Action OnUpdateProjectPressed;
}
