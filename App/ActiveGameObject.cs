/*
 * Activates a GameObject for the span of a using block: the constructor calls SetActive(true) and
 * Dispose calls SetActive(false), whatever the object's earlier state.
 */
using System;
using System.Data.SqlTypes;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public readonly struct ActiveGameObject : IDisposable
{
    private readonly GameObject _gameObject;

    public ActiveGameObject(Component component) : this(component.gameObject) { }

    public ActiveGameObject(GameObject gameObject)
    {
        _gameObject = gameObject;

        _gameObject.SetActive(true);
    }

    public void Dispose()
    {
        _gameObject.SetActive(false);
    }
}
