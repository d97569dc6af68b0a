/*
 * Binds the editor view from its component, plus a new controller instance, for injection.
 */
using UnityEngine;
using Zenject;

public class SearchSetEditorInstaller : VBMonoInstaller
{
  public override void InstallBindings()
  {
    base.InstallBindings();
    BindFromComponent<ISearchSetEditor>();
    BindNewInstance<SearchSetEditorController>();
  }
}
