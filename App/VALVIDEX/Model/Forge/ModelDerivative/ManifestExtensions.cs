/*
 * Depth-first search of a manifest's child trees that collects each node matching all of the given
 * criteria; a null or empty criterion matches anything. Traverse visits each derivative's
 * top-level children, and Process recurses into nested nodes while the callback returns true.
 * Search's callback always returns true, so the whole tree is searched. Results come in pre-order,
 * with each parent before its descendants.
 */
using System;
using System.Collections.Generic;

namespace VALVIDEX.Model.Forge.ModelDerivative
{
	public static class ManifestExtensions
	{
		public static List<Child> Search(this Manifest manifest, string guid, string type, string role, string mime)
		{
			List<Child> matches = new List<Child>();
			Traverse(manifest, delegate(Child child)
			{
				if (string.IsNullOrEmpty(guid) || child.guid == guid)
				{
					if (string.IsNullOrEmpty(type) || child.type == type)
					{
						if (string.IsNullOrEmpty(role) || child.role == role)
						{
							if (string.IsNullOrEmpty(mime) || child.mime == mime)
							{
								matches.Add(child);
							}
						}
					}
				}
				return true;
			});
			return matches;
		}

		private static void Traverse(Manifest manifest, Func<Child, bool> callback)
		{
			foreach (Derivative derivative in manifest.derivatives)
			{
				// Derivatives with null or empty children are skipped, but manifest.derivatives
				// itself must not be null.
				if (derivative.children != null && derivative.children.Count > 0)
				{
					foreach (Child child in derivative.children)
					{
						Process(child, callback);
					}
				}
			}
		}

		private static void Process(Child node, Func<Child, bool> callback)
		{
			if (callback(node) && !node.children.IsNullOrEmpty())
			{
				foreach (Child child in node.children)
				{
					Process(child, callback);
				}
			}
		}
	}
}
