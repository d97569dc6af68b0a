/*
 * Wraps a TMP input field with validators and an error object whose active state serves as the
 * error flag. The first validator added hooks CheckError to the field's value changes, and every
 * add re-checks the current text at once. All validators run on each change. OnHasErrorChanged
 * fires only when the flag actually flips.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ValidatedInputField : MonoBehaviour, IValidatedInputField
{
    public event Func<string, bool> Validate
    {
        add
        {
            _validate += value;
            if (!_hasRegisteredOnValueChanged)
            {
                _hasRegisteredOnValueChanged = true;
                Input.onValueChanged.AddListener(CheckError);
            }

            // Re-checking on each add shows the error for text already in the field, without
            // waiting for an edit.
            CheckError(text);
        }
        remove => _validate -= value;
    }
    public event Action<bool> OnHasErrorChanged;

    public TMP_InputField.OnChangeEvent onValueChanged => Input.onValueChanged;
    public TMP_InputField.SubmitEvent onEndEdit => Input.onEndEdit;

    [field: SerializeField] public TMP_InputField Input { get; private set; }
    [field: SerializeField] public GameObject Error { get; private set; }

    public string text
    {
        get => Input.text;
        set => Input.text = value;
    }
    public bool interactable
    {
        get => Input.interactable;
        set => Input.SetInteractable(value);
    }

    public bool HasError
    {
        get => Error.activeSelf;
        private set
        {
            if (Error.activeSelf == value)
                return;

            Error.SetActive(value);
            OnHasErrorChanged?.Invoke(value);
        }
    }

    private Func<string, bool> _validate;
    private bool _hasRegisteredOnValueChanged;

    public void AddEvents(Action<bool> onHasErrorChanged, Func<string, bool> validate)
    {
        // The error handler is added before the validator, so a flip caused by the immediate check
        // in Validate's add reaches it.
        OnHasErrorChanged += onHasErrorChanged;
        Validate += validate;
    }

    protected virtual void OnValidate()
    {
        if (Input == null)
            Input = GetComponentInChildren<TMP_InputField>();

        if (Error == null)
        {
            // The error object is found by name: an input named NameInput looks for a child named
            // NameError, inactive children included.
            var errorName = Input != null ? Input.name : name;
            errorName = errorName.Replace(nameof(Input), nameof(Error));

            foreach (var transform in GetComponentsInChildren<Transform>(true))
            {
                if (transform.name == errorName)
                {
                    Error = transform.gameObject;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// With several validators on the delegate, the text is valid only if every one accepts it.
    /// </summary>
    private void CheckError(string value)
    {
        var hasError = false;
        // With no validators the text counts as valid.
        if (_validate != null)
            foreach (Func<string, bool> validator in _validate.GetInvocationList())
                if (!validator(value))
                    hasError = true;
        HasError = hasError;
    }
}
