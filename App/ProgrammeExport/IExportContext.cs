using System.Collections.Generic;
using System.IO;

namespace ProgrammeExport
{
    /// <summary>
    /// Defines part of the logic for applying changes to the programme from external files, kept here as common logic.
    /// <br/>
    /// It exports the current changes, then separately validates and imports new data, with multiple steps, enabling 
    /// a varierty of custom behaviours that preserve only desired programme data.
    /// <br/>
    /// Export should be non-destructive, but by implementing this interface "Import" and subsequently "Apply", 
    /// allowing the record of changes to be updated to the programme.
    /// <br/>
    /// I have only described two example use cases for this definition. The export processes are:<br/>
    /// A) 1. Created by domain experts of the programme<br/>
    /// 2. Exported<br/>
    /// 3. Imported - Ensures no changes to imported data and all original ids are valid.<br/>
    /// 4. Validated - Ensures new data is valid; only programmers can modify serialiser code.<br/>
    /// 5. Applied - Created by <see cref="PreApply"/><br/>
    /// <br/>
    /// B. Use Case is somewhat reversed. The programme is modified improperly by private programmer scripts but then
    /// changes are re-imported back into the main programme with the other exports.<br/>
    /// 1. Created by domain experts of the programme<br/>
    /// 2. Exported<br/>
    /// 3. Imported - Removed orignial task links when task properties have changed.<br/>
    /// Maintained orginal soft-link ids for other; e.g. pds field, bim models etc.<br/>
    /// Creates new task names in 'created' tasks under a standard root task.<br/>
    /// 4. Validated - Task names don't exceed maximum length, new task ids don't collide. <br/>
    /// Links aren't empty. Soft-link ids match to linked objects on the programme.<br/>
    /// 5. Applied - Correctly updates programme objects.<br/>
    /// </summary>
    public interface IExportContext
    {
        /// <summary>
        /// Tab-separated, matching the .tsv extension.
        /// </summary>
        public const char Separator = '\t';
        public const string Extension = ".tsv";
        public bool HasErrors => !Errors.IsNullOrEmpty();
        public bool HasChanges { get; }
        public string Name { get; }
        public string FileName { get; }
        public List<string> Errors { get; }
        public List<string> Warnings { get; }
        public List<string> Creations { get; }
        public List<string> Updates { get; }
        public List<string> Deletions { get; }

        public void Export(string directory)
        {
            // FileMode.Create overwrites any existing export of the same name.
            using (var fileStream = new FileStream(Path.Combine(directory, FileName + Extension), FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            using (var streamWriter = new StreamWriter(fileStream))
            {
                var writer = new CSVWriter(Separator, streamWriter);
                Export(writer);
            }
        }

        /// <summary>
        /// Returns false only when the file is absent; a file that parses badly still returns true.
        /// </summary>
        public bool Import(string directory)
        {
            var path = Path.Combine(directory, FileName + Extension);
            if (!File.Exists(path))
                return false;

            using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var streamReader = new StreamReader(fileStream))
            {
                var reader = new CSVReader(Separator, streamReader);
                Import(reader);
                return true;
            }
        }

        /// <summary>
        /// Exports Internal Changes using the passed <see cref="IExportWriter"/>
        /// </summary>
        public void Export(IExportWriter writer);

        /// <summary>
        /// Imports, and validates, changes from the passed <see cref="IExportReader"/> into internal applicable state.
        /// </summary>
        public void Import(IExportReader reader);

        /// <summary>
        /// Applies changes from valid internal state to the external state
        /// </summary>
        public void Apply();

        /// <summary>
        /// Performes any required pre-apply validation that isn't a part of the reading process.
        /// Default logic should invalidate all relevant programme state and then call super class.  
        /// </summary>
        public void PreApply();
    }

    /// <summary>
    /// <inheritdoc cref="IExportContext"/>
    /// <br/>
    /// This interface specifies the common methods for collections.<br/>
    /// <br/>
    /// The <typeparamref name="U"/> type is the element held in these lists.<br/>
    /// </summary>
    public interface IExportContext<U> : IExportContext
    {
        public List<U> Exports { get; }
        public List<U> Imports { get; }
        public List<U> Changes { get; }

        /// <summary>
        /// There are changes only when the Changes list holds something.
        /// </summary>
        bool IExportContext.HasChanges => !Changes.IsNullOrEmpty();
    }
}
