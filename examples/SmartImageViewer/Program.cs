/*
 * Loads a SmartImage either from an XML definition, passing the array {0, 1}, or from a single
 * image file. It then steps the loader and Player one frame at a time until loading is done or 600
 * frames pass, and prints the screen rectangle and layer states after loading, after a 2.5x zoom
 * about a screen point, and after a pan. The finally block stops the loader and Player even when
 * loading throws.
 */
using System;
using System.IO;
using JalmeVex;
using UnityEngine;

// Shows a SmartImage from an image definition XML (default: sample/image.xml) or a single image file,
// zooms and pans it, and prints where it is on the screen and which levels of detail are on.
public static class Program
{
	public static void Main(string[] args)
	{
		string path = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "sample", "image.xml");
		path = Path.GetFullPath(path);

		new GameObject("Main Camera").AddComponent<Camera>();
		var imageObject = new GameObject("SmartImage");
		imageObject.transform.position = new Vector3(0, 0, 10);
		var image = imageObject.AddComponent<SmartImage>();
		var loader = new DataLoader();
		loader.localRoot = "";
		image.loader = loader;
		try
		{
			if (Path.GetExtension(path).Equals(".xml", StringComparison.OrdinalIgnoreCase))
				image.FromXml(path, new[] { 0, 1 });
			else
				image.FromFile(path);

			Player.frameDelta = 1f / 60;
			// At 1/60 s per frame, 600 frames cap the wait at ten seconds of simulated time.
			for (int frame = 0; frame < 600 && !Loaded(image, loader); frame++)
			{
				loader.Process(10);
				Player.Step(Player.frameDelta);
			}
			Player.Step(Player.frameDelta);
			Print("loaded", image);

			image.ZoomBy(2.5f, new Vector2(1200, 600));
			Player.Step(Player.frameDelta);
			Print("zoomed", image);

			image.Pan(new Vector3(-300, 150, 0));
			Player.Step(Player.frameDelta);
			Print("panned", image);
		}
		finally
		{
			loader.Stop();
			Player.Stop();
		}
	}

	static bool Loaded(SmartImage image, DataLoader loader)
	{
		if (loader.progress < 1f)
			return false;
		for (int i = 0; i < SmartImage.MAXLOD; i++)
		{
			var layer = image.GetLayer(i);
			// A null layer counts as done, so only layers that exist hold up loading.
			if (layer != null && layer.status != SmartImageLayerStatus.Loaded)
				return false;
		}
		return true;
	}

	static void Print(string step, SmartImage image)
	{
		Rect r = image.ScreenRect();
		string lods = "";
		for (int i = 0; i < SmartImage.MAXLOD; i++)
		{
			// A missing layer gives null here and is left out of the printed list.
			bool? active = image.GetLayer(i)?.gameObject.activeSelf;
			if (active != null)
				lods += " lod" + i + "=" + (active.Value ? "on" : "off");
		}
		Console.WriteLine("{0}: screen rect x={1:0} y={2:0} {3:0}x{4:0} (scale {5:0.##});{6}", step, r.x, r.y, r.width, r.height, image.scale.x, lods);
	}
}
