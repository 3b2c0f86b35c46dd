using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using JalmeVex;

[Serializable]
public class Panorama
{
	public string thumbnailPath = "";
	public string imagePath = "";
	public bool mipmaps = false;
	public float maxFov = 70f;
	public float minFov = 25f;
	public Color outlinesColor = Color.white;
	public StringLibrary strings = new StringLibrary();
	public Treasure[] treasures = new Treasure[0];
	public Vector2 adjust = new Vector2(0f, 0f);
	[NonSerialized]
	public Texture2D thumbnailTexture;
	[NonSerialized]
	public Texture2D imageTexture;

	public IEnumerator Load(string path)
	{
		using (UnityWebRequest webRequest = UnityWebRequest.Get(path))
		{
			yield return webRequest.SendWebRequest();
			if (webRequest.isHttpError || webRequest.isNetworkError)
			{
				Debug.LogError("Load error " + path + ":" + webRequest.error);
			}
			else
			{
				try
				{
					JsonUtility.FromJsonOverwrite(webRequest.downloadHandler.text, this);
					for (int j = 0; j < treasures.Length; j++)
					{
						treasures[j].uvPos += adjust;
					}
				}
				catch
				{
					Debug.LogError("Malformed JSON of map at " + path);
				}
			}
		}
	}

	public IEnumerator LoadImages(string dir)
	{
		using (UnityWebRequest webRequest = UnityWebRequestTexture.GetTexture(dir + thumbnailPath))
		{
			yield return webRequest.SendWebRequest();
			if (webRequest.isNetworkError || webRequest.isHttpError)
			{
				Debug.Log("Error while loading map image " + dir + thumbnailPath + ":" + webRequest.error);
			}
			else
			{
				thumbnailTexture = DownloadHandlerTexture.GetContent(webRequest);
			}
		}

		using (UnityWebRequest webRequest = UnityWebRequestTexture.GetTexture(dir + imagePath))
		{
			yield return webRequest.SendWebRequest();
			if (webRequest.isNetworkError || webRequest.isHttpError)
			{
				Debug.Log("Error while loading map image " + dir + imagePath + ":" + webRequest.error);
			}
			else
			{
				Texture2D texture = DownloadHandlerTexture.GetContent(webRequest);
				imageTexture = new Texture2D(texture.width, texture.height, texture.format, mipmaps);
				imageTexture.LoadImage(webRequest.downloadHandler.data);
				UnityEngine.Object.Destroy(texture);
				imageTexture.wrapMode = TextureWrapMode.Clamp;
				imageTexture.filterMode = FilterMode.Bilinear;
			}
		}
	}

	public bool Save(string path)
	{
		try
		{
			string json = JsonUtility.ToJson(this, true);
			File.WriteAllText(path, json);
		}
		catch
		{
			return false;
		}
		return true;
	}
}
