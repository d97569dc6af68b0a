/*
 * Inspector panel for a single ProgrammeTask, with its name set in the Unity inspector.
 */
using VALVIDEX.Controller;
using VALVIDEX;
using UnityEngine;
using Zenject;

public class TaskInspectorPanel : ObjectInspectorPanel<ProgrammeTask>
{   
    [SerializeField]
    private string _name;
    public override string Name => _name;

    public override bool AllowMultiSelect => false;
}
