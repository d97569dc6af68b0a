
/*
 * Adds a check for whether a tenant equals its type's default value.
 */
namespace Lorsania.Unity
{
    public static class LorsaniaTenantExtensions
    {
        public static bool IsDefault(this LorsaniaTenant tenant)
        {
            return tenant.Equals(default(LorsaniaTenant));
        }
    }
}
