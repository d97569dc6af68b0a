/*
 * Declares an output sink with Write for any object, and WriteLine.
 */
namespace ProgrammeExport
{
    public interface IExportWriter
    {
        void Write(object value);


        void WriteLine();
    }
}
