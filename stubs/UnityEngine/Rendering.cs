// Stand-in for the engine's camera, meshes, ray casts, materials and textures (pixels held in memory, row 0 at the bottom).
using System;
using System.Linq;
using StbImageSharp;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		/// <summary>
		/// Fixed at 1920 by 1080 here; Unity gives the camera's actual render target size.
		/// </summary>
		public int pixelWidth => 1920;
		public int pixelHeight => 1080;

		/// The first enabled camera.
		public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);

		float TanHalf => Mathf.Sin(fieldOfView * Mathf.Deg2Rad / 2) / Mathf.Cos(fieldOfView * Mathf.Deg2Rad / 2);
		float Aspect => (float)pixelWidth / pixelHeight;

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3(0.5f + v.x / (v.z * TanHalf * Aspect) / 2, 0.5f + v.y / (v.z * TanHalf) / 2, v.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}

		/// z is the distance along the view.
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			var v = new Vector3((position.x / pixelWidth * 2 - 1) * TanHalf * Aspect * position.z, (position.y / pixelHeight * 2 - 1) * TanHalf * position.z, position.z);
			return transform.position + transform.rotation * v;
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(origin, origin - transform.position);
		}
	}

	public struct Ray
	{
		public Vector3 origin, direction;

		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public float distance;
		public Vector2 textureCoord;
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public int[] triangles { get; set; } = new int[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
	}

	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
	}

	public class Renderer : Component
	{
		Material _material;
		public bool enabled { get; set; } = true;
		public Material material
		{
			get { return _material ?? (_material = new Material((Shader)null)); }
			set { _material = value; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class MeshCollider : Component
	{
		public Mesh sharedMesh { get; set; }

		/// The nearest triangle of the mesh, in world space, that the ray crosses within maxDistance.
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit { distance = float.MaxValue };
			if (sharedMesh == null)
				return false;
			Vector3[] v = sharedMesh.vertices.Select(transform.TransformPoint).ToArray();
			int[] t = sharedMesh.triangles;
			for (int i = 0; i + 2 < t.Length; i += 3)
			{
				Vector3 e1 = v[t[i + 1]] - v[t[i]], e2 = v[t[i + 2]] - v[t[i]];
				Vector3 p = Vector3.Cross(ray.direction, e2);
				float det = Vector3.Dot(e1, p);
				if (Mathf.Abs(det) < 1e-9f)
					continue;
				Vector3 s = ray.origin - v[t[i]];
				float a = Vector3.Dot(s, p) / det;
				Vector3 q = Vector3.Cross(s, e1);
				float b = Vector3.Dot(ray.direction, q) / det;
				float distance = Vector3.Dot(e2, q) / det;
				if (a < 0 || b < 0 || a + b > 1 || distance < 0 || distance > maxDistance || distance >= hitInfo.distance)
					continue;
				Vector2[] uv = sharedMesh.uv;
				hitInfo.distance = distance;
				hitInfo.point = ray.origin + ray.direction * distance;
				if (uv.Length == v.Length)
					hitInfo.textureCoord = uv[t[i]] * (1 - a - b) + uv[t[i + 1]] * a + uv[t[i + 2]] * b;
			}
			return hitInfo.distance < float.MaxValue;
		}
	}

	public class Shader : Object
	{
		/// <summary>
		/// Never null here; Unity returns null when no shader has that name.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
	}

	public class Material : Object
	{
		public Shader shader;
		public Texture mainTexture { get; set; }
		public Color color { get; set; } = Color.white;
		public int renderQueue { get; set; } = 2000;

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) : this(source.shader)
		{
			mainTexture = source.mainTexture;
			color = source.color;
			renderQueue = source.renderQueue;
		}
	}

	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, DXT1 = 10, DXT5 = 12 }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum FilterMode { Point, Bilinear, Trilinear }

	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
		public TextureWrapMode wrapMode { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public class Texture2D : Texture
	{
		Color[] pixels;

		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			this.width = width;
			this.height = height;
			format = textureFormat;
			pixels = new Color[width * height];
		}

		/// Decodes PNG or JPEG data; the texture takes the image's size.
		public bool LoadImage(byte[] data)
		{
			ImageResult image;
			try
			{
				image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
			}
			catch (Exception)
			{
				return false;
			}
			width = image.Width;
			height = image.Height;
			pixels = new Color[width * height];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					int i = ((height - 1 - y) * width + x) * 4;
					pixels[y * width + x] = new Color(image.Data[i] / 255f, image.Data[i + 1] / 255f, image.Data[i + 2] / 255f, image.Data[i + 3] / 255f);
				}
			return true;
		}

		int Wrap(int i, int size) => wrapMode == TextureWrapMode.Clamp ? Math.Max(0, Math.Min(size - 1, i)) : ((i % size) + size) % size;

		public Color GetPixel(int x, int y) => pixels[Wrap(y, height) * width + Wrap(x, width)];

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < width && y < height)
				pixels[y * width + x] = color;
		}

		public Color GetPixelBilinear(float u, float v)
		{
			float fx = u * width - 0.5f, fy = v * height - 0.5f;
			int x = Mathf.FloorToInt(fx), y = Mathf.FloorToInt(fy);
			float tx = fx - x, ty = fy - y;
			Color c00 = GetPixel(x, y), c10 = GetPixel(x + 1, y), c01 = GetPixel(x, y + 1), c11 = GetPixel(x + 1, y + 1);
			Func<float, float, float, float, float> mix = (a, b, c, d) => (a * (1 - tx) + b * tx) * (1 - ty) + (c * (1 - tx) + d * tx) * ty;
			return new Color(mix(c00.r, c10.r, c01.r, c11.r), mix(c00.g, c10.g, c01.g, c11.g), mix(c00.b, c10.b, c01.b, c11.b), mix(c00.a, c10.a, c01.a, c11.a));
		}

		/// <summary>
		/// Empty here, since pixels are read straight from memory; Unity's Apply uploads the
		/// changes to the GPU.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }

		/// <summary>
		/// Rect and pivot are ignored here; Unity's sprite uses them.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
	}
}
