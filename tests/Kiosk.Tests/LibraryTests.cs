/*
 * Unit tests of the JalmeVex library, apart from the kiosk scene: ini settings, the threaded
 * DataLoader, NetworkClient framing and reconnects, progress counting, SmartImage fitting, zoom
 * and level-of-detail switching, and the math, freezer and panorama helpers. Files come from fresh
 * temporary folders made by Tmp or from the SmartImageViewer sample in the source tree. Each test
 * that makes a DataLoader stops it in finally. Dispose stops the player, clears every freeze and
 * deletes the folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using JalmeVex;
using UnityEngine;
using Xunit;

public class LibraryTests : IDisposable
{
	readonly List<string> dirs = new List<string>();
	static readonly string S = Sample();
	/// <summary>
	/// [CallerFilePath] fills f with this source file's path at compile time, so the sample is
	/// found in the source tree two folders up rather than beside the built tests.
	/// </summary>
	static string Sample([CallerFilePath] string f = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(f), "../../examples/SmartImageViewer/sample"));

	string Tmp(params string[] files)
	{
		string d = Path.Combine(Path.GetTempPath(), "lib-test-" + Guid.NewGuid());
		Directory.CreateDirectory(d);
		dirs.Add(d);
		foreach (string f in files)
			File.WriteAllText(Path.Combine(d, f), "hi");
		return d;
	}

	static bool Wait(Func<bool> c)
	{
		// Polls up to 500 times, 10 ms apart (about 5 seconds), and returns the last check.
		for (int i = 0; i < 500 && !c(); i++)
			Thread.Sleep(10);
		return c();
	}

	static SmartImage Image(DataLoader l)
	{
		new GameObject("cam").AddComponent<Camera>().transform.position = new Vector3(0, 0, -5);
		var go = new GameObject("img");
		go.transform.position = new Vector3(0, 0, 5);
		var im = go.AddComponent<SmartImage>();
		im.loader = l;
		return im;
	}

	/// <summary>
	/// Rounds each figure, so a rectangle at (0, 60) of 1920 by 960 reads "0 60 1920 960".
	/// </summary>
	static string R(Rect r) => string.Join(" ", new[] { r.x, r.y, r.width, r.height }.Select(v => (int)Math.Round(v)));

	public void Dispose()
	{
		Player.Stop();
		Freezer.UnFreezeAll();
		foreach (string d in dirs)
			Directory.Delete(d, true);
	}

	[Fact]
	public void SettingsReadIniTextAndFile()
	{
		const string ini = "[main]\n# c=1\nname = \"Jo Doe\"\nn=2.5\noff=0\nlist=[1, 2,3]\nnames=[\"a\", b]\neq=a=b";
		string f = Path.Combine(Tmp(), "s.ini");
		File.WriteAllText(f, ini);
		// The same text is parsed directly and from a file, and both must agree. Quotes are
		// stripped, "eq=a=b" keeps all after the first '=', a '#' line is no key, a missing bool
		// reads true and a scalar read as an array gives null.
		foreach (var s in new[] { new Settings(ini, false), new Settings(f) })
		{
			Assert.Equal("Jo Doe", s["name"]);
			Assert.Equal("a=b", s["eq"]);
			Assert.Equal(2.5f, s.Value<float>("n"));
			Assert.False(s.Value<bool>("off"));
			Assert.True(s.Value<bool>("none"));
			Assert.Equal(new[] { 1, 2, 3 }, s.Value<int[]>("list"));
			Assert.Equal(new[] { "a", "b" }, s.Value<string[]>("names"));
			Assert.Null(s.Value<int[]>("n"));
			Assert.False(s.ContainsKey("# c"));
		}
	}

	[Fact]
	public void DataLoaderLoadsOnItsThreadAndPostProcessesInProcess()
	{
		var l = new DataLoader { localRoot = Tmp("a.txt") };
		try
		{
			int me = Environment.CurrentManagedThreadId, loadT = 0, postT = 0;
			var it = l.Load("a.txt", "a", i => loadT = Environment.CurrentManagedThreadId, null,
				i => { postT = Environment.CurrentManagedThreadId; i.data = Encoding.ASCII.GetString((byte[])i.data) + "!"; });
			// The load callback has run on the loader's own thread. The item then waits in
			// processingQueue until Process runs its post-process on the calling thread, turning
			// the file's "hi" into "hi!".
			Assert.True(Wait(() => loadT != 0 && l.processingQueue.Count == 1));
			Assert.NotEqual(me, loadT);
			Assert.True(l.progress < 1);
			l.Process();
			Assert.Equal("hi!", it.data);
			Assert.Equal(me, postT);
			Assert.Equal(1f, l.progress);
		}
		finally { l.Stop(); }
	}

	[Fact]
	public void DataLoaderReportsErrorsAndUnloadsByKey()
	{
		var l = new DataLoader { localRoot = Tmp("a.txt") };
		try
		{
			string err = null;
			bool ran = false;
			// A missing file reaches the error callback with "File not found" and counts as done
			// for progress.
			var bad = l.Load("none.txt", "x", null, i => err = i.error);
			Assert.True(Wait(() => err != null));
			Assert.Contains("File not found", err);
			Assert.Equal(DataItemStatus.Error, bad.status);
			Assert.Equal(1f, l.progress);
			var u = l.Load("a.txt", "k", null, null, i => { ran = true; i.data = 1; });
			Assert.True(Wait(() => l.processingQueue.Count == 1));
			// Unloading by key takes the queued item out, so Process never runs its post-process
			// and the item stays Unloading.
			l.Unload("k");
			Assert.Empty(l.processingQueue);
			Assert.Equal(1f, l.progress);
			l.Process();
			Assert.False(ran);
			Assert.Equal(DataItemStatus.Unloading, u.status);
			// Makes 5000 more loads keyed by their index, then spins, calling Unload on the spent
			// key, until progress is back at 1.
			for (int i = 0; i < 5000; i++)
				l.Load("a.txt", i);
			for (int n = 0; n < 1000000 && l.progress < 1; n++)
				l.Unload("k");
			Assert.Equal(1f, l.progress);
		}
		finally { l.Stop(); }
	}

	[Fact]
	public void DataLoaderKeepsItemsQueuedWhenProcessingTimeRunsOut()
	{
		var l = new DataLoader { localRoot = Tmp("0", "1", "2"), processingTimeLimit = 1 };
		try
		{
			int ran = 0;
			for (int i = 0; i < 3; i++)
				l.Load(i + "", i, null, null, it => { Thread.Sleep(5); ran++; it.data = 1; });
			Assert.True(Wait(() => l.processingQueue.Count == 3));
			// Process(3) could take three items but runs only one: the test expects a 5 ms
			// post-process to exceed the limit of 1, leaving two queued.
			l.Process(3);
			Assert.Equal(1, ran);
			Assert.Equal(2, l.processingQueue.Count);
			Assert.True(Wait(() => { l.Process(3); return l.progress == 1; }));
			Assert.Equal(3, ran);
		}
		finally { l.Stop(); }
	}

	[Fact]
	public void NetworkClientTalksPingsAndReconnects()
	{
		var srv = new TcpListener(IPAddress.Loopback, 0);
		srv.Start();
		var c = new NetworkClient("me", "127.0.0.1", ((IPEndPoint)srv.LocalEndpoint).Port);
		int con = 0, dis = 0;
		var msgs = new List<string>();
		c.ConnectEvent += (s, e) => con++;
		c.DisconnectEvent += (s, e) => dis++;
		c.MessageEvent += (s, e) => { lock (msgs) msgs.Add(e.command + "=" + e.value); };
		c.Start();
		try
		{
			var sock = srv.AcceptTcpClient();
			var st = sock.GetStream();
			st.ReadTimeout = 5000;
			c.Send("HELLO;x");
			// Two packets in one write; the second has no trailing ';' and still gives HIDE with
			// an empty value.
			byte[] b = Encoding.ASCII.GetBytes("srv;SHOW;1;@srv;HIDE@");
			st.Write(b, 0, b.Length);
			string got = "";
			var buf = new byte[256];
			while (!got.Contains("me;HELLO;x;@"))
				got += Encoding.ASCII.GetString(buf, 0, st.Read(buf, 0, buf.Length));
			// On connecting, the client sends "me;PING;@" first. Each Send is then framed as
			// name;command;args;@.
			Assert.StartsWith("me;PING;@", got);
			Assert.True(Wait(() => { lock (msgs) return msgs.Count == 2; }));
			Assert.Equal(new[] { "SHOW=1", "HIDE=" }, msgs);
			// One packet split over two writes 300 ms apart must be joined into LANGUAGE=de.
			foreach (string part in new[] { "srv;LANG", "UAGE;de;@" })
			{
				st.Write(Encoding.ASCII.GetBytes(part), 0, part.Length);
				Thread.Sleep(300);
			}
			Assert.True(Wait(() => { lock (msgs) return msgs.Count == 3; }));
			Assert.Equal(new[] { "SHOW=1", "HIDE=", "LANGUAGE=de" }, msgs);
			// Closing the server side must give one disconnect and then a fresh connection, seen
			// by the listener as pending.
			sock.Close();
			Assert.True(Wait(srv.Pending));
			Assert.True(Wait(() => dis == 1 && con == 2 && c.connected));
		}
		finally
		{
			c.Stop();
			srv.Stop();
		}
	}

	[Fact]
	public void ProgressCounterByUnitsAndFractions()
	{
		var p = new ProgressCounter(4);
		var ev = new List<string>();
		p.Changed += (s, e) => ev.Add(e.units + "/" + e.progress);
		// By the asserted numbers, an int argument counts units and a double counts a share of the
		// total. With 4 units, Add() and Add(0.25) each add one unit, Set(3) gives 3/0.75 and
		// Finish gives 4/1.
		p.Add();
		p.Add(0.25);
		p.Set(3);
		Assert.False(p.finished);
		p.Finish();
		Assert.True(p.finished);
		Assert.Equal(new[] { "1/0.25", "2/0.5", "3/0.75", "4/1" }, ev);
		// A default counter acts as 100 units: 0.333 plus one unit reads 0.34, and ten steps of
		// 0.001 make up one more unit, 0.35.
		p = new ProgressCounter();
		p.Set(0.333);
		p.Add(1);
		Assert.Equal(0.34, p.value, 6);
		for (int i = 0; i < 10; i++)
			p.Add(0.001);
		Assert.Equal(0.35, p.value, 6);
	}

	[Fact]
	public void SmartImageFromXmlFitsZoomsPansAndSwitchesLod()
	{
		var l = new DataLoader();
		var im = Image(new DataLoader());
		try
		{
			im.loader.Stop();
			// With the loader stopped nothing can load, yet Clear must bring its progress back to
			// 1.
			im.FromXml(Path.Combine(S, "image.xml"), new[] { 0, 1 });
			im.Clear();
			Assert.Equal(1f, im.loader.progress);
			im.loader = l;
			im.FromXml(Path.Combine(S, "image.xml"), new[] { 0, 1 });
			Assert.True(Wait(() => { l.Process(10); Player.Step(0.02f); return im.GetLayer(0).status == SmartImageLayerStatus.Loaded && im.GetLayer(1).status == SmartImageLayerStatus.Loaded; }));
			// The 2:1 image fills the 1920-wide viewport as 1920 by 960, centred at y = (1080 −
			// 960) / 2 = 60.
			Assert.Equal("0 60 1920 960", R(im.ScreenRect()));
			Assert.False(im.GetLayer(1).gameObject.activeSelf);
			// Zooming 2.5 times about (1200, 600) keeps that point fixed: x = 1200 − 1200 × 2.5 =
			// −1800, y = 600 − 540 × 2.5 = −750, size 4800 by 2400. Layer 1 then shows.
			im.ZoomBy(2.5f, new Vector2(1200, 600));
			Player.Step(0.02f);
			Assert.Equal("-1800 -750 4800 2400", R(im.ScreenRect()));
			Assert.True(im.GetLayer(1).gameObject.activeSelf);
			im.Pan(new Vector3(100, 100));
			Assert.Equal("-1700 -650 4800 2400", R(im.ScreenRect()));
			// A large pan is clamped: x stops at 1920 − 4800 = −2880 and y at 0.
			im.Pan(new Vector3(-9000, 9000));
			Assert.Equal("-2880 0 4800 2400", R(im.ScreenRect()));
			im.ZoomBy(10);
			Assert.Equal(4f, im.scale.x);
			int assemblies = AppDomain.CurrentDomain.GetAssemblies().Length;
			for (int i = 0; i < 3; i++)
				SmartImageDefinition.FromXml(Path.Combine(S, "image.xml"));
			Assert.Equal(assemblies, AppDomain.CurrentDomain.GetAssemblies().Length);
		}
		finally { l.Stop(); }
	}

	[Fact]
	public void SmartImageFromFileFitsViewportSetsOpacityAndClears()
	{
		var im = Image(null);
		im.FromFile(Path.Combine(S, "0", "overview.png"));
		Assert.Equal("0 60 1920 960", R(im.ScreenRect()));
		// In a 960 by 1080 viewport, the 2:1 image fits as 960 by 480, centred at y = 300.
		im.viewport = new Rect(0, 0, 960, 1080);
		Assert.Equal("0 300 960 480", R(im.ScreenRect()));
		im.opacity = 0.5f;
		Assert.Equal(0.5f, im.GetLayer(0).Tile(0, 0).gameObject.GetComponent<MeshRenderer>().material.color.a);
		im.Clear();
		Assert.Null(im.GetLayer(0));
		Assert.Equal(Vector2.zero, im.size);
	}

	[Fact]
	public void SmartImageFromMissingFileStaysEmpty()
	{
		var im = Image(null);
		im.FromFile(Path.Combine(S, "none.png"));
		Assert.Null(im.GetLayer(0));
		Assert.Equal(0f, im.aspect);
	}

	[Fact]
	public void SmartImageLayerFromFileWithLoaderKeepsItsLod()
	{
		var l = new DataLoader();
		try
		{
			var im = Image(null);
			im.FromFile(Path.Combine(S, "0", "overview.png"));
			var layer = SmartImageLayer.FromFile(Path.Combine(S, "0", "overview.png"), 2, l);
			im.SetLayer(layer);
			// The layer counts as done once it is parented under the image, and it keeps the LOD 2
			// it was made with.
			Assert.True(Wait(() => { l.Process(); Player.Step(0.02f); return layer.gameObject.transform.parent == im.transform; }));
			Assert.Equal(2, layer.LOD);
			Assert.Equal(256, layer.contentWidth);
		}
		finally { l.Stop(); }
	}

	[Fact]
	public void SmartImageLayerNumberedTilesLoadFromRelativePath()
	{
		var l = new DataLoader { localRoot = S };
		try
		{
			var def = SmartImageDefinition.FromXml(Path.Combine(S, "image.xml")).layers[1];
			// With localRoot at the sample folder, the layer's tiles load from the relative path
			// "1"; tile (1, 1) gets a 512-wide texture.
			var layer = SmartImageLayer.FromDefinition(def, "1", l);
			Assert.True(Wait(() => { l.Process(4); return layer.status == SmartImageLayerStatus.Loaded; }));
			Assert.Equal(512, layer.Tile(1, 1).gameObject.GetComponent<MeshRenderer>().material.mainTexture.width);
		}
		finally { l.Stop(); }
	}

	[Fact]
	public void MathUtilsCurvesAndFits()
	{
		var p = new[] { new Vector3(0, 0), new Vector3(8, 0), new Vector3(8, 8), new Vector3(0, 16) };
		// At t = 0.5, the asserted (6, 5) weights the four points 1/8, 3/8, 3/8 and 1/8: x = 3 + 3
		// = 6, y = 3 + 2 = 5. At t = 1 it is the last point.
		Assert.Equal(new Vector3(6, 5, 0), MathUtils.QuadraticBezier(0.5f, p[0], p[1], p[2], p[3]));
		Assert.Equal(p[3], MathUtils.QuadraticBezier(1, p[0], p[1], p[2], p[3]));
		float[] chain = { 0, 4, 8 };
		// t indexes the chain: 1.25 lies a quarter of the way from 4 to 8, giving 5. At 2 it is
		// the last value, and 2.5, past the end, gives 0.
		Assert.Equal(5f, MathUtils.ChainLerpFloat(1.25f, chain));
		Assert.Equal(8f, MathUtils.ChainLerpFloat(2, chain));
		Assert.Equal(0f, MathUtils.ChainLerpFloat(2.5f, chain));
		// 200 by 100 fits into 100 by 100 at scale 0.5 as 100 by 50, centred at y = 25. 50 by 100
		// fills the height and centres at x = 75.
		Assert.Equal("0 25 100 50", R(MathUtils.FitRectangle(new Rect(0, 0, 200, 100), new Rect(0, 0, 100, 100))));
		Assert.Equal("75 0 50 100", R(MathUtils.FitRectangle(new Rect(0, 0, 50, 100), new Rect(0, 0, 200, 100))));
		// ContainScale is the smaller ratio: min(200/400, 200/100) = 0.5 and min(200/100, 100/400)
		// = 0.25.
		Assert.Equal(0.5f, MathUtils.ContainScale(new Rect(0, 0, 400, 100), new Rect(0, 0, 200, 200)));
		Assert.Equal(0.25f, MathUtils.ContainScale(new Rect(0, 0, 100, 400), new Rect(0, 0, 200, 100)));
	}

	[Fact]
	public void FreezerByKey()
	{
		Freezer.UnFreezeAll();
		Freezer.Freeze("a");
		// A second Freeze of the same key is not counted: one UnFreeze releases it. FrozenExcept
		// holds only while some other key is frozen.
		Freezer.Freeze("a");
		Assert.True(Freezer.Frozen("a"));
		Assert.False(Freezer.FrozenExcept("a"));
		Freezer.Freeze("b");
		Assert.True(Freezer.FrozenExcept("a"));
		Freezer.UnFreeze("a");
		Assert.False(Freezer.Frozen("a"));
		Assert.True(Freezer.FrozenExcept("a"));
		Freezer.UnFreezeAll();
		Assert.False(Freezer.Frozen());
	}

	[Fact]
	public void PanoramaUtilsPatchOnSphere()
	{
		var c = new Vector3(1, 2, 3);
		// The asserted uv (0.75, 0.75) fits the first vector as the patch's centre and the second
		// as its size. The patch spans 0.2 to 0.8 and 0 to 0.4, so (0.65, 0.3) maps to ((0.65 −
		// 0.2) / 0.6, 0.3 / 0.4).
		var go = PanoramaUtils.CreatePanoramaPatch(c, 5, new Vector2(0.5f, 0.2f), new Vector2(0.6f, 0.4f));
		var m = go.GetComponent<MeshFilter>().mesh;
		Assert.All(m.vertices, v => Assert.Equal(5, (v - c).magnitude, 3));
		Assert.Equal(0f, m.uv.Min(u => Mathf.Min(u.x, u.y)));
		Assert.Equal(1f, m.uv.Max(u => Mathf.Max(u.x, u.y)));
		var dir = PanoramaUtils.SphericalToAffine(new Vector3(0.65f, 0.3f, 1));
		var col = go.GetComponent<MeshCollider>();
		Assert.True(col.Raycast(new Ray(c, dir), out RaycastHit h, 100));
		Assert.Equal(0.75, h.textureCoord.x, 0.01);
		Assert.Equal(0.75, h.textureCoord.y, 0.01);
		// The opposite direction from the centre meets no part of the patch.
		Assert.False(col.Raycast(new Ray(c, -dir), out h, 100));
		// (π/2, 0, 1) maps to the right unit vector, and converting there and back returns the
		// input.
		Assert.True((PanoramaUtils.SphericalToAffine(new Vector3(Mathf.PI / 2, 0, 1)) - Vector3.right).magnitude < 1e-5f);
		var sp = new Vector3(0.5f, 0.3f, 2);
		Assert.True((PanoramaUtils.AffineToSpherical(PanoramaUtils.SphericalToAffine(sp)) - sp).magnitude < 1e-5f);
	}
}
