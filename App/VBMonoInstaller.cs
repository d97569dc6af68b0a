/*
 * Base installer that adds its container to ContainerInjector when installing bindings and removes
 * it on destroy, with helpers for common binding shapes.
 */
using UnityEngine;
using Zenject;


public abstract class VBMonoInstaller : MonoInstaller
{
    public override void InstallBindings()
    {
        ContainerInjector.AddContainer(Container);
    }

    public virtual void OnDestroy()
    {
        ContainerInjector.RemoveContainer(Container);
    }

    public void BindFromComponent<T>()
    {
        Container.BindInterfacesAndSelfTo<T>().FromComponentInHierarchy(true).AsSingle();
    }

    public void BindNewInstance<T>()
    {
        // NonLazy creates the single instance when the container resolves, even if nothing
        // requests it.
        Container.BindInterfacesAndSelfTo<T>().AsSingle().NonLazy();
    }

    public void BindFromInstance<T>(T instance)
    {
        Container.Bind<T>().FromInstance(instance).AsSingle();
    }
}
