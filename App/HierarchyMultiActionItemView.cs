/*
 * Caches the HierarchyGroup and MultiActionItemView components that RequireComponent keeps on this
 * object. Init is public so callers can fill the references before Awake runs.
 */
using VALVIDEX.UI;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(HierarchyGroup), typeof(MultiActionItemView))]
public class HierarchyMultiActionItemView : MonoBehaviour
{
    public HierarchyGroup HierarchyGroup { get; private set; }
    public MultiActionItemView MultiActionItemView { get; private set; }
    
    private void Awake()
    {
        Init();
    }
    
    public void Init()
    {
        HierarchyGroup = GetComponent<HierarchyGroup>();
        MultiActionItemView = GetComponent<MultiActionItemView>();
    }
}
