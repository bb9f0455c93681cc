/*
 * A direction enum whose values are +1 and −1, and an interface for binary write and read.
 */
using UnityEngine;

public enum FourierDirection
{
	Forward = 1,
	Backward =-1
};

public interface IBinarySerializable
{
	void WriteBinary(System.IO.BinaryWriter writer);
	void ReadBinary(System.IO.BinaryReader reader);
};
