/*
 * Holds the barycentric weights of a point: u for the first triangle vertex, v for the second and
 * w for the third. The constructors solve for these weights with dot products in 2D, 3D or 4D, or
 * over colour channels. Interpolate then blends per-vertex values with the same weights.
 */
using UnityEngine;

public struct Barycentric
{
	public float u;
	public float v;
	public float w;
	
	public Barycentric(float aU, float aV, float aW)
	{
		u = aU;
		v = aV;
		w = aW;
	}
	
	/// <summary>
	/// Writes P - V3 as u(V1 - V3) + v(V2 - V3) and solves the 2x2 equations by Cramer's rule.
	/// Example: V1=(1,0), V2=(0,1), V3=(0,0), P=(0.25,0.5) gives d=1, u=0.25, v=0.5, w=0.25.
	/// </summary>
	public Barycentric(Vector2 aV1, Vector2 aV2, Vector2 aV3, Vector2 aP)
	{
		Vector2 v0 = aV2 - aV3;
		Vector2 v1 = aV1 - aV3;
		Vector2 v2 = aP  - aV3;
		
		float d00 = v0.x * v0.x + v0.y * v0.y;
		float d11 = v1.x * v1.x + v1.y * v1.y;
		float d01 = v0.x * v1.x + v0.y * v1.y;
		
		float d20 = v0.x * v2.x + v0.y * v2.y;
		float d21 = v1.x * v2.x + v1.y * v2.y;
		
		// d is zero for collinear or coincident vertices; float division then yields infinity or
		// NaN rather than throwing.
		float d = d00 * d11 - d01 * d01;
		
		u = (d00 * d21 - d01 * d20) / d;
		v = (d11 * d20 - d01 * d21) / d;
		w = 1.0f - u - v;
	}
	
	public Barycentric(Vector3 aV1, Vector3 aV2, Vector3 aV3, Vector3 aP)
	{
		Vector3 v0 = aV2 - aV3;
		Vector3 v1 = aV1 - aV3;
		Vector3 v2 = aP  - aV3;
		
		float d00 = v0.x * v0.x + v0.y * v0.y + v0.z * v0.z;
		float d11 = v1.x * v1.x + v1.y * v1.y + v1.z * v1.z;
		float d01 = v0.x * v1.x + v0.y * v1.y + v0.z * v1.z;
		
		float d20 = v0.x * v2.x + v0.y * v2.y + v0.z * v2.z;
		float d21 = v1.x * v2.x + v1.y * v2.y + v1.z * v2.z;
		
		float d = d00 * d11 - d01 * d01;
		
		u = (d00 * d21 - d01 * d20) / d;
		v = (d11 * d20 - d01 * d21) / d;
		w = 1.0f - u - v;
	}
	
	public Barycentric(Vector4 aV1, Vector4 aV2, Vector4 aV3, Vector4 aP)
	{
		Vector4 v0 = aV2 - aV3;
		Vector4 v1 = aV1 - aV3;
		Vector4 v2 = aP  - aV3;
		
		float d00 = v0.x * v0.x + v0.y * v0.y + v0.z * v0.z + v0.w * v0.w;
		float d11 = v1.x * v1.x + v1.y * v1.y + v1.z * v1.z + v1.w * v1.w;
		float d01 = v0.x * v1.x + v0.y * v1.y + v0.z * v1.z + v0.w * v1.w;
		
		float d20 = v0.x * v2.x + v0.y * v2.y + v0.z * v2.z + v0.w * v2.w;
		float d21 = v1.x * v2.x + v1.y * v2.y + v1.z * v2.z + v1.w * v2.w;
		
		float d = d00 * d11 - d01 * d01;
		
		u = (d00 * d21 - d01 * d20) / d;
		v = (d11 * d20 - d01 * d21) / d;
		w = 1.0f - u - v;
	}
	
	/// <summary>
	/// Alpha is left out of every dot product, so only r, g and b decide the weights.
	/// </summary>
	public Barycentric(Color aV1, Color aV2, Color aV3, Color aP)
	{
		Color v0 = aV2 - aV3;
		Color v1 = aV1 - aV3;
		Color v2 = aP  - aV3;
		
		float d00 = v0.r * v0.r + v0.g * v0.g + v0.b * v0.b;
		float d11 = v1.r * v1.r + v1.g * v1.g + v1.b * v1.b;
		float d01 = v0.r * v1.r + v0.g * v1.g + v0.b * v1.b;
		
		float d20 = v0.r * v2.r + v0.g * v2.g + v0.b * v2.b;
		float d21 = v1.r * v2.r + v1.g * v2.g + v1.b * v2.b;
		
		float d = d00 * d11 - d01 * d01;
		
		u = (d00 * d21 - d01 * d20) / d;
		v = (d11 * d20 - d01 * d21) / d;
		w = 1.0f - u - v;
	}
	
	/// <summary>
	/// Since w = 1 - u - v, w &gt;= 0 means u + v &lt;= 1. Points on an edge or a vertex count as
	/// inside.
	/// </summary>
	public bool IsInside {
		get {
			return (u >= 0.0f) && (u <= 1.0f) && (v >= 0.0f) && (v <= 1.0f) && (w >= 0.0f);
		}
	}
	
	/// <summary>
	/// Weights are not clamped, so for a point outside the triangle this extrapolates.
	/// </summary>
	public Vector2 Interpolate(Vector2 v1, Vector2 v2, Vector2 v3)
	{
		return v1 * u + v2 * v + v3 * w;
	}
	
	public Vector3 Interpolate(Vector3 v1, Vector3 v2, Vector3 v3)
	{
		return v1 * u + v2 * v + v3 * w;
	}
	
	public Vector4 Interpolate(Vector4 v1, Vector4 v2, Vector4 v3)
	{
		return v1 * u + v2 * v + v3 * w;
	}
	
	public Color Interpolate(Color v1, Color v2, Color v3)
	{
		return v1 * u + v2 * v + v3 * w;
	}
}
