/*
 * Enumerates shape objects and looks one up by guid through a try-get returning bool.
 */
using System.Collections.Generic;
using VALVIDEX;

public interface IShapeObjectController
{
	IEnumerable<IShapeObject> AllShapes();
	bool TryGetShape(string guid, out IShapeObject shape);
}
