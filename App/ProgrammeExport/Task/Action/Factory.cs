using System;

namespace ProgrammeExport.Task.Action
{
    public static class Factory
    {
        /// <summary>
        /// Matches the action name case-insensitively, so "delete" and "DELETE" both give Delete.
        /// Any other text, including null or empty, gives None, which changes nothing.
        /// </summary>
        public static IImport Instantiate(string actionName, Exporter import)
        {
            if (string.Equals(actionName, "Delete", StringComparison.OrdinalIgnoreCase)) return new Action.Delete(import);
            if (string.Equals(actionName, "Update", StringComparison.OrdinalIgnoreCase)) return new Action.Update(import);
            if (string.Equals(actionName, "Create", StringComparison.OrdinalIgnoreCase)) return new Action.Create(import);
            return new Action.None(import);
        }
    }
}
