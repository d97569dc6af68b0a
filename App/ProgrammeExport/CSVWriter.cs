using System.IO;

namespace ProgrammeExport
{
    /// <summary>
    /// Logic for writing CSV files.
    ///
    /// Key difference to <see cref="CSVReader"/> is that it does no validation, partially due to the sequential
    /// nature of the data, as ensuring the values are written correctly is the responsibility of the implementer.
    /// </summary>
    public class CSVWriter : IExportWriter
    {
        public readonly char Separator;
        public readonly TextWriter Writer;

        public CSVWriter(char separator, TextWriter writer)
        {
            Separator = separator;
            Writer = writer;
        }

        /// <summary>
        /// Writes the separator before every value, so each line begins with a separator and a null
        /// leaves an empty field.
        /// </summary>
        public void Write(object value)
        {
            Writer.Write(Separator);
            if (value != null)
                Writer.Write(value);
        }

        public void WriteLine()
        {
            Writer.WriteLine();
        }
    }
}
