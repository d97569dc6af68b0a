/*
 * Shows one labelled button per named action, reusing pooled buttons between SetActions calls and
 * hiding the whole component when given no actions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Deets;

public class MenuActions : MonoBehaviour
{
    public List<NamedAction> NamedActions { get; } = new();

    [field: SerializeField] public Transform ContentRoot { get; private set; }
    [field: SerializeField] public LabelledButton ButtonTemplate { get; private set; }

    private readonly ActivePrefabPool<LabelledButton> Buttons = new();

    protected virtual void OnDestroy()
    {
        Buttons.Dispose();
    }

    public void SetActions(IEnumerable<NamedAction> namedActions)
    {
        Buttons.Prefab = ButtonTemplate;
        NamedActions.Clear();
        NamedActions.AddRange(namedActions);

        if (NamedActions.IsNullOrEmpty())
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);

        for (int i = 0; i < NamedActions.Count; i++)
        {
            NamedAction namedAction = NamedActions[i];
            // A button already active at this index keeps its earlier listener, so a listener is
            // added only to newly acquired ones.
            bool existed = i < Buttons.ActiveItems.Count;
            LabelledButton button = Buttons.GetOrAcquire(i, ContentRoot);
            button.Text = namedAction.Name;
            // An action without a delegate still shows its name but cannot be clicked.
            button.IsInteractable = namedAction.Action != null;
            if (!existed)
            {
                int index = i;
                // The listener looks up NamedActions at click time, so a reused button runs
                // whatever action now holds its index.
                button.OnClick += () => NamedActions[index].Action.Invoke();
            }
        }

        // Pooled buttons past the new count go back to the pool, e.g. 5 shown before and 3 now
        // releases 2.
        Buttons.ReleaseExcess(NamedActions.Count);
    }
}
