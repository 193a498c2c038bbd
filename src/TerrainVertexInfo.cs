/*
 * Plain record of one terrain vertex: integer x and z, a height, a colour and an id.
 */
using UnityEngine;

public class TerrainVertexInfo
{
	public int x;
	public float height;
	public int z;
	public Color col;
	public int id;
	public TerrainVertexInfo() { }
}
