/*
 * Maps an action name to its action object by comparing it, ignoring case, with each class's
 * CName, so "delete" and "DELETE" both give a Delete.
 */
using VALVIDEX.Controller;

namespace ProgrammeExport.ManualLinks.Action
{
    public static class Factory
    {
        public static IImport Instantiate(string actionName, Exporter import)
        {
            if (string.Equals(actionName, Delete.CName, System.StringComparison.OrdinalIgnoreCase))
            {
                return new Delete(import);
            }
            else if(string.Equals(actionName, Update.CName, System.StringComparison.OrdinalIgnoreCase))
            {
                return new Update(import);
            }
            else if (string.Equals(actionName, Create.CName, System.StringComparison.OrdinalIgnoreCase))
            {
                return new Create(import);
            }
            else
            {
                // Any other name, including null or empty, falls back to None, which only adds
                // warnings and makes no change.
                return new None(import);
            }
        }
    }
}
