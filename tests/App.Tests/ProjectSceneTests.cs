using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 10 job 5, the project scene: behind the licence check (the test's own licensed token, handed in by the test's
/// sign-in host as the program receives tokens), with the tenant connected and a project chosen as ProjectControllerPC
/// loads it, the project scene builds as the start builds it: every binding of its scene context resolves and every
/// view it binds wakes.
/// </summary>
public class ProjectSceneTests : IDisposable
{
    const string Email = "site.lead@example.com";

    public void Dispose() => ProgramRun.Close();

    [Fact]
    public void BehindTheLicenceCheckAChosenProjectsSceneBuildsWithEveryBindingResolvedAndEveryViewWoken()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "Ring Road");
        ProgramRun.CreateProject(Email, tenantId, "North Bridge");
        var exceptions = new List<string>();
        Application.LogCallback log = (message, stack, type) => { if (type == LogType.Exception) exceptions.Add(message + "\n" + stack); };
        Application.logMessageReceived += log;
        try
        {
            var context = ProgramRun.OpenProject(Email, tenantId, "North Bridge");

            Assert.True(context.HasResolved);
            Assert.Equal("North Bridge", Injector.Resolve<ProjectControllerPC>().ProjectData.name);
            var bindings = (IEnumerable<object>)typeof(Zenject.DiContainer).GetField("_ordered", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(context.Container);
            foreach (var binding in bindings.Where(b => (bool)b.GetType().GetField("Single").GetValue(b)).ToArray())
            {
                var resolved = context.Container.Resolve(((List<Type>)binding.GetType().GetField("Contracts").GetValue(binding))[0]);
                if (resolved is MonoBehaviour view)
                    Assert.True((bool)typeof(MonoBehaviour).GetField("m_Awoken", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view), view.GetType().Name + " " + view.name);
            }
            Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
        }
        finally { Application.logMessageReceived -= log; }
    }
}
