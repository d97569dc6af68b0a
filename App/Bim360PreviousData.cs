/*
 * Holds one public string field, urn, with no behaviour.
 */
using UnityEngine;

public class Bim360PreviousData
{
	public string urn;
}
