/*
 * Declares the contract for managing view states held in an eventful dictionary keyed by string.
 * Its methods create, screenshot, rename and delete view states, and its two events carry
 * screenshot data and deleted view states.
 */
using System;
using System.Collections.Generic;

public interface IViewStateDataController
{
    EventfulDictionary<string, ViewState> ViewStates { get; }


    event Action<ViewState, ViewStateScreenshotData> OnViewStateScreenshotData;


    event Action<ViewState> OnViewStateDeleteData;


    string CreateNewViewState(
        ViewStateCreateData createData, IEnumerable<ViewStateVisibilityData> viewStateVisibilityData);


    void CreateNewViewStateScreenshot(string guid, ViewStateScreenshotData screenshotData);


    void DeleteViewState(string viewStateGuid);


    void RenameViewState(string viewStateGuid, string name);
}
