/*
 * Holds a list of terrain vertex records, empty when the collection is created.
 */
using System.Collections.Generic;

public class TerrainVertexCollection
{
	public List<TerrainVertexInfo> vertices = new List<TerrainVertexInfo>();
	public TerrainVertexCollection() { }
}
