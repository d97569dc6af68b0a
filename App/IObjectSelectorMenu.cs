using Deets;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

/// <summary>
/// A popup window for picking an arbitrary <see cref="ISelectable"/>
/// </summary>
public interface IObjectSelectorMenu :IPopup {
	/// <summary>
	/// currentSelectable is highlighted. defaultTexture is used for items that have no icon of
	/// their own.
	/// </summary>
	void SetItems(string pickerTitle, ISelectable currentSelectable, IEnumerable<ISelectable> selectables, TextureFieldData defaultTexture, Action<ISelectable> onSelected);
	/// <summary>
	/// Closes the menu.
	/// </summary>
	void Close();
}
