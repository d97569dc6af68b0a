/*
 * A Zenject GameObjectContext that runs early in script order and builds itself on Awake, taking
 * the most recently registered container as parent if the base Awake left it uninitialized. When
 * destroyed, it tears down child contexts that never awoke, since Unity calls OnDestroy only on
 * objects that became active.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;


[DefaultExecutionOrder(-10_000)]
public class InstallOnAwake : GameObjectContext
{
    public bool DidAwake { get; private set; }


    protected virtual void OnValidate()
    {
        var installers = (List<MonoInstaller>)Installers;
        // Adds each MonoInstaller on this GameObject that is missing from the installer list,
        // without duplicating entries.
        foreach (var installer in GetComponents<MonoInstaller>()) {
            if (!installers.Contains(installer)) {
                installers.Add(installer);
            }
        }
    }

    protected override void Awake()
    {
        DidAwake = true;
        base.Awake();
        if (!Initialized) {
            Construct(ContainerInjector.LastContainer);
        }
    }

    protected virtual void OnDestroy()
    {
        var previous = ObjectPool.AcquireList<InstallOnAwake>();
        // Includes inactive children; this object itself has awoken and is skipped.
        GetComponentsInChildren(true, previous); {
            foreach (var installer in previous) {
                if (!installer.DidAwake) {
                    installer.DestroyManually();
                }
            }
        }
        ObjectPool.Release(previous);
    }

    private void DestroyManually()
    {
        if (TryGetComponent<MonoKernel>(out var kernel)) {
            kernel.OnDestroy();
        }

        foreach (var installer in Installers) {
            if (installer is VBMonoInstaller vbInstaller) {
                vbInstaller.OnDestroy();
            }
        }
    }
}
