/*
 * Edits a list of strings as rows cloned from ItemTemplate. The add button appends an empty row,
 * and each row's own button removes it. Set stores the placeholder and content type that later
 * rows will use and destroys any existing rows. ValueString joins the row texts with commas. The
 * content root stays hidden whenever there are no rows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Deets
{
    public class ArrayFieldView : FieldView, IArrayFieldView
    {
        public List<ArrayItemView> Items { get; } = new List<ArrayItemView>();

        [field: SerializeField] public Button AddItemButton { get; private set; }
        [field: SerializeField] public RectTransform ItemContentRoot { get; private set; }
        [field: SerializeField] public ArrayItemView ItemTemplate { get; private set; }
        public string Placeholder { get; private set; }
        public TMP_InputField.ContentType ContentType { get; private set; }

        public bool HasValue => Items.Count > 0;
        public string ValueString
        {
            get
            {
                if (!HasValue)
                    return "";

                var sb = new StringBuilder();
                foreach (var item in Items)
                {
                    // Puts a separator only between entries, so the texts "a" and "b" give "a,b".
                    if (sb.Length > 0)
                        sb.Append(',');
                    sb.Append(item.Field.text);
                }
                return sb.ToString();
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Hides the template so it never shows as a row, and hides the root until the first
            // item is added.
            ItemContentRoot.gameObject.SetActive(false);
            ItemTemplate.gameObject.SetActive(false);
            AddItemButton.onClick.SetListener(() => AddItem(""));
        }

        public IArrayFieldView Set(string placeholder, TMP_InputField.ContentType contentType = TMP_InputField.ContentType.Standard)
        {
            Placeholder = placeholder;
            ContentType = contentType;
            // Rows read Placeholder and ContentType when they are created, so Set should run
            // before AddItem.
            Items.DestroyAllAndClear();
            return this;
        }

        public ArrayItemView AddItem(string text)
        {
            ItemContentRoot.gameObject.SetActive(true);

            var item = Instantiate(ItemTemplate, ItemContentRoot, false);
            // The removal callback captures this specific row, so each row's button removes only
            // itself.
            item.Set(text, Placeholder, ContentType, () => RemoveItem(item));
            item.gameObject.SetActive(true);
            Items.Add(item);
            return item;
        }

        public void RemoveItem(ArrayItemView item)
        {
            Items.Remove(item);
            Destroy(item.gameObject);

            // Hides the container again once the last row is removed.
            if (Items.Count == 0)
                ItemContentRoot.gameObject.SetActive(false);
        }
    }
}
