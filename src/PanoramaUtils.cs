/*
 * Builds a sphere-section mesh that is seen from the sphere's centre, and converts between
 * spherical and Cartesian coordinates. A spherical vector holds the longitude around the y axis
 * measured from +z, the latitude toward +y, and the radius.
 */
using UnityEngine;

public class PanoramaUtils
{
	public static GameObject CreatePanoramaPatch(Vector3 spherePos, float sphereRadius, Vector2 patchSphericalPos, Vector2 patchSphericalSize)
	{
		GameObject gameObject = new GameObject();
		gameObject.AddComponent<MeshRenderer>();
		MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
		Mesh mesh = new Mesh();
		// Grid density grows with the square root of the angular size. For a full 2π longitude
		// span this gives 180 columns, and for a π latitude span 90 rows. Very small patches can
		// drop below 2, which makes the divisions below by columns-1 or rows-1 invalid.
		int columns = (int)(180f * Mathf.Sqrt(0.5f * patchSphericalSize.x / Mathf.PI));
		int rows = (int)(90f * Mathf.Sqrt(patchSphericalSize.y / Mathf.PI));
		// Vertices form a grid indexed i + j * columns. Each cell before the last column and row
		// emits two triangles.
		Vector3[] vertices = new Vector3[columns * rows];
		Vector3[] normals = new Vector3[columns * rows];
		Vector2[] uv = new Vector2[columns * rows];
		int[] triangles = new int[6 * (columns - 1) * (rows - 1)];
		int triangleIndex = 0;
		for (int i = 0; i < columns; i++)
		{
			for (int j = 0; j < rows; j++)
			{
				int vertexIndex = i + j * columns;
				// u and v run from 0 to 1 across the patch and map to angles centred on
				// patchSphericalPos. They also become the texture coordinates.
				float u = (float)i / (columns - 1);
				float v = (float)j / (rows - 1);
				Vector3 direction = SphericalToAffine(new Vector3(patchSphericalPos.x + (u - 0.5f) * patchSphericalSize.x, patchSphericalPos.y + (v - 0.5f) * patchSphericalSize.y, 1f));
				vertices[vertexIndex] = spherePos + sphereRadius * direction;
				// Normals point inward, toward the sphere's centre, so the patch faces a viewer
				// inside the sphere.
				normals[vertexIndex] = -direction;
				uv[vertexIndex] = new Vector2(u, v);
				if (i < columns - 1 && j < rows - 1)
				{
					triangles[triangleIndex++] = i + j * columns;
					triangles[triangleIndex++] = i + 1 + (j + 1) * columns;
					triangles[triangleIndex++] = i + 1 + j * columns;
					triangles[triangleIndex++] = i + j * columns;
					triangles[triangleIndex++] = i + (j + 1) * columns;
					triangles[triangleIndex++] = i + 1 + (j + 1) * columns;
				}
			}
		}
		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.normals = normals;
		mesh.uv = uv;
		meshFilter.mesh = mesh;
		gameObject.AddComponent<MeshCollider>().sharedMesh = mesh;
		return gameObject;
	}

	/// <summary>
	/// (0, 0, 1) maps to (0, 0, 1), and (π/2, 0, 1) maps to (1, 0, 0).
	/// </summary>
	public static Vector3 SphericalToAffine(Vector3 spherical)
	{
		return new Vector3(spherical.z * Mathf.Sin(spherical.x) * Mathf.Cos(spherical.y), spherical.z * Mathf.Sin(spherical.y), spherical.z * Mathf.Cos(spherical.x) * Mathf.Cos(spherical.y));
	}

	public static Vector3 AffineToSpherical(Vector3 affine)
	{
		// Inverse of SphericalToAffine: Atan2(x, z) recovers the longitude, and the asin of y over
		// the length recovers the latitude.
		return new Vector3(Mathf.Atan2(affine.x, affine.z), Mathf.Asin(affine.y / affine.magnitude), affine.magnitude);
	}
}
