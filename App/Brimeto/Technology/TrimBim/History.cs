using System;

namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// The change history of a product: creation and last modification dates, change action and state.
    /// </summary>
    public class History
    {
        public History(DateTime creationDate, DateTime lastModifiedDate, string changeAction, string state)
        {
            CreationDate = creationDate;
            LastModifiedDate = lastModifiedDate;
            ChangeAction = changeAction;
            State = state;
        }

        public DateTime CreationDate { get; }

        public DateTime LastModifiedDate { get; }

        public string ChangeAction { get; }

        public string State { get; }
    }
}
