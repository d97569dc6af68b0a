/*
 * One output of a derivative manifest, holding a tree of Child nodes. FindPrimaryChild picks the
 * first complete, successful 3d child. It returns that child if it has a URN, and otherwise the
 * first of its direct graphics children that has one.
 */
using System.Collections.Generic;
using System.IO;

namespace VALVIDEX.Model.Forge.ModelDerivative
{
	public class Derivative : IEventItem
	{
		public string name;

		public string hasThumbnail;

		public string status;

		public string progress;

		public string outputType;

		public List<Child> children = new List<Child>();

		public Manifest Manifest { get; set; }

		public Child PrimaryChild { get; set; }

		public string GetName()
		{
			// Replaces the extension of name with outputType, so "house.ifc" with output "svf"
			// gives "house.svf".
			return Path.ChangeExtension(name, outputType);
		}

		public Child FindPrimaryChild()
		{
			return FindDefaultChild(children);
		}

		private Child FindDefaultChild(List<Child> childList)
		{
			foreach (Child child in childList)
			{
				if (child.role == "3d" && child.progress == "complete" && child.status == "success")
				{
					if (string.IsNullOrEmpty(child.urn))
					{
						// Only the first matching 3d child is examined. If it has no URN and no
						// graphics child with one, the result is null, even when a later 3d child
						// would qualify.
						return FindGraphicsChild(child.children);
					}
					return child;
				}
			}
			return null;
		}

		private Child FindGraphicsChild(List<Child> childList)
		{
			foreach (Child child in childList)
			{
				if (child.role == "graphics" && !string.IsNullOrEmpty(child.urn))
				{
					return child;
				}
			}
			return null;
		}
	}
}
