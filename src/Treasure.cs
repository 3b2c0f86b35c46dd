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
		UnityWebRequest webRequest = UnityWebRequestTexture.GetTexture(dir + this.patchPath);
		try
		{
			yield return webRequest.SendWebRequest();
			if (!webRequest.isNetworkError && !webRequest.isHttpError)
			{
				// The texture is recreated with mipmaps from the raw bytes because the handler's
				// texture is not created with them.
				Texture2D content = ((DownloadHandlerTexture)webRequest.downloadHandler).texture;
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
		finally
		{
			if (webRequest != null)
			{
				((IDisposable)webRequest).Dispose();
			}
		}
		webRequest = UnityWebRequestTexture.GetTexture(dir + this.outlinePath);
		try
		{
			yield return webRequest.SendWebRequest();
			if (!webRequest.isNetworkError && !webRequest.isHttpError)
			{
				this.outlineTexture = ((DownloadHandlerTexture)webRequest.downloadHandler).texture;
				this.outlineTexture.wrapMode = TextureWrapMode.Clamp;
				this.outlineTexture.filterMode = FilterMode.Bilinear;
				// The outline's UV size scales with its pixel size relative to the patch, so an
				// outline image with a wider border covers a correspondingly larger area. This
				// reads patchTexture, so the patch must load first.
				this.uvSizeOutline = new Vector2(this.uvSize.x * (float)this.outlineTexture.width / (float)this.patchTexture.width, this.uvSize.y * (float)this.outlineTexture.height / (float)this.patchTexture.height);
			}
			else
			{
				Debug.Log("Load error " + dir + this.outlinePath + ":" + webRequest.error);
				// When no outline file is available, one is generated from the patch alpha.
				this.CreateOutlineTexture();
			}
		}
		finally
		{
			if (webRequest != null)
			{
				((IDisposable)webRequest).Dispose();
			}
		}
		this.imageTexture = null;
		if (this.imagePath.Length > 0)
		{
			webRequest = UnityWebRequestTexture.GetTexture(dir + this.imagePath);
			try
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
			finally
			{
				if (webRequest != null)
				{
					((IDisposable)webRequest).Dispose();
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Generates a white glow around the opaque pixels of the patch on a grid at most 64 pixels on
	/// its long side. The border is sized so it spans a fixed angle of 0.008 radians on the sphere,
	/// and is at least one pixel wide.
	/// </summary>
	private void CreateOutlineTexture()
	{
		float num = (float)this.patchTexture.width / (float)this.patchTexture.height;
		int num2 = 64;
		// Keeps the patch aspect. A 2:1 patch gives 64x32, and a 1:2 patch gives 32x64.
		int num3 = (int)((float)num2 / num);
		if (num < 1f)
		{
			num3 = num2;
			num2 = (int)(num * (float)num3);
		}
		float num4 = 0.00800000038f;
		// Angular border converted to UV units on each axis: longitude spans 2π and latitude spans
		// π.
		float num5 = num4 / 2f / 3.1415927f;
		float num6 = num4 / 3.1415927f;
		int num7 = Mathf.Max(1, (int)(num5 * (float)num2 / this.uvSize.x));
		int num8 = Mathf.Max(1, (int)(num6 * (float)num3 / this.uvSize.y));
		// Normalizes squared distance so alpha falls from 1 at the shape edge to 0 at the border
		// radius.
		float num9 = 1f / (float)(num7 * num7 + num8 * num8);
		this.uvSizeOutline = this.uvSize + 2f * new Vector2(num5, num6);
		this.outlineTexture = new Texture2D(num2 + 2 * num7, num3 + 2 * num8, this.patchTexture.format, true);
		for (int i = 0; i < this.outlineTexture.width; i++)
		{
			for (int j = 0; j < this.outlineTexture.height; j++)
			{
				bool flag = true;
				if (i >= num7 && i < num2 + num7 && j >= num8 && j < num3 + num8)
				{
					float u = (float)(i - num7) / (float)num2;
					float v = (float)(j - num8) / (float)num3;
					if (this.patchTexture.GetPixelBilinear(u, v).a > 0f)
					{
						flag = false;
						// Pixels inside the shape are transparent, so only the surrounding ring
						// glows.
						this.outlineTexture.SetPixel(i, j, new Color(1f, 1f, 1f, 0f));
					}
				}
				if (flag)
				{
					float num10 = float.MaxValue;
					// Brute-force search within an elliptical neighbourhood for the nearest opaque
					// patch pixel.
					for (int k = -num7; k <= num7; k++)
					{
						for (int l = -num8; l <= num8; l++)
						{
							if (i + k >= num7 && i + k < num2 + num7 && j + l >= num8 && j + l < num3 + num8 && k * k + l * l <= num7 * num7 + num8 * num8)
							{
								float u2 = (float)(i + k - num7) / (float)num2;
								float v2 = (float)(j + l - num8) / (float)num3;
								if (this.patchTexture.GetPixelBilinear(u2, v2).a > 0f)
								{
									num10 = Mathf.Min(num10, (float)(k * k + l * l));
								}
							}
						}
					}
					if (num10 < float.MaxValue)
					{
						this.outlineTexture.SetPixel(i, j, new Color(1f, 1f, 1f, 1f - num9 * num10));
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
