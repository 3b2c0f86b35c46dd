/*
 * Builds one quad mesh per tile with an unlit transparent material, and can set its texture and
 * fade it. The two XML types describe a tile's grid cell and source and a zoom range, and
 * XmlSerializer reads them as tile elements with row, col and src and zoom elements with min and
 * max.
 */
using System.Xml.Serialization;
using UnityEngine;

namespace JalmeVex
{

/**************************************************************************************************
 *
 *   Class SmartImageTile: one textured quad of a SmartImageLayer, from (0,0) to (width,height)
 *
 *************************************************************************************************/

	public class SmartImageTile
	{
		public readonly GameObject gameObject;
		private readonly MeshRenderer meshRenderer;

		/// <summary>
		/// uvWidth and uvHeight are the part of the texture that the quad shows, from uv (0,0).
		/// </summary>
		public SmartImageTile(float width, float height, float uvWidth, float uvHeight)
		{
			var mesh = new Mesh();
			mesh.vertices = new Vector3[] { new Vector3(0, 0, 0), new Vector3(width, 0, 0), new Vector3(0, height, 0), new Vector3(width, height, 0) };
			// Triangles 0,2,1 and 2,3,1 are wound clockwise as seen from -Z, which the engine
			// treats as front-facing for a camera looking along +Z, matching the -forward normals.
			mesh.triangles = new int[] { 0, 2, 1, 2, 3, 1 };
			mesh.normals = new Vector3[] { -Vector3.forward, -Vector3.forward, -Vector3.forward, -Vector3.forward };
			// With uvWidth 0.5, the quad shows the left half of the texture, stretched across its
			// full width.
			mesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(uvWidth, 0), new Vector2(0, uvHeight), new Vector2(uvWidth, uvHeight) };
			gameObject = new GameObject("tile");
			gameObject.AddComponent<MeshFilter>().mesh = mesh;
			meshRenderer = gameObject.AddComponent<MeshRenderer>();
			meshRenderer.material = new Material(Shader.Find("Unlit/Transparent"));
		}

		public void SetTexture(Texture2D texture)
		{
			meshRenderer.material.mainTexture = texture;
		}

		public void SetTransparent(bool transparent, float opacity)
		{
			Color color = meshRenderer.material.color;
			// When transparent is false, alpha is forced to 1 whatever the opacity.
			color.a = transparent ? opacity : 1f;
			meshRenderer.material.color = color;
		}
	}

	[XmlType("tile")]
	public class SmartImageTileDefinition
	{
		[XmlAttribute("row")]
		public int row;
		[XmlAttribute("col")]
		public int col;
		[XmlAttribute("src")]
		public string src = "";
	}

	[XmlType("zoom")]
	public class SmartImageZoomDefinition
	{
		[XmlAttribute("min")]
		public float min = 1f;
		[XmlAttribute("max")]
		public float max = 10f;
	}
}
