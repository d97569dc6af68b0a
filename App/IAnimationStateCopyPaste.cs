/*
 * Pastes animation state onto an assignment at a given time, with CanPaste checking the target
 * first and Paste reporting success.
 */
using VALVIDEX.Controller;
using System;

public interface IAnimationStateCopyPaste
{
	public bool CanPaste(ResourceTaskAssignment pasteAssignment);
	public bool Paste(DateTime pasteTime, ResourceTaskAssignment pasteAssignment, bool deleteExistingKeyFrames, IProgrammeDataController programmeDataController);
}
