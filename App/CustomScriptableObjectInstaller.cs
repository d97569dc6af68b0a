/*
 * Base for ScriptableObject assets that add bindings to a Zenject container passed in by the
 * caller.
 */
using UnityEngine;
using Zenject;


public abstract class CustomScriptableObjectInstaller : ScriptableObject
{
    public abstract void InstallBindings(DiContainer container);
}
