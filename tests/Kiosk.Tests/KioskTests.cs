/*
 * End-to-end checks of the kiosk example. Most tests build its scene through SceneTest, often with
 * kiosk.ini keys overridden and a FakeLauncher connected, then read UI state by object path and
 * the packets the kiosk sent, recorded as "panorama;COMMAND;args;". Timer cases raise frameDelta
 * to 0.25 so idle and suspend delays pass in few frames, and cases that wait on the socket run
 * frames in real time. W1 instead runs the example as its own dotnet process, scripted over
 * standard input.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using JalmeVex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class KioskTests : SceneTest
{
	const string K = "Scene/Canvas/Kiosk/", Lang = K + "Languages/", SP = "Scene/Canvas/App/StartPanel", Head = SP + "/Heading";
	FakeLauncher L;

	static FakeLauncher Launch()
	{
		// Up to 51 attempts 200 ms apart: while i < 50, a SocketException from a port still held
		// is caught and retried, and the 51st failure reaches the test.
		for (int i = 0; ; i++)
			try { return new FakeLauncher(); }
			catch (SocketException) when (i < 50) { Thread.Sleep(200); }
	}

	/// <summary>
	/// Matches a whole recorded packet, so Got("LANGUAGE;de") waits for "panorama;LANGUAGE;de;".
	/// With a packet that never comes, such as "none", it is only a real-time wait.
	/// </summary>
	bool Got(string p, float s = 5) => RunUntil(() => L.Received.Contains("panorama;" + p + ";"), s, true);

	void Ready()
	{
		L = Launch();
		Start();
		Assert.True(Got("LOADED", 10));
	}

	bool Live(Func<bool> c) => RunUntil(c, 5, true);
	static bool On(string p) => Find(p).activeSelf;
	static Sprite Spr(string p) => Find(p).GetComponent<Image>().sprite;
	static Color Col(string p) => Find(p).GetComponent<Text>().color;

	public override void Dispose()
	{
		base.Dispose();
		L?.Dispose();
	}

	[Fact]
	public void K1_HideLauncherHidesHome()
	{
		KioskIni("hide_launcher=1");
		Start();
		Assert.True(RunUntil(() => !On(K + "Home")));
	}

	[Fact]
	public void OneLanguageHidesPanel()
	{
		KioskIni("languages=[en]");
		Start();
		Assert.True(RunUntil(() => !On(K + "Languages")));
	}

	[Fact]
	public void K2_LinkRetriesUntilLauncherIsUp()
	{
		Start();
		RunUntil(() => false, 0.5f, true);
		Assert.True(On(K + "Errors"));
		Assert.Equal("DISCONNECTED", TextAt(K + "Errors/Text"));
		L = Launch();
		Assert.True(Got("INITIALIZED"));
		Assert.False(On(K + "Errors"));
		// Waits a second so that a repeated INITIALIZED would be recorded before Assert.Single
		// counts it.
		Got("none", 1);
		Assert.Single(L.Received, "panorama;INITIALIZED;");
	}

	[Fact]
	public void K3_ProgressShownThenLoaded()
	{
		L = Launch();
		Start();
		Assert.True(RunUntil(() => On(K + "Progress") && TextAt(K + "Progress/Text") != "0%"));
		Assert.Equal("25%", TextAt(K + "Progress/Text"));
		Assert.True(Got("LOADED"));
		var r = L.Received.ToList();
		// The first PROGRESS packet must lie between index 0 and LOADED's index minus one, so it
		// exists and comes before LOADED.
		Assert.InRange(r.FindIndex(m => m.StartsWith("panorama;PROGRESS;")), 0, r.IndexOf("panorama;LOADED;") - 1);
		Assert.False(On(K + "Progress"));
	}

	[Fact]
	public void K4_LanguagePanel()
	{
		Ready();
		var buttons = Enumerable.Range(0, Find(K + "Languages").transform.childCount).Select(i => Find(Lang + i)).Where(b => b.activeSelf);
		Assert.Equal("EN DE FR", string.Join(" ", buttons.Select(b => b.GetComponentInChildren<Text>().text)));
		// fr shows the Disabled look, and clicking it below changes neither the heading nor the
		// active button.
		Assert.Same(Spr(Lang + "Disabled"), Spr(Lang + "fr"));
		Assert.Equal(Col(Lang + "Disabled/Text"), Col(Lang + "fr/Text"));
		Do("click " + Lang + "fr");
		Assert.Equal("Find the treasures", TextAt(Head));
		Assert.Same(Spr(Lang + "Active"), Spr(Lang + "en"));
		Do("click " + Lang + "de");
		Assert.Equal("Finde die Schätze", TextAt(Head));
		Assert.Same(Spr(Lang + "Active"), Spr(Lang + "de"));
		Assert.True(Got("LANGUAGE;de"));
		Assert.DoesNotContain("panorama;LANGUAGE;fr;", L.Received);
	}

	[Fact]
	public void K5_LauncherCommands()
	{
		KioskIni("idle=5");
		Ready();
		L.Send("LANGUAGE;de");
		Assert.True(Live(() => TextAt(Head) == "Finde die Schätze"));
		Do("click " + SP + "/Menu/0/Image");
		L.Send("SHOW");
		Assert.True(Live(() => On(SP)));
		Do("click " + SP + "/Menu/0/Image");
		L.Send("HIDE");
		Assert.True(Live(() => KioskApplicationController.minimized));
		Assert.True(On(SP));
		// While minimized, 8 simulated seconds pass with idle=5, yet the start panel stays.
		Player.frameDelta = 0.25f;
		RunUntil(() => false, 8);
		Assert.True(On(SP));
		L.Send("SHOW");
		Assert.True(Live(() => !KioskApplicationController.minimized));
		Assert.True(RunUntil(() => !On(SP), 6));
		L.Send("CLOSE");
		Assert.True(Live(() => Player.quitRequested));
		Assert.DoesNotContain(L.Received, m => m.Contains("LANGUAGE"));
	}

	[Fact]
	public void K6_IdleThenHome()
	{
		KioskIni("idle=5", "suspend=20");
		Ready();
		Player.frameDelta = 0.25f;
		Assert.False(RunUntil(() => !On(SP), 4));
		Assert.True(RunUntil(() => !On(SP), 2));
		var cam = Find("Scene/Camera").transform;
		float y = cam.eulerAngles.y;
		RunUntil(() => false, 1);
		Assert.NotEqual(y, cam.eulerAngles.y);
		Assert.True(On("Scene/Panorama"));
		Assert.False(On("Scene/Canvas/Panorama/Panel/Hint"));
		Do("tap 960 540");
		Assert.True(On(SP));
		Assert.False(On("Scene/Panorama"));
		Assert.True(RunUntil(() => !On(SP), 6));
		Do("key A");
		Assert.True(On(SP));
		// After the key press, SHOW must not arrive within 18 simulated seconds but must arrive
		// within 3 more, which brackets suspend=20.
		Assert.False(Got("SHOW", 18));
		Assert.True(Got("SHOW", 3));
		Assert.True(KioskApplicationController.minimized);
		Assert.False(Player.quitRequested);
	}

	[Fact]
	public void K7_HomeHidesOrQuitsWhenNotInMemory()
	{
		KioskIni("idle=5");
		Ready();
		Do("click " + K + "Home");
		Assert.True(Got("SHOW"));
		Assert.True(KioskApplicationController.minimized);
		int sent = L.Received.Length;
		Player.frameDelta = 0.25f;
		// While minimized with idle=5, for 8 seconds the start panel is not closed and no further
		// packet is sent.
		Assert.False(RunUntil(() => !On(SP) || L.Received.Length > sent, 8, true));
		Player.Stop();
		L.Dispose();
		Player.frameDelta = 1f / 60;
		KioskIni("inmemory=0");
		Ready();
		RunUntil(() => false, 0.5f, true);
		Do("click " + K + "Home");
		Assert.True(RunUntil(() => Player.quitRequested, 2, true));
		Player.Stop(); // as Player.Run does on quit
		for (int i = 0; i < 20 && !L.Received.Contains("panorama;SHOW;"); i++)
			Thread.Sleep(50);
		Assert.Contains("panorama;SHOW;", L.Received);
	}

	[Fact]
	public async System.Threading.Tasks.Task W1_WindowMinimizedAndMaximized()
	{
		L = Launch();
		string dir = AppContext.BaseDirectory;
		var p = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(dir, "KioskExample.dll")}\" \"{Path.Combine(dir, "StreamingAssets")}\"")
			{ RedirectStandardInput = true, RedirectStandardOutput = true });
		try
		{
			// Stdout is read from the start, so the child cannot block on a full pipe before
			// WaitForExit.
			var output = p.StandardOutput.ReadToEndAsync();
			p.StandardInput.WriteLine("wait 3");
			// Send throws until the example has connected and the launcher's stream exists, so it
			// is retried up to 51 times, 100 ms apart.
			for (int i = 0; ; i++)
				try { L.Send("HIDE"); break; }
				catch (Exception) when (i < 50) { Thread.Sleep(100); }
			Thread.Sleep(500);
			L.Send("SHOW");
			p.StandardInput.WriteLine("wait 1\nquit");
			Assert.True(p.WaitForExit(10000));
			string o = await output;
			Assert.InRange(o.IndexOf("Window minimized"), 0, o.IndexOf("Window maximized") - 1);
		}
		finally
		{
			if (!p.HasExited)
				p.Kill();
		}
	}

	[Fact]
	public void LanguageRules()
	{
		Ready();
		L.Send("LANGUAGE;de");
		Assert.True(Live(() => Spr(Lang + "de") == Spr(Lang + "Active")));
		L.Send("LANGUAGE;fr");
		L.Send("LANGUAGE;xx");
		L.Send("HIDE");
		Assert.True(Live(() => KioskApplicationController.minimized));
		// After HIDE, de shows Inactive like en, while the heading keeps the German text. The fr
		// and xx commands changed nothing.
		Assert.Same(Spr(Lang + "Inactive"), Spr(Lang + "de"));
		Assert.Equal("Finde die Schätze", TextAt(Head));
		Assert.Same(Spr(Lang + "Inactive"), Spr(Lang + "en"));
		Assert.Same(Spr(Lang + "Disabled"), Spr(Lang + "fr"));
		Do("click " + Lang + "en");
		Assert.True(Got("LANGUAGE;en"));
		// Only the click sends LANGUAGE; language commands from the launcher are not echoed back.
		Assert.Single(L.Received, m => m.Contains("LANGUAGE"));
	}

	[Fact]
	public void IdlePointsFireOnceAndRearm()
	{
		new GameObject("I").AddComponent<IdleCounter>();
		int n = 0;
		// A point at 1 idle second fires once in 3 seconds of 0.25 s frames, and fires again only
		// after Restart.
		IdleCounter.AddTimePoint(1, t => n++);
		Player.frameDelta = 0.25f;
		RunUntil(() => false, 3);
		Assert.Equal(1, n);
		IdleCounter.Restart();
		RunUntil(() => false, 3);
		Assert.Equal(2, n);
	}

	[Fact]
	public void ReconnectSendsLoadedAgain()
	{
		Ready();
		L.Dispose();
		L = Launch();
		Assert.True(Got("LOADED", 10));
	}
}
