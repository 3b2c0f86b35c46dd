using UnityEngine;

public class PanoramaUtils
{
	/// <summary>
	/// Builds a grid mesh covering a rectangle in spherical angles (radians) centred on
	/// patchSphericalPos, placed on a sphere of the given radius, with UVs running 0..1 across the
	/// patch and a collider for hit tests.
	/// </summary>
	public static GameObject CreatePanoramaPatch(Vector3 spherePos, float sphereRadius, Vector2 patchSphericalPos, Vector2 patchSphericalSize)
	{
		GameObject gameObject = new GameObject();
		gameObject.AddComponent<MeshRenderer>();
		MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
		Mesh mesh = new Mesh();
		// Grid density grows with the square root of the angular size. For a full 2π longitude
		// span this gives 180 columns, and for a π latitude span 90 rows. Very small patches can
		// drop below 2, which makes the divisions below by num-1 or num2-1 invalid.
		int num = (int)(180f * Mathf.Sqrt(0.5f * patchSphericalSize.x / 3.1415927f));
		int num2 = (int)(90f * Mathf.Sqrt(patchSphericalSize.y / 3.1415927f));
		Vector3[] array = new Vector3[num * num2];
		Vector3[] array2 = new Vector3[num * num2];
		Vector2[] array3 = new Vector2[num * num2];
		int[] array4 = new int[6 * (num - 1) * (num2 - 1)];
		int num3 = 0;
		for (int i = 0; i < num; i++)
		{
			for (int j = 0; j < num2; j++)
			{
				int num4 = i + j * num;
				float num5 = (float)i / (float)(num - 1);
				float num6 = (float)j / (float)(num2 - 1);
				Vector3 vector = PanoramaUtils.SphericalToAffine(new Vector3(patchSphericalPos.x + (num5 - 0.5f) * patchSphericalSize.x, patchSphericalPos.y + (num6 - 0.5f) * patchSphericalSize.y, 1f));
				array[num4] = spherePos + sphereRadius * vector;
				// Normals point toward the sphere centre so the patch is lit and seen from inside.
				array2[num4] = -vector;
				array3[num4] = new Vector2(num5, num6);
				if (i < num - 1 && j < num2 - 1)
				{
					// Two triangles per grid cell, wound so their front faces point inward.
					array4[num3++] = i + j * num;
					array4[num3++] = i + 1 + (j + 1) * num;
					array4[num3++] = i + 1 + j * num;
					array4[num3++] = i + j * num;
					array4[num3++] = i + (j + 1) * num;
					array4[num3++] = i + 1 + (j + 1) * num;
				}
			}
		}
		mesh.vertices = array;
		mesh.triangles = array4;
		mesh.normals = array2;
		mesh.uv = array3;
		meshFilter.mesh = mesh;
		gameObject.AddComponent<MeshCollider>().sharedMesh = mesh;
		return gameObject;
	}

	/// <summary>
	/// x is longitude around Y from +Z, y is latitude, z is radius. For example, (0, 0, 1) maps to
	/// (0, 0, 1) and (π/2, 0, 1) maps to (1, 0, 0).
	/// </summary>
	public static Vector3 SphericalToAffine(Vector3 spherical)
	{
		return new Vector3(spherical.z * Mathf.Sin(spherical.x) * Mathf.Cos(spherical.y), spherical.z * Mathf.Sin(spherical.y), spherical.z * Mathf.Cos(spherical.x) * Mathf.Cos(spherical.y));
	}

	public static Vector3 AffineToSpherical(Vector3 affine)
	{
		// Inverse of SphericalToAffine. A zero vector divides by a zero magnitude here.
		return new Vector3(Mathf.Atan2(affine.x, affine.z), Mathf.Asin(affine.y / affine.magnitude), affine.magnitude);
	}
}
