/*
 * Holds one treasure placed on the panorama by uvPos and uvSize, with its own strings, and loads
 * its patch, outline and optional image textures in a coroutine. When no outline file loads,
 * CreateOutlineTexture draws one from the patch's alpha. uvSizeOutline gives the outline's uv
 * extent so it can be laid over the patch.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using JalmeVex;

[Serializable]
public class Treasure
{
	/// <summary>
	/// Coroutine that loads the patch, the outline and the optional image in sequence. Each request
	/// is disposed before the next starts. Without a patch there is nothing to outline or find, so
	/// it stops there.
	/// </summary>
	public IEnumerator LoadImages(string dir)
	{
		using (UnityWebRequest webRequest = UnityWebRequestTexture.GetTexture(dir + this.patchPath))
		{
			yield return webRequest.SendWebRequest();
			if (!webRequest.isNetworkError && !webRequest.isHttpError)
			{
				Texture2D content = ((DownloadHandlerTexture)webRequest.downloadHandler).texture;
				// The patch is rebuilt with mipmaps from the raw bytes, and the downloaded copy is
				// destroyed.
				this.patchTexture = new Texture2D(content.width, content.height, content.format, true);
				this.patchTexture.LoadImage(webRequest.downloadHandler.data);
				UnityEngine.Object.Destroy(content);
				this.patchTexture.wrapMode = TextureWrapMode.Clamp;
				this.patchTexture.filterMode = FilterMode.Bilinear;
			}
			else
			{
				Debug.Log("Load error " + dir + this.patchPath + ":" + webRequest.error);
				yield break;
			}
		}
		using (UnityWebRequest webRequest = UnityWebRequestTexture.GetTexture(dir + this.outlinePath))
		{
			yield return webRequest.SendWebRequest();
			if (!webRequest.isNetworkError && !webRequest.isHttpError)
			{
				this.outlineTexture = ((DownloadHandlerTexture)webRequest.downloadHandler).texture;
				this.outlineTexture.wrapMode = TextureWrapMode.Clamp;
				this.outlineTexture.filterMode = FilterMode.Bilinear;
				// Scales uvSize by the pixel ratio of outline to patch: uvSize (0.2, 0.1), a
				// 100x50 patch and a 120x60 outline give (0.24, 0.12).
				this.uvSizeOutline = new Vector2(this.uvSize.x * this.outlineTexture.width / this.patchTexture.width, this.uvSize.y * this.outlineTexture.height / this.patchTexture.height);
			}
			else
			{
				Debug.Log("Load error " + dir + this.outlinePath + ":" + webRequest.error);
				this.CreateOutlineTexture();
			}
		}
		// Cleared first so that an absent or failed image leaves null.
		this.imageTexture = null;
		if (this.imagePath.Length > 0)
		{
			using (UnityWebRequest webRequest = UnityWebRequestTexture.GetTexture(dir + this.imagePath))
			{
				yield return webRequest.SendWebRequest();
				if (!webRequest.isNetworkError && !webRequest.isHttpError)
				{
					this.imageTexture = ((DownloadHandlerTexture)webRequest.downloadHandler).texture;
				}
				else
				{
					Debug.Log("Load error " + dir + this.imagePath + ":" + webRequest.error);
				}
			}
		}
	}

	/// <summary>
	/// Generates a white glow around the opaque pixels of the patch on a grid at most 64 pixels on
	/// its long side. The border is sized so it spans a fixed angle of 0.008 radians on the sphere,
	/// and is at least one pixel wide.
	/// </summary>
	private void CreateOutlineTexture()
	{
		float aspect = (float)this.patchTexture.width / this.patchTexture.height;
		int gridWidth = 64;
		// For aspect 2 the grid is 64x32; for aspect 0.5 it is 32x64.
		int gridHeight = (int)(gridWidth / aspect);
		if (aspect < 1f)
		{
			gridHeight = gridWidth;
			gridWidth = (int)(aspect * gridHeight);
		}
		float borderAngle = 0.008f;
		// u spans 2π of longitude and v spans π of latitude, hence the different divisors.
		float borderU = borderAngle / 2f / Mathf.PI;
		float borderV = borderAngle / Mathf.PI;
		// With uvSize (0.2, 0.1) and a 64x32 grid, borderX is (int)(0.00127 * 64 / 0.2) = 0,
		// raised to 1. borderY is (int)(0.00255 * 32 / 0.1) = 0, also raised to 1.
		int borderX = Mathf.Max(1, (int)(borderU * gridWidth / this.uvSize.x));
		int borderY = Mathf.Max(1, (int)(borderV * gridHeight / this.uvSize.y));
		// Normalizes squared distance so alpha falls from 1 at the shape edge to 0 at the border
		// radius.
		float falloff = 1f / (borderX * borderX + borderY * borderY);
		// The outline texture pads the grid by the border on every side, and its uv extent grows
		// by the matching border on both sides.
		this.uvSizeOutline = this.uvSize + 2f * new Vector2(borderU, borderV);
		this.outlineTexture = new Texture2D(gridWidth + 2 * borderX, gridHeight + 2 * borderY, this.patchTexture.format, true);
		for (int i = 0; i < this.outlineTexture.width; i++)
		{
			for (int j = 0; j < this.outlineTexture.height; j++)
			{
				bool outside = true;
				if (i >= borderX && i < gridWidth + borderX && j >= borderY && j < gridHeight + borderY)
				{
					float u = (float)(i - borderX) / gridWidth;
					float v = (float)(j - borderY) / gridHeight;
					if (this.patchTexture.GetPixelBilinear(u, v).a > 0f)
					{
						outside = false;
						// Pixels over an opaque patch sample stay transparent, so only the
						// surrounding ring shows.
						this.outlineTexture.SetPixel(i, j, new Color(1f, 1f, 1f, 0f));
					}
				}
				if (outside)
				{
					float nearest = float.MaxValue;
					// Searches neighbours within the border radius, inside the grid, for the
					// nearest opaque pixel and keeps its squared distance.
					for (int k = -borderX; k <= borderX; k++)
					{
						for (int l = -borderY; l <= borderY; l++)
						{
							if (i + k >= borderX && i + k < gridWidth + borderX && j + l >= borderY && j + l < gridHeight + borderY && k * k + l * l <= borderX * borderX + borderY * borderY)
							{
								float u2 = (float)(i + k - borderX) / gridWidth;
								float v2 = (float)(j + l - borderY) / gridHeight;
								if (this.patchTexture.GetPixelBilinear(u2, v2).a > 0f)
								{
									nearest = Mathf.Min(nearest, k * k + l * l);
								}
							}
						}
					}
					if (nearest < float.MaxValue)
					{
						// With a one-pixel border, falloff is 0.5, so a squared distance of 1
						// gives alpha 0.5 and a squared distance of 2 gives 0.
						this.outlineTexture.SetPixel(i, j, new Color(1f, 1f, 1f, 1f - falloff * nearest));
					}
					else
					{
						this.outlineTexture.SetPixel(i, j, new Color(1f, 1f, 1f, 0f));
					}
				}
			}
		}
		this.outlineTexture.Apply();
		this.outlineTexture.filterMode = FilterMode.Bilinear;
		this.outlineTexture.wrapMode = TextureWrapMode.Clamp;
	}

	public StringLibrary strings = new StringLibrary();

	public string patchPath = "";

	public Vector2 uvPos = new Vector2(0f, 0f);

	public Vector2 uvSize = new Vector2(0.2f, 0.1f);

	public string imagePath = "";

	public string outlinePath = "";

	[NonSerialized]
	public Texture2D patchTexture;

	[NonSerialized]
	public Texture2D outlineTexture;

	[NonSerialized]
	public Vector2 uvSizeOutline = new Vector2(0.2f, 0.1f);

	[NonSerialized]
	public Texture2D imageTexture;
}
