/// <summary>
/// A user's access to a project, lowest first. Reader/Editor/Creator are the project-user names of
/// Read/ReadAndWrite/Admin.
/// </summary>
public enum UserAccessPermissions
{
    None,
    Read,
    Reader = Read,
    ReadAndWrite,
    Editor = ReadAndWrite,
    Admin,
    Creator = Admin
}
