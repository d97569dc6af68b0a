/*
 * Represents a project member by email with a permission level; once a member is Creator, that
 * level is sticky.
 */
using System.Collections.Generic;
using System;

public class ProjectUser
{
    public string Email;
    public DateTime? LastAccessDate;
    
    UserAccessPermissions _permissions = UserAccessPermissions.Editor;
    public UserAccessPermissions Permissions
    {
        get { return _permissions; }
        set
        {
            // Once Creator, every later assignment is ignored, so a creator cannot be demoted. The
            // default is Editor.
            if (_permissions == UserAccessPermissions.Creator)
                return;
            _permissions = value;
        }
    }
    
    public bool CanBeDeleted(string currentUserEmail)
    {
        // Uses ordinal string comparison, so an email differing from the current one only by case
        // counts as another user.
        return Permissions != UserAccessPermissions.Creator && Email != currentUserEmail;
    }
    
    public ProjectUser(string email)
    {
        this.Email = email;
    }
    
    public static List<string> GetEmails(List<ProjectUser> users)
    {
        List<string> output = new List<string>();
        foreach (ProjectUser user in users)
        {
            // Order follows the input list, and duplicates are kept.
            output.Add(user.Email);
        }
        return output;
    }
}
