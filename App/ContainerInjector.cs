/*
 * Keeps the global injector as a list of Zenject containers, newest last. The first AddContainer
 * creates the instance, and removing the last container disposes it, which clears
 * Injector.Instance. Resolution searches from newest to oldest, while injection uses the newest
 * only. Re-implementing IInjector routes interface calls, including those from Injector's static
 * helpers, to these methods.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;


public class ContainerInjector : Injector, IInjector
{
    public readonly List<DiContainer> Containers = new List<DiContainer>();
    
    
    public static void AddContainer(DiContainer container)
    {
        if (Instance == null) {
            // The base constructor makes the new object Instance, so the container lands in the
            // injector just registered.
            new ContainerInjector().Containers.Add(container);
        } else if (Instance is ContainerInjector containerInjector) {
            containerInjector.Containers.Add(container);
        } else {
            Debug.LogError("Can't AddContainer because the current Injector.Instance is not a ContainerInjector.");
        }
    }
    
    public static void RemoveContainer(DiContainer container)
    {
        // Disposes only if the container was present and its removal left the list empty.
        if (Instance is ContainerInjector injector && injector.Containers.Remove(container) && injector.Containers.Count == 0) {
            injector.Dispose();
        }
    }

    public static DiContainer LastContainer
    {
        get => (Instance as ContainerInjector) is {Containers: { Count: > 0} containers} ? containers[containers.Count - 1] : null;
    }


    object IInjector.TryResolve(Type type)
    {
        DiContainer previousContainer = null;

        for (int i = Containers.Count - 1; i >= 0; i--) {
            var container = Containers[i];
            // A container repeated back-to-back is queried once.
            if (container != previousContainer) {
                var resolved = container.TryResolve(type);
                if (resolved != null) {
                    return resolved;
                } else {
                    previousContainer = container;
                }
            }
        }

        return null;
    }

    void IInjector.Inject(object injectable)
    {
        var topContainer = Containers[Containers.Count - 1];
        if (injectable is GameObject gameObject) {
            topContainer.InjectGameObject(gameObject);
        } else {
            topContainer.Inject(injectable);
        }
    }
}
