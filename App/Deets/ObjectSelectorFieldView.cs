/*
 * Holds the state for a field that opens a selection popup and shows that state in a view. The
 * view registers one callback that runs now and on every change of its bound data object. That
 * callback shows or hides the toggle, thumbnail and detail button, binds the row height, and moves
 * the close-picker subscription to the new data. Clicking the selector button builds a new menu
 * from the data's title, current item, item factory and selection callback. Calling ClosePicker on
 * the bound data closes the menu this view last opened.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Pool;
using System.Linq;
using Zenject;

namespace Deets
{
	public class ObjectSelectorFieldViewData : IDeetsInteractableData
	{
		/// <summary>
		/// Row minimum height used until a height is bound, and used directly when no data is
		/// bound.
		/// </summary>
		public const float DefaultItemHeight = 50;
		
		public EventfulValue<string> PickerTitle { get; set; } = new();
		public ISelectable CurrentSelected { get; set; }
		/// <summary>
		/// A factory rather than a list, so the items are gathered again at each click and reflect
		/// the state at that moment.
		/// </summary>
		public Func<IEnumerable<ISelectable>> Selectables { get; set; }
		/// <summary>
		/// Starts with an empty delegate so ClosePicker can raise the event even when no view is
		/// subscribed.
		/// </summary>
		public event Action OnClosePicker = delegate { };
		/// <summary>
		/// When null, the view disables the selector button and clicks are ignored.
		/// </summary>
		public Action<ISelectable> OnSelected { get; set; }

		public NamedAction DetailAction { get; set; }
		public Texture2D Thumbnail { get; set; }
		
		public TextureFieldData ViewDefaultThumbnail { get; set; }

		public EventfulValue<bool> IsToggled { get; set; } = new ();
		public bool Toggleable { get; set; }

		public EventfulValue<float> ElementHeight { get; set; } = new(DefaultItemHeight);

		public ObjectSelectorFieldViewData(string pickerTitle = null, ISelectable currentSelected = null, Func<IEnumerable<ISelectable>> selectables = null, Action<ISelectable> onSelected = null, NamedAction detailAction = default, Texture2D thumbnail = null)
		{
			PickerTitle.Value = pickerTitle;
            CurrentSelected = currentSelected;
            Selectables = selectables;
            OnSelected = onSelected;
            DetailAction = detailAction;
            Thumbnail = thumbnail;
        }
		
		/// <summary>
		/// Unlike the first constructor, this one sets Toggleable, so the view shows the toggle and
		/// binds it to IsToggled.
		/// </summary>
		public ObjectSelectorFieldViewData(string pickerTitle, ISelectable currentSelected, Func<IEnumerable<ISelectable>> selectables, Action<ISelectable> onSelected, NamedAction detailAction, Texture2D thumbnail, bool isToggled)
		{
			PickerTitle.Value = pickerTitle;
            CurrentSelected = currentSelected;
            Selectables = selectables;
            OnSelected = onSelected;
            DetailAction = detailAction;
            Thumbnail = thumbnail;
            Toggleable = true;
            IsToggled.Value = isToggled;
        }

		public void SetThumbnail(Texture2D thumbnail) 
		{
			Thumbnail = thumbnail;
		}

		/// <summary>
		/// The subscribed view responds by closing its open menu, if one still exists.
		/// </summary>
		public void ClosePicker()
		{
			OnClosePicker();
		}
    }

	public class ObjectSelectorFieldView : FieldView<ObjectSelectorFieldViewData>
	{
		[field: SerializeField] public Button ObjectSelectorButton { get; private set; }
		[field: SerializeField] public GameObject ThumbnailObject { get; private set; }
		[field: SerializeField] public GameObject DetailActionObject { get; private set; }
		[field: SerializeField] public TBToggle SelectorToggle { get; private set; }
		[field: SerializeField] public LabelledButton DetailButton { get; private set; }
		[field: SerializeField] public RawImage Thumbnail { get; private set; }
		[field: SerializeField] public LayoutElement LayoutElement { get; private set; }
		public IObjectSelectorMenu ObjectSelectorMenu { get; private set; }
		private ObjectSelectorFieldViewData closePickerSource;

		public override bool FieldIsInteractable
		{
			set
			{
				base.FieldIsInteractable = value;
				ObjectSelectorButton.SetInteractable(FieldIsInteractable);
				SelectorToggle.SetInteractable(FieldIsInteractable);
			}
		}

		public override bool StretchLabel => true;

		protected override void Awake()
		{
			base.Awake();
			// Runs at once and again whenever the data object is replaced, so every child element
			// is rebuilt from the current data alone.
			Eventful.InvokeAndRegisterOnValueChanged(() =>
			{
				if (Eventful.Value?.Toggleable ?? false)
				{
					SelectorToggle.gameObject.SetActive(true);
					UnityEventExtensions.Bind(SelectorToggle, Eventful.Value.IsToggled);
				}
				else
				{
                    SelectorToggle.gameObject.SetActive(false);
                }
                
                if (Eventful.Value?.Thumbnail != null)
				{
					ThumbnailObject.SetActive(true);
					Thumbnail.texture = Eventful.Value.Thumbnail;
				}
				else
				{
					ThumbnailObject.SetActive(false);
				}

				if (Eventful.Value?.DetailAction.Action != null)
				{
					DetailActionObject.SetActive(true);
					DetailButton.Set(Eventful.Value.DetailAction.Name, Eventful.Value.DetailAction.Action);
				}
				else
				{
					DetailActionObject.SetActive(false);
				}

				// Only the currently bound data object keeps TryCloseMenu subscribed.
				if (closePickerSource != null)
					closePickerSource.OnClosePicker -= TryCloseMenu;
				// Remembering the source lets the next data change unsubscribe it, so ClosePicker
				// on an old data object no longer closes this view's menu.
				closePickerSource = Eventful.Value;
				if (Eventful.Value != null)
				{
					Eventful.Value.OnClosePicker += TryCloseMenu;
				}

				// For a bound data object this branch is taken; the else branch covers the case
				// with no data, where the default height is applied.
				if (Eventful.Value?.ElementHeight.Value is not null)
				{
					Eventful.Value.ElementHeight.BindTo(SetElementHeight);
				}
				else
				{
					SetElementHeight(ObjectSelectorFieldViewData.DefaultItemHeight);
				}

            
				// The button is clickable only when the field is interactable and a selection
				// callback exists.
				ObjectSelectorButton.SetInteractable(FieldIsInteractable && Eventful.Value?.OnSelected != null);

			});

			ObjectSelectorButton.onClick.AddListener(() =>
			{
				if (Eventful.Value.OnSelected is null)
					return;

				// Each click creates a new popup and overwrites the stored reference, so
				// TryCloseMenu reaches only the latest one.
				ObjectSelectorMenu = IPopupFactory<IObjectSelectorMenu>.Create();
				ObjectSelectorMenu.SetItems(Eventful.Value.PickerTitle.Value, Eventful.Value.CurrentSelected, Eventful.Value.Selectables(), Eventful.Value.ViewDefaultThumbnail, Eventful.Value.OnSelected);
			});
		}

		private void TryCloseMenu()
		{
            // Covers both a menu that was never opened and one already destroyed.
            if (!ObjectSelectorMenu.IsNullOrDestroyed())
                ObjectSelectorMenu.Close();
        }

		private void SetElementHeight(float height)
		{
			LayoutElement.minHeight = height;
		}

        /// <summary>
        /// Left empty because the callback registered in Awake handles every data change.
        /// </summary>
        protected override void OnValueChangedFrom(ObjectSelectorFieldViewData from) {}

        protected override void OnValueChangedTo(ObjectSelectorFieldViewData to) {}
	}
}
