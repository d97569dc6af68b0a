/*
 * Defines the contract every manual-link action implements, with each step taking the shared
 * Context.
 */
namespace ProgrammeExport.ManualLinks.Action
{
    public abstract class IImport
    {
        public abstract void PreApply(Context context);

        public abstract void Apply(Context context);

        public abstract void Validate(Context context);
    }
}
