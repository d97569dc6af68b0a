/*
 * Node of a derivative manifest tree. It identifies an output by guid, type, role, MIME type and
 * URN, carries status and progress, and nests further nodes in children.
 */
using System.Collections.Generic;

namespace VALVIDEX.Model.Forge.ModelDerivative
{
	public class Child
	{
		public string guid;

		public string type;

		public string urn;

		public string role;

		public string mime;

		public string name;

		public bool useAsDefault;

		public string status;

		public string viewableID;

		public string progress;

		public string hasThumbnail;

		public List<Child> children = new List<Child>();

		public List<int> resolution = new List<int>();
	}
}
