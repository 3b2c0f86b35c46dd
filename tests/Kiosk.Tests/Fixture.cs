/*
 * Shared harness for the kiosk tests. FakeLauncher plays the launcher's TCP end on a background
 * thread: it records each packet the kiosk sends and answers pings. SceneTest resets the static
 * state of the player and library, can swap kiosk.ini for a temporary copy with changed keys,
 * builds the scene and advances it by simulated frames through Player. Tests in the assembly run
 * one at a time, so only one FakeLauncher listens on the fixed port at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// The launcher's side of the link, played by the test on 127.0.0.1:44444; like the launcher it answers each PING.
public sealed class FakeLauncher : IDisposable
{
	readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 44444);
	readonly List<string> received = new List<string>();
	NetworkStream stream;

	public FakeLauncher()
	{
		listener.Start();
		new Thread(() =>
		{
			try
			{
				stream = listener.AcceptTcpClient().GetStream();
				var buffer = new byte[1024];
				int n;
				// Read returns 0 when the kiosk closes the link, and Dispose makes the blocking
				// call throw; either way the thread ends. A read of
				// "panorama;PING;@panorama;LOADED;@" answers the first packet and records
				// "panorama;LOADED;".
				while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
					foreach (string packet in Encoding.ASCII.GetString(buffer, 0, n).Split('@').Where(p => p.Length > 0))
						if (packet.Contains(";PING;"))
							Send("PING");
						else
							lock (received)
								received.Add(packet);
			}
			catch (Exception) { }
		}) { IsBackground = true }.Start();
	}

	public string[] Received { get { lock (received) return received.ToArray(); } }

	public void Send(string line)
	{
		byte[] data = Encoding.ASCII.GetBytes("launcher;" + line + ";@");
		// Sharing the received lock keeps a PING reply from the reader thread and a test's own
		// Send from writing at the same time.
		lock (received)
			stream.Write(data, 0, data.Length);
	}

	public void Dispose()
	{
		stream?.Close();
		listener.Stop();
	}
}

/// The example's scene on StreamingAssets (or a copy with changed kiosk.ini lines), run with simulated frames.
public abstract class SceneTest : IDisposable
{
	protected GameObject root;
	readonly List<string> tempDirs = new List<string>();

	protected SceneTest()
	{
		Player.frameDelta = 1f / 60;
		Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		JalmeVex.Freezer.UnFreezeAll();
		JalmeVex.StringLibrary.language = "";
		TextName.DefaultLibrary = null;
		KioskApplicationController.minimized = false;
	}

	/// A copy of StreamingAssets whose kiosk.ini has the given key=value lines instead.
	protected void KioskIni(params string[] lines)
	{
		string dir = Path.Combine(Path.GetTempPath(), "kiosk-test-" + Guid.NewGuid());
		tempDirs.Add(dir);
		foreach (string file in Directory.GetFiles(Application.streamingAssetsPath, "*", SearchOption.AllDirectories))
		{
			string target = Path.Combine(dir, Path.GetRelativePath(Application.streamingAssetsPath, file));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(file, target);
		}
		string ini = Path.Combine(dir, "kiosk.ini");
		var keys = lines.Select(l => l.Split('=')[0]).ToList();
		// KioskIni("idle=5") drops each line whose text before the first '=' is exactly "idle" and
		// appends "idle=5". A line written "idle = 3" has the key "idle " and stays.
		File.WriteAllLines(ini, File.ReadAllLines(ini).Where(l => !keys.Contains(l.Split('=')[0])).Concat(lines));
		Application.streamingAssetsPath = dir;
	}

	protected void Start()
	{
		root = KioskScene.Build();
		root.SetActive(true);
	}

	protected static GameObject Find(string path) => Player.Find(path);
	protected static string TextAt(string path) => Find(path).GetComponent<UnityEngine.UI.Text>().text;

	/// Runs frames until the condition holds, at most the given simulated seconds; returns the condition.
	protected static bool RunUntil(Func<bool> condition, float seconds = 5f, bool realTime = false)
	{
		// The limit is in Time.time, so 5 seconds at frameDelta 0.25 is about 20 frames. realTime
		// adds a 10 ms sleep per frame so socket threads can deliver.
		float end = Time.time + seconds;
		while (!condition() && Time.time < end)
		{
			Player.Step(Player.frameDelta);
			if (realTime)
				Thread.Sleep(10);
		}
		return condition();
	}

	protected static void Do(params string[] commands)
	{
		foreach (string command in commands)
			Player.Do(command);
	}

	public virtual void Dispose()
	{
		Player.Stop();
		foreach (string dir in tempDirs)
			Directory.Delete(dir, true);
	}
}
