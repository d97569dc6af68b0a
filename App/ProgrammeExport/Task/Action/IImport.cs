/*
 * Contract for task import actions: two validation passes, then Apply for accepted rows.
 */
namespace ProgrammeExport.Task.Action
{
    public abstract class IImport
    {
        public abstract void Apply(Context context);
        public abstract void ValidatePre(Context context);
        public abstract void ValidatePost(Context context);
    }
}
