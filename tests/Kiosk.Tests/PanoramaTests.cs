/*
 * Drives the kiosk scene through boot, the start menu, panorama viewing, treasure finding, idle
 * mode and the return to the start panel, and also exercises the panorama loaders, the string
 * library, image click handling and the menu grid layout on their own. The scene tests work on
 * scene paths built from the A, P and S prefixes and steer the camera directly through Look. Boot
 * and Open must run first in each scene test, because they wait for the start panel to become
 * active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalmeVex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PanoramaTests : SceneTest
{
	const string A = "Scene/Canvas/App/StartPanel", P = "Scene/Canvas/Panorama/", S = "Scene/Panorama/";
	static readonly string[] names = { "Anchor", "Barrel", "Gull" };
	/// <summary>
	/// Texture coordinates of the three treasures, in the same order as names; Sought returns an
	/// index into both arrays.
	/// </summary>
	static readonly Vector2[] uvs = { new Vector2(0, .5f), new Vector2(.25f, .5f), new Vector2(.5f, .4f) };
	static Transform Cam => Find("Scene/Camera").transform;
	static float Fov => Find("Scene/Camera").GetComponent<Camera>().fieldOfView;
	static bool On(string p) => Find(p).activeInHierarchy;
	static MeshRenderer R(string n) => Find(S + n).GetComponent<MeshRenderer>();
	/// <summary>
	/// Returns the index of the first name whose lower-case form occurs in the hint text, or -1 if
	/// none does.
	/// </summary>
	static int Sought() => Array.FindIndex(names, n => TextAt(P + "Panel/Hint").Contains(n.ToLower()));
	// yaw 360*u, pitch from the latitude of v
	static void Look(Vector2 uv) => Cam.eulerAngles = new Vector3(180 * uv.y - 90, 360 * uv.x, 0);
	/// <summary>
	/// Maps an angle into the range -180 to 180, so a yaw of 350 becomes (890 % 360) - 180 = -10.
	/// </summary>
	static float Ang(float a) => (a + 540) % 360 - 180;
	/// <summary>
	/// Steps a coroutine to its end synchronously.
	/// </summary>
	static void Run(IEnumerator e) { while (e.MoveNext()) { } }
	static string Log(Action a)
	{
		// Console.Out is restored in finally so that a failing action cannot leave later output
		// redirected.
		var w = new StringWriter(); var old = Console.Out; Console.SetOut(w);
		try { a(); } finally { Console.SetOut(old); }
		return w.ToString();
	}
	void Boot() { Start(); Assert.True(RunUntil(() => On(A))); }
	/// <summary>
	/// Boots first, so the menu item i exists before its image is clicked.
	/// </summary>
	void Open(int i) { Boot(); Do($"click {A}/Menu/{i}/Image"); }

	[Fact]
	public void BootLoadsDataReportingProgressWhileFrozen()
	{
		Start();
		Player.Step(Player.frameDelta);
		var seen = new List<string>(); bool frozen = true;
		string pt = "Scene/Canvas/Kiosk/Progress/Text";
		Assert.True(RunUntil(() =>
		{
			// Records each distinct progress text once, in order of appearance.
			if (seen.LastOrDefault() != TextAt(pt)) seen.Add(TextAt(pt));
			// While the start panel is still hidden, every frame must be frozen under the "Load"
			// key.
			if (!On(A)) frozen &= Freezer.Frozen("Load");
			return On(A);
		}));
		Assert.Equal(new[] { "0%", "25%", "75%", "100%" }, seen);
		Assert.True(frozen);
		// Once loading ends, no freeze remains under any key.
		Assert.False(Freezer.Frozen(""));
		Assert.True(RunUntil(() => !On("Scene/Canvas/Kiosk/Progress"), 2));
		Assert.Equal("Find the treasures", TextAt(A + "/Heading"));
		Assert.Equal(2, Find(A + "/Menu").transform.childCount);
	}

	[Fact]
	public void MissingStringsLogsErrorAndQuits()
	{
		KioskIni();
		File.Delete(Path.Combine(Application.streamingAssetsPath, "strings.xml"));
		string log = Log(() => { Start(); Assert.True(RunUntil(() => Player.quitRequested)); });
		// Split into lines so the check matches one line that both starts with "Error:" and names
		// the file.
		Assert.Contains(log.Split('\n'), l => l.StartsWith("Error:") && l.Contains("strings.xml"));
	}

	[Fact]
	public void StartPanelShowsItemPerPanoramaAndOpensIt()
	{
		Boot();
		var t = new Texture[2];
		for (int i = 0; i < 2; i++)
		{
			// Each menu item has its own thumbnail object, although both carry the same texture
			// name.
			t[i] = Find($"{A}/Menu/{i}/Image/Thumbnail").GetComponent<RawImage>().texture;
			Assert.Equal("thumbnail", t[i].name);
		}
		Assert.NotSame(t[0], t[1]);
		Assert.Equal("The harbour", TextAt(A + "/Menu/0/Title"));
		// The language switch must also update titles that are already shown.
		Do("click Scene/Canvas/Kiosk/Languages/de");
		Assert.Equal("Der Wald", TextAt(A + "/Menu/1/Title"));
		Do($"click {A}/Menu/1/Image");
		Assert.False(On(A));
		Assert.Equal("Der Wald", TextAt(P + "Panel/Title"));
	}

	[Fact]
	public void PanoramaViewShowsSphereTextsAndArrowOverTreasure()
	{
		Open(0);
		Assert.True(R("Panorama Sphere").enabled);
		Assert.Equal(256, R("Panorama Sphere").material.mainTexture.width);
		Assert.Equal("The harbour", TextAt(P + "Panel/Title"));
		Assert.Equal("0/3", TextAt(P + "Panel/Counter"));
		int s = Sought();
		Assert.True(s >= 0);
		// Points the camera straight at the sought treasure; with uv (.5, .4) the pitch is 180*.4
		// - 90 = -18 and the yaw is 180.
		Look(uvs[s]);
		Player.frameDelta = .06f;
		var arrow = Find(P + "Panel/Arrow");
		float t0 = Time.time;
		// At a frame delta of .06, the arrow must appear between 5 and 7 seconds later and sit
		// near the panel centre.
		Assert.True(RunUntil(() => arrow.activeSelf, 10));
		Assert.InRange(Time.time - t0, 5, 7);
		Assert.True(arrow.transform.localPosition.magnitude < 2);
		// Half a turn of u is a yaw of 180, which faces away and hides the arrow.
		Look(uvs[s] + new Vector2(.5f, 0));
		Do("wait .2");
		Assert.False(arrow.activeSelf);
		Look(uvs[s]);
		Do("wait .2");
		// After idle starts, the arrow stays hidden even when the camera looks at the treasure
		// again.
		Find("Scene/Canvas/App").GetComponent<MainController>().StartIdle();
		Look(uvs[s]);
		Do("wait 1");
		Assert.False(arrow.activeSelf);
	}

	[Fact]
	public void DragTurnsViewAndZoomStaysWithinFov()
	{
		Open(0);
		Do("drag 960 540 1160 540");
		// A 200-pixel drag to the right must turn the yaw by 15 to 20 degrees to the left.
		Assert.InRange(Ang(Cam.eulerAngles.y), -20, -15);
		Do("drag 960 540 960 740");
		Assert.InRange(Ang(Cam.eulerAngles.x), 15, 20);
		Do("pinch 1.5");
		// From the default field of view of 70, a pinch of 1.5 gives about 46.7.
		Assert.Equal(70 / 1.5f, Fov, .1f);
		Do("pinch 4");
		// A pinch of 4 would give 17.5, so the field of view is clamped to its minimum of 25.
		Assert.Equal(25, Fov);
		Do("scroll -30");
		Assert.Equal(70, Fov);
		Do("scroll 5");
		// From 70, a scroll of 5 lowers the field of view to 60.
		Assert.Equal(60, Fov);
		Freezer.Freeze("x");
		var rot = Cam.rotation;
		// While frozen, drag, pinch and scroll must all leave the view unchanged.
		Do("drag 960 540 1160 740", "pinch 2", "scroll 5");
		Assert.Equal(rot, Cam.rotation);
		Assert.Equal(60, Fov);
	}

	[Fact]
	public void FindingTreasuresFlashesShowsInfoAndFinishes()
	{
		// A fixed seed makes the order of sought treasures repeat from run to run.
		UnityEngine.Random.InitState(3);
		Open(0);
		Player.frameDelta = .1f;
		var found = new List<int>();
		for (int k = 0; k < 3; k++)
		{
			if (k == 1)
			{
				// Tapping a treasure that was already found reopens its info but leaves the
				// counter at 1/3.
				Look(uvs[found[0]]);
				Do("tap 960 540");
				Assert.True(On(P + "Info"));
				Assert.Equal(names[found[0]], TextAt(P + "Info/Title"));
				Do($"click {P}Info/Close");
				Assert.Equal("1/3", TextAt(P + "Panel/Counter"));
			}
			int s = Sought();
			Assert.DoesNotContain(s, found);
			Assert.Equal(k + "/3", TextAt(P + "Panel/Counter"));
			Look(uvs[s]);
			Do("tap 960 540");
			var patch = R("Panorama Patch - " + s);
			Assert.True(patch.enabled && R("Panorama Outline Patch - " + s).enabled);
			// During the first 3.2 seconds after a hit, the sphere is dimmed and the info stays
			// hidden; it opens .2 seconds later.
			Do("wait 3.2");
			Assert.False(On(P + "Info"));
			Assert.True(R("Panorama Sphere").material.color.r < .5f);
			Do("wait .2");
			Assert.True(On(P + "Info"));
			Assert.Equal(names[s], TextAt(P + "Info/Title"));
			var tex = Find(P + "Info/Image").GetComponent<RawImage>().texture;
			// The barrel has its own info image, while the others reuse their patch texture.
			if (s == 1) Assert.Equal("barrel_image", tex.name);
			else Assert.Same(patch.material.mainTexture, tex);
			float fov = Fov;
			Do("scroll 5");
			// While the info panel is open, scrolling must not zoom.
			Assert.Equal(fov, Fov);
			Do($"click {P}Info/Close");
			found.Add(s);
		}
		Assert.True(On(P + "Finish"));
		Assert.Equal("You found every treasure of the harbour.", TextAt(P + "Finish/PanoDescriptionText"));
	}

	[Fact]
	public void MenuButtonAndKeyRReturnToStartPanel()
	{
		Open(0);
		Do($"click {P}Panel/MenuButton");
		Assert.True(On(A));
		Assert.False(On(P + "Panel"));
		Do($"click {A}/Menu/1/Image");
		Freezer.Freeze("x");
		// While frozen, the menu button has no effect, but the R key still returns to the start
		// panel and clears the freeze.
		Do($"click {P}Panel/MenuButton");
		Assert.False(On(A));
		Do("key R");
		Assert.True(On(A));
		Assert.False(On(P + "Panel") || Freezer.Frozen(""));
	}

	[Fact]
	public void IdleTurnsRandomPanoramaUntilInput()
	{
		Boot();
		var main = Find("Scene/Canvas/App").GetComponent<MainController>();
		UnityEngine.Random.InitState(1);
		var titles = new HashSet<string>();
		// With seed 1, ten idle starts must pick each of the two panoramas at least once.
		for (int i = 0; i < 10; i++)
		{
			main.StartIdle();
			titles.Add(TextAt(P + "Panel/Title"));
			main.StopIdle();
		}
		Assert.Equal(2, titles.Count);
		main.StartIdle();
		Do("wait 1");
		Assert.False(On(A) || On(P + "Panel/Hint") || On(P + "Panel/Counter"));
		// After one second of idle, the yaw has turned by 3 to 10 degrees.
		Assert.InRange(Cam.eulerAngles.y, 3, 10);
		// Any tap ends idle and returns to the start panel.
		Do("tap 100 100");
		Assert.True(On(A));
		Assert.False(On(P + "Panel"));
	}

	// a white PNG, opaque where the predicate holds (CRCs left zero)
	static byte[] Png(int w, int h, Func<int, int, bool> on)
	{
		var raw = new MemoryStream();
		using (var z = new System.IO.Compression.ZLibStream(raw, System.IO.Compression.CompressionLevel.Fastest, true))
			for (int y = 0; y < h; y++)
			{
				z.WriteByte(0);
				// Each pixel is four bytes, white with full or zero alpha depending on the
				// predicate.
				for (int x = 0; x < w; x++) z.Write(new byte[] { 255, 255, 255, (byte)(on(x, y) ? 255 : 0) });
			}
		var png = new MemoryStream();
		png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
		byte[] Be(int v) => BitConverter.GetBytes(System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(v));
		void Chunk(string t, byte[] d) { png.Write(Be(d.Length)); png.Write(System.Text.Encoding.ASCII.GetBytes(t)); png.Write(d); png.Write(new byte[4]); }
		Chunk("IHDR", Be(w).Concat(Be(h)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
		Chunk("IDAT", raw.ToArray());
		Chunk("IEND", new byte[0]);
		return png.ToArray();
	}

	[Fact]
	public void MissingOutlineFileGivesGlowRingAroundShape()
	{
		string d = Path.Combine(Path.GetTempPath(), "pano-" + Guid.NewGuid());
		Directory.CreateDirectory(d);
		// 16x16 patch with an opaque 8x8 square in the middle
		File.WriteAllBytes(Path.Combine(d, "p.png"), Png(16, 16, (x, y) => x >= 4 && x < 12 && y >= 4 && y < 12));
		// A tiny uvSize makes the outline grid 64 wide, while the larger uvSize of g gives a 66 by
		// 66 outline.
		var t = new Treasure { patchPath = "p.png", outlinePath = "none.png", uvSize = new Vector2(.02f, .04f) };
		Run(t.LoadImages("file://" + d + "/"));
		var g = new Treasure { patchPath = "p.png", outlinePath = "none.png", uvSize = new Vector2(.4f, .2f) };
		Run(g.LoadImages("file://" + d + "/"));
		Directory.Delete(d, true);
		Assert.Equal((66, 66), (g.outlineTexture.width, g.outlineTexture.height));
		// The ring of g must cross its middle row somewhere.
		Assert.Contains(Enumerable.Range(0, 66), x => g.outlineTexture.GetPixel(x, 33).a > 0);
		var o = t.outlineTexture;
		Assert.Equal((72, 72), (o.width, o.height)); // 64 grid + ring 4 each side
		// A generated ring enlarges the outline size beyond uvSize by the asserted amounts.
		Assert.Equal(.02f + .008f / Mathf.PI, t.uvSizeOutline.x, 1e-5);
		Assert.Equal(.04f + .016f / Mathf.PI, t.uvSizeOutline.y, 1e-5);
		float A(int x, int y) => o.GetPixel(x, y).a;
		Assert.Equal(0, A(36, 36)); // over the shape
		// Alpha falls with the square of the distance d from the shape: d = 1 gives 1 - 1/32, d =
		// 4, the ring width, gives .5, and the next pixel out gives 0.
		Assert.Equal(1 - 1 / 32f, A(18, 36), 1e-4); // alpha 1 - d²/(2 ring²)
		Assert.Equal(.5f, A(15, 36), 1e-4);
		Assert.Equal(0, A(14, 36));
		Assert.Equal(0, A(4, 4));
		var f = new Treasure { patchPath = "anchor.png", outlinePath = "anchor_outline.png", uvSize = new Vector2(.05f, .1f) };
		Run(f.LoadImages("file://" + Application.streamingAssetsPath + "/harbour/"));
		Assert.Equal("anchor_outline", f.outlineTexture.name);
		// When an outline file exists, it is loaded by name and the outline size is scaled instead
		// of padded by a ring.
		Assert.Equal(.05f * 40 / 32, f.uvSizeOutline.x, 1e-5);
	}

	[Fact]
	public void MissingPatchFileStillBootsAndTapsPassOverIt()
	{
		KioskIni();
		File.Delete(Path.Combine(Application.streamingAssetsPath, "harbour", "anchor.png"));
		Open(0);
		Look(uvs[0]);
		// A tap over a treasure whose patch image failed to load must not log an exception.
		Assert.DoesNotContain("Exception", Log(() => Do("tap 960 540")));
	}

	[Fact]
	public void SavedPanoramaLoadsBack()
	{
		var p = new Panorama { imagePath = "x.png", maxFov = 50, outlinesColor = new Color(1, 0, 0) };
		p.strings.entries.Add(new StringLibraryEntry { name = "title", language = "en", text = "T" });
		p.treasures = new[] { new Treasure { patchPath = "a.png", uvPos = new Vector2(.3f, .6f) } };
		string f = Path.GetTempFileName();
		Assert.True(p.Save(f));
		var q = new Panorama();
		Run(q.Load("file://" + f));
		Assert.Equal(50, q.maxFov);
		// After a save and load, serialising the loaded panorama must give exactly the saved text.
		Assert.Equal(File.ReadAllText(f), JsonUtility.ToJson(q, true));
		File.WriteAllText(f, "{");
		Assert.Contains("Malformed JSON", Log(() => Run(new Panorama().Load("file://" + f))));
		File.Delete(f);
		// Saving under a path whose parent is a file returns false.
		Assert.False(p.Save(Path.Combine(f, "x.json")));
	}

	/// <summary>
	/// Wraps the given entries in a strings root element to build a test library.
	/// </summary>
	static StringLibrary Lib(string x) => new StringLibrary("<strings>" + x + "</strings>", false);

	[Fact]
	public void TextNameShowsKeyInLanguageWithArgumentsAndDefaultFallback()
	{
		StringLibrary.language = "en";
		TextName.DefaultLibrary = Lib("<string name='n' language='en'>{0} of {1}</string><string name='n' language='de'>{0} von {1}</string>");
		var go = new GameObject("T");
		var text = go.AddComponent<Text>();
		var tn = go.AddComponent<TextName>();
		tn.m_TextName = "n";
		Player.Step(.1f);
		// With no arguments set, the raw format string is shown.
		Assert.Equal("{0} of {1}", text.text);
		tn.SetArguments(1, 3);
		Assert.Equal("1 of 3", text.text);
		StringLibrary.language = "de";
		// A language change takes effect on the next frame.
		Player.Step(.1f);
		Assert.Equal("1 von 3", text.text);
		// Replacing the library re-renders at once, with the argument order taken from the new
		// format.
		tn.SetLibrary(Lib("<string name='n' language='de'>{1}:{0}</string>"));
		Assert.Equal("3:1", text.text);
	}

	[Fact]
	public void ImageClickMovesMarkerUnderPointerUnlessFrozen()
	{
		var img = new GameObject("Img", typeof(RectTransform));
		img.transform.position = new Vector3(300, 200, 0);
		img.transform.localScale = new Vector3(2, 2, 1);
		var marker = new GameObject("M", typeof(RectTransform));
		marker.transform.SetParent(img.transform, false);
		img.AddComponent<ImageClickHandler>().marker = marker;
		Do("click Img 340 260");
		// The marker takes the click position, even though the image is scaled by 2.
		Assert.Equal(new Vector3(340, 260, 0), marker.transform.position);
		Freezer.Freeze("x");
		Do("click Img 100 100");
		Assert.Equal(new Vector3(340, 260, 0), marker.transform.position);
	}

	/// <summary>
	/// Rounds every value to an integer, so layout checks ignore small float errors.
	/// </summary>
	static string G(params float[] v) => string.Join(" ", v.Select(a => (int)Math.Round(a)));

	[Fact]
	public void MenuItemsFillGridRowByRowFromTop()
	{
		KioskScene.Build();
		var menu = Find(A + "/Menu"); // 1800x800
		void Check(int i, int n, float w, float h, float x, float y)
		{
			var go = UnityEngine.Object.Instantiate(Find("Prefabs/MenuItem"));
			go.transform.SetParent(menu.transform);
			go.GetComponent<StartPanelMenuItem>().SetPanorama(new Panorama(), i, n, null);
			var r = go.GetComponent<RectTransform>();
			Assert.Equal(G(w, h, x, y), G(r.sizeDelta.x, r.sizeDelta.y, r.localPosition.x, r.localPosition.y));
		}
		// Five items use five columns of width 360 in one row, so index 4 is centred at -720 +
		// 4*360 = 720.
		Check(4, 5, 360, 800, 720, 0); // 5 columns, 1 row
		// Index 5 of 6 lands in column 5 of 10 at -810 + 5*180 = 90, in the top row at y = 800/3.
		Check(5, 6, 180, 800 / 3f, 90, 800 / 3f); // 10 columns, 3 rows
		// Index 10 wraps to column 0 of the second row, at x = -810 and y = 0.
		Check(10, 11, 180, 800 / 3f, -810, 0);
	}
}
