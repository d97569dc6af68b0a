/*
 * Drives ModelVisibilityController against a proxy model instead of a scene, then checks the
 * material alpha, render queue and the transparency-changed event.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Model visibility: a model's opacity shows in its materials.</summary>
public class ModelVisibilityTests
{
    public class Model : DispatchProxy
    {
        public Renderer[] Renderers;
        /// <summary>
        /// Only the Renderers getter returns something; every other IProjectObject call returns
        /// null.
        /// </summary>
        protected override object Invoke(MethodInfo method, object[] args) => method.Name == "get_Renderers" ? Renderers : null;
    }

    [Fact]
    public void AModelsOpacityReachesItsMaterialsAndForcedTransparencyLastsUntilTheLastForcerLetsGo()
    {
        var renderer = new GameObject("bim").AddComponent<MeshRenderer>();
        renderer.material.SetColor(GLTFast.Materials.MaterialProperty.BaseColor, Color.white);
        var model = DispatchProxy.Create<IProjectObject, Model>();
        ((Model)(object)model).Renderers = new Renderer[] { renderer };
        var controller = new ModelVisibilityController(null);
        float changedTo = -1;
        controller.OnTransparencyChanged += (projectObject, prev, alpha) => changedTo = alpha;
        float Alpha() => MaterialData.GetColorGLTF(renderer.material).a;

        controller.SetProjectObjectModelTransparency(model, 0.5f);
        // At 0.5 the event, getter and material alpha all read 0.5, and the material moves to
        // render queue 3000.
        Assert.Equal((0.5f, 0.5f, 0.5f, 3000), (changedTo, controller.GetProjectObjectModelTransparency(model), Alpha(), renderer.material.renderQueue));

        object first = new(), second = new();
        controller.SetProjectObjectModelTransparency(model, 1f);
        Assert.True(controller.TryForceProjectObjectTransparency(model, first, true));
        Assert.True(controller.TryForceProjectObjectTransparency(model, second, true));
        // A second force by the same forcer returns false.
        Assert.False(controller.TryForceProjectObjectTransparency(model, second, true));
        Assert.True(controller.TryForceProjectObjectTransparency(model, first, false));
        // Forced alpha holds while the second forcer still holds, even after the first lets go.
        Assert.Equal(ModelVisibilityController.ForcedTransparentAlpha, Alpha());
        controller.TryForceProjectObjectTransparency(model, second, false);
        // Once the last forcer lets go, the set value 1 returns, with render queue 2000.
        Assert.Equal((1f, 2000), (Alpha(), renderer.material.renderQueue));
    }
}
