/*
 * Top-level derivative manifest: overall status, progress, region, URN and version, plus its
 * derivatives.
 */
using System.Collections.Generic;

namespace VALVIDEX.Model.Forge.ModelDerivative
{
	public class Manifest
	{
		public string type;

		public string hasThumbnail;

		public string status;

		public string progress;

		public string region;

		public string urn;

		public string version;

		public List<Derivative> derivatives = new List<Derivative>();
	}
}
