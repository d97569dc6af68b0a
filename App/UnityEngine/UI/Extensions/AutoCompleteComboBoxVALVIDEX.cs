namespace UnityEngine.UI.Extensions
{
    using System.Collections.Generic;
    using System.Linq;
    using TMPro;

    /// <summary>
    /// Combo box whose chosen entry is written into a separate TMP_InputField (MainInput) rather
    /// than its own input.
    /// </summary>
    public class AutoCompleteComboBoxVALVIDEX : AutoCompleteComboBox
    {
        [field: SerializeField]
        public TMP_InputField MainInput { get; private set; }

        [field: SerializeField]
        public Button DropdownButton { get; private set; }

		protected override void OnItemClicked(string item)
        {
            // Set Text first, then copy it, so MainInput shows the same value the base class now
            // holds.
            Text = item;
            MainInput.text = Text;
			ToggleDropdownPanel(true);
        }

        protected override void SetInputTextColor()
		{
			if (InputColorMatching)
			{
				if (_selectionIsValid)
				{
					MainInput.textComponent.color = ValidSelectionTextColor;
				}
				else
				{
					// Invalid selection: the colour depends on whether any items are still in the
					// panel.
					if (_panelItems.Count > 0)
					{
						MainInput.textComponent.color = MatchingItemsRemainingTextColor;
					}
					else
					{
						MainInput.textComponent.color = NoItemsRemainingTextColor;
					}
				}
			}
		}

		/// <summary>
		/// This function fills the panel with the 'AvailableItems' list
		/// It also instantiates itembuttons as necessary, assigns their title and onClick functions
		/// It also adds them to the panelObjects list
		/// </summary>
		protected override void RebuildPanel()
		{
			if (_isPanelActive)
			{
				ToggleDropdownPanel(false);
			}

			// All three lists are cleared before refilling, so entries from the previous options
			// never survive a rebuild.
			_panelItems.Clear();
			_prunedPanelItems.Clear();
			panelObjects.Clear();

			foreach (Transform child in _itemsPanelRT.transform)
			{
				Destroy(child.gameObject);
			}

			foreach (string item in this.AvailableOptions)
			{
				_panelItems.Add(item);
			}

			// panelObjects was just cleared, so this starts empty and every option gets a fresh
			// instance.
			List<GameObject> childrenGOs = new List<GameObject>(panelObjects.Values);

			// populate panel with items
			int childCounter = 0;

			// we add new items when there are not enough pool items to use
			while (childrenGOs.Count < this.AvailableOptions.Count)
			{
				GameObject itemGO = Instantiate(itemTemplate); // Instantiate
				itemGO.name = "Item " + childCounter;
				itemGO.transform.SetParent(_itemsPanelRT, false);
				childrenGOs.Add(itemGO);
				childCounter++;
			}

			// update text and onclicks
			for (int i = 0; i < childrenGOs.Count; i++)
			{
				// if we go over the number of available items we disable the gameobject (pooling)
				childrenGOs[i].SetActive(i <= this.AvailableOptions.Count);
				if (i < this.AvailableOptions.Count)
				{
					childrenGOs[i].name = "Item " + i + " " + _panelItems[i];
					childrenGOs[i].transform.Find("Text").GetComponent<TMP_Text>().text = _panelItems[i];

					Button btn = childrenGOs[i].GetComponent<Button>();
					// Clearing old listeners keeps a reused button from firing several item
					// clicks.
					btn.onClick.RemoveAllListeners();
					// set closure variables
					string textOfItem = _panelItems[i];
					// textOfItem is copied per iteration so each listener keeps its own item
					// rather than the loop index.
					btn.onClick.AddListener(() => OnItemClicked(textOfItem));
					panelObjects[_panelItems[i]] = childrenGOs[i];
				}
			}

			SetInputTextColor();
		}

		/// <summary>
		/// Show or hide the dropdown panel
		/// </summary>

		public override void ShowDropdownPanel(bool show)
		{
			// The overlay lookup is done lazily on first show instead of in OnEnable.
			if (_overlayRT == null)
			{
				// Moved from OnEnable() to here since everything gets Disabled/Enabled at editor time too which causes a crash...
				_rectTransform = GetComponent<RectTransform>();
				_overlayRT = _rectTransform.Find("Overlay").GetComponent<RectTransform>();
			}
			_isPanelActive = show;
			_overlayRT.gameObject.SetActive(_isPanelActive);
			if (_isPanelActive)
			{
				// Moving to last sibling draws the open panel above its sibling UI.
				this.transform.SetAsLastSibling();
			}
		}
    }
}
