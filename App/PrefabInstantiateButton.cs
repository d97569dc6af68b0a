/*
 * Each button click toggles one prefab instance under the parent: the first click instantiates it
 * and the next click destroys it.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrefabInstantiateButton : MonoBehaviour
{
    [SerializeField] private Button _button;
    [SerializeField] private Transform _parent;
    [SerializeField] private GameObject _prefab;

    private GameObject _instance;

    private void Awake()
    {
        _button.onClick.AddListener(InstantiatePrefab);
    }

    private void InstantiatePrefab()
    {
        // Unity's == reports destroyed objects as null, so the click after Destroy creates a new
        // instance.
        if (_instance == null)
        {
            _instance = Instantiate(_prefab, _parent, false);
        }
        else
        {
            Destroy(_instance);
        }
    }
}
