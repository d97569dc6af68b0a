/*
 * Writes the boundary loops of a BRep as FlatBuffers vectors of vertex-index lists. Outer wires
 * are written one list per array entry. Inner wires are flattened from a dictionary keyed by patch
 * index, and each inner wire stores its key. Each index array is written as a vector before the
 * wire table that points to it, and the wire tables are written before the enclosing vector.
 */
using Google.FlatBuffers;
using System.Collections.Generic;

namespace Brimeto.Technology.TrimBim.Builder.FlatBuffers.BuilderExtensions
{
    using Fbs;

    internal static class WireSerializerExtensions
    {
        internal static VectorOffset SerializeInnerWires(this FlatBufferBuilder builder, IDictionary<int, int[][]> innerWiresIn)
        {
            // Counting first sizes the offset array exactly, and an empty dictionary gives an
            // empty vector; wires are written in the dictionary's enumeration order.
            var innerWireCount = 0;
            foreach (var kvp in innerWiresIn)
            {
                innerWireCount += kvp.Value.Length;
            }

            var innerWires = new Offset<InnerWire>[innerWireCount];
            var innerWireIdx = 0;
            foreach (var kvp in innerWiresIn)
            {
                foreach (var innerWire in kvp.Value)
                {
                    var patchIdx = kvp.Key;
                    var vertices = new ushort[innerWire.Length];
                    for (var v = 0; v < innerWire.Length; v++)
                    {
                        // Indices are narrowed to ushort, so only values 0 to 65535 keep their
                        // value; in an unchecked context 65536 becomes 0.
                        vertices[v] = (ushort)innerWire[v];
                    }

                    var verticesOffsets = InnerWire.CreateVertexIndicesVector(builder, vertices);
                    // The patch index is narrowed to ushort in the same way as the vertex indices.
                    innerWires[innerWireIdx++] = InnerWire.CreateInnerWire(builder, (ushort)patchIdx, verticesOffsets);
                }
            }

            var innerWiresOffset = BRep.CreateInnerWiresVector(builder, innerWires);
            return innerWiresOffset;
        }

        internal static VectorOffset SerializeOuterWires(this FlatBufferBuilder builder, int[][] outerWiresIn)
        {
            // Output order matches the input array, so outer wire i stays at position i.
            var outerWires = new Offset<OuterWire>[outerWiresIn.Length];
            for (var i = 0; i < outerWiresIn.Length; ++i)
            {
                outerWires[i] = SerializeOuterWire(builder, outerWiresIn, i);
            }

            var outerWiresOffset = BRep.CreateOuterWiresVector(builder, outerWires);
            return outerWiresOffset;
        }

        private static Offset<OuterWire> SerializeOuterWire(FlatBufferBuilder builder, int[][] outerWiresIn, int outerIndex)
        {
            var vertices = new ushort[outerWiresIn[outerIndex].Length];
            for (var v = 0; v < outerWiresIn[outerIndex].Length; v++)
            {
                vertices[v] = (ushort)outerWiresIn[outerIndex][v];
            }

            return OuterWire.CreateOuterWire(builder, OuterWire.CreateVertexIndicesVector(builder, vertices));
        }
    }
}
