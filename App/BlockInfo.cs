/*
 * Serializable record of a block's id and index, with its raw bytes.
 */
using System;

[Serializable]
public class BlockInfo
{
	public string BlockId;
	public byte[] Data;
	public int Index;
}
