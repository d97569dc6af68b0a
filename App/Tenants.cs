/*
 * Holds the current tenant globally and reports whether a set changed it.
 */
using Zenject;

public static class Tenants
{
	public static TenantDetails Current { get; private set; }

	public static bool SetEnvironment(TenantDetails next)
	{
		if (next.Equals(Current)) return false;
		Current = next;
		return true;
	}
}
