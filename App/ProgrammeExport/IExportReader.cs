/*
 * Declares a reader: ReadValues returns a bool, and ApplyValues passes string pairs to a callback.
 */
using System;

namespace ProgrammeExport
{
    public interface IExportReader
    {
        bool ReadValues();


        void ApplyValues(Action<string, string> onValue);
    }
}
