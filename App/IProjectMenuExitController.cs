/*
 * Declares two ways to leave the project menu: back to login, or exit.
 */
using UnityEngine;

public interface IProjectMenuExitController
{
    void BackToLoginMenu();
    void Exit();
}
