/*
 * Reads separator-delimited text one record at a time. The constructor takes the first non-blank
 * line as the headers. Each ReadValues call then loads the next record, and ApplyValues passes
 * each header and value pair to a callback. ApplyValues depends on a successful ReadValues before
 * it, because Values stays null until then.
 */
using System;
using System.IO;

namespace ProgrammeExport
{
    /// <summary>
    /// This reader implementation takes a TextReader and a separator character.
    /// <br/>
    /// Client code will query values by Key name.
    /// </summary>
    public class CSVReader : IExportReader
    {
        public readonly char Separator;
        public readonly TextReader Reader;
        private readonly string[] Headers;
        private string[] Values;

        public CSVReader(char separator, TextReader reader)
        {
            Separator = separator;
            Reader = reader;
            TryGetValues(out Headers);
        }

        /// <summary>
        /// A truly empty line ends reading just like end of input, so any records after it are
        /// never reached. Lines holding only whitespace are skipped.
        /// </summary>
        private bool TryGetValues(out string[] values)
        {
            string line;
            do
            {
                line = Reader.ReadLine();
                if (string.IsNullOrEmpty(line))
                {
                    values = null;
                    return false;
                }
            } 
            while (string.IsNullOrWhiteSpace(line));
            values = line.Split(Separator);
            return true;
        }

        public bool ReadValues()
        {
            // A record whose field count differs from the header count is rejected, which also
            // keeps the indexing in ApplyValues in range.
            if (!TryGetValues(out Values)
                || Values.Length != Headers.Length)
                return false;
            return true;
        }

        public void ApplyValues(Action<string, string> onValue)
        {
            for(int i = 0; i < Headers.Length; i++)
                onValue(Headers[i], Values[i]);
        }
    }
}
