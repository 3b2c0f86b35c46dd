// Stand-in for the engine's player (the host's frame loop and its input device), Time, Input, Application, Debug.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public TouchPhase phase;
	}

	public enum KeyCode
	{
		None, Backspace, Tab, Return, Escape, Space, Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, UpArrow, DownArrow, RightArrow, LeftArrow
	}

	public static class Input
	{
		internal static Touch[] touches = new Touch[0];
		internal static KeyCode key;
		internal static bool mouseDown;

		public static int touchCount => touches.Length;
		public static Touch GetTouch(int index) => touches[index];
		public static bool anyKeyDown => key != KeyCode.None || mouseDown;
		/// <summary>
		/// Only one key can be down in a frame here, so this matches that key alone; Unity reports
		/// every key pressed that frame.
		/// </summary>
		public static bool GetKeyDown(KeyCode code) => code != KeyCode.None && key == code;
		public static Vector2 mouseScrollDelta { get; internal set; }

		internal static void Clear()
		{
			touches = new Touch[0];
			key = KeyCode.None;
			mouseDown = false;
			mouseScrollDelta = Vector2.zero;
		}
	}

	public static class Application
	{
		/// <summary>
		/// Stored only and read by nothing here; in Unity it decides whether the player keeps
		/// running without focus.
		/// </summary>
		public static bool runInBackground { get; set; }
		/// <summary>
		/// A settable relative path here; in Unity it is read-only and gives the absolute path of
		/// the build's StreamingAssets folder.
		/// </summary>
		public static string streamingAssetsPath { get; set; } = "StreamingAssets";

		public static void Quit() => Player.quitRequested = true;
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogError(object message) => Console.WriteLine("Error: " + message);
		public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
	}

	/// The host's part: runs frames and turns a person's input commands into the input of those frames.
	public static class Player
	{
		/// Seconds a frame takes; 0 runs in real time at about 60 frames a second.
		public static float frameDelta;
		public static bool quitRequested;
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static double lastFrame;

		public static void Step(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			Time.frameCount++;
			Scene.Frame();
		}

		static void NextFrame()
		{
			if (frameDelta > 0)
			{
				Step(frameDelta);
				return;
			}
			double wait = lastFrame + 1.0 / 60 - clock.Elapsed.TotalSeconds;
			if (wait > 0)
				Thread.Sleep(TimeSpan.FromSeconds(wait));
			double now = clock.Elapsed.TotalSeconds;
			Step((float)Math.Min(now - lastFrame, 0.1));
			lastFrame = now;
		}

		/// Feeds one frame of input, runs it, then clears the input.
		static void Frame(Touch[] touches = null, Action events = null)
		{
			Input.touches = touches ?? new Touch[0];
			if (events != null)
				Scene.Run(events);
			NextFrame();
			Input.Clear();
		}

		static Touch Finger(int id, Vector2 position, Vector2 previous, TouchPhase phase) =>
			new Touch { fingerId = id, position = position, deltaPosition = position - previous, phase = phase };

		/// Slides fingers from their start to their end positions over ten frames, then lifts them.
		static void Slide(Vector2[] from, Vector2[] to)
		{
			const int steps = 10;
			Frame(from.Select((p, i) => Finger(i, p, p, TouchPhase.Began)).ToArray());
			for (int s = 1; s <= steps; s++)
				Frame(from.Select((p, i) => Finger(i, p + (to[i] - p) * (s / (float)steps), p + (to[i] - p) * ((s - 1) / (float)steps), TouchPhase.Moved)).ToArray());
			Frame(to.Select((p, i) => Finger(i, p, p, TouchPhase.Ended)).ToArray());
		}

		/// Runs the frames of one input command; false for quit.
		public static bool Do(string command)
		{
			string[] a = command.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			Func<int, float> f = i => float.Parse(a[i], CultureInfo.InvariantCulture);
			switch (a.Length == 0 ? "" : a[0])
			{
				case "tap":
					var point = new Vector2(f(1), f(2));
					Frame(new[] { Finger(0, point, point, TouchPhase.Began) });
					Frame(new[] { Finger(0, point, point, TouchPhase.Ended) });
					break;
				case "drag":
					Slide(new[] { new Vector2(f(1), f(2)) }, new[] { new Vector2(f(3), f(4)) });
					break;
				case "pinch":
					Vector2 centre = new Vector2(960, 540), half = new Vector2(100, 0);
					Slide(new[] { centre - half, centre + half }, new[] { centre - half * f(1), centre + half * f(1) });
					break;
				case "scroll":
					Input.mouseScrollDelta = new Vector2(0, f(1));
					Frame();
					break;
				case "key":
					Input.key = (KeyCode)Enum.Parse(typeof(KeyCode), a[1], true);
					Frame();
					break;
				case "click":
					Input.mouseDown = true;
					Frame();
					Frame(null, () => Click(a[1], a.Length > 3 ? new Vector2(f(2), f(3)) : (Vector2?)null));
					break;
				case "wait":
					double end = Time.time + f(1);
					while (Time.time < end - 1e-4 && !quitRequested)
						Frame();
					break;
				case "screen":
					Screen();
					break;
				case "quit":
					return false;
				default:
					Console.WriteLine("Unknown command: " + command);
					break;
			}
			return !quitRequested;
		}

		/// Reads commands from the input, one a line, running frames in real time between them.
		public static void Run(TextReader input)
		{
			var lines = new BlockingCollection<string>();
			new Thread(() =>
			{
				string line;
				while ((line = input.ReadLine()) != null)
					lines.Add(line);
				lines.CompleteAdding();
			}) { IsBackground = true }.Start();
			while (!quitRequested)
			{
				if (lines.TryTake(out string line))
				{
					if (!Do(line))
						break;
				}
				else if (lines.IsCompleted)
					break;
				else
					Frame();
			}
			Stop();
		}

		/// Stops the player: OnApplicationQuit on every behaviour, then an empty scene, time and input.
		public static void Stop()
		{
			foreach (GameObject go in Scene.roots.ToArray().SelectMany(Scene.All))
				foreach (Component c in go.components.ToArray())
					Scene.Send(c, "OnApplicationQuit");
			Scene.Clear();
			Input.Clear();
			Time.time = 0;
			Time.frameCount = 0;
			quitRequested = false;
		}

		/// The object at a path of names from a root; a number picks a child by index.
		public static GameObject Find(string path)
		{
			string[] names = path.Split('/');
			Transform current = Scene.roots.FirstOrDefault(go => go.name == names[0])?.transform;
			foreach (string name in names.Skip(1))
			{
				if (current == null)
					break;
				current = int.TryParse(name, out int index) ? (index < current.childCount ? current.GetChild(index) : null) : current.Find(name);
			}
			return current?.gameObject;
		}

		static void Click(string path, Vector2? position)
		{
			GameObject go = Find(path);
			if (go == null || !go.activeInHierarchy)
			{
				Console.WriteLine("Nothing to click at " + path);
				return;
			}
			Button button = go.GetComponent<Button>();
			if (button != null && button.enabled)
				button.onClick.Invoke();
			foreach (IPointerClickHandler handler in go.components.OfType<IPointerClickHandler>().ToArray())
				handler.OnPointerClick(new PointerEventData { position = position ?? (Vector2)go.transform.position });
		}

		static string Path(Transform t) => t.parent == null ? t.gameObject.name : Path(t.parent) + "/" + t.gameObject.name;

		/// Prints what a person sees: the camera, then every active object that shows something.
		static void Screen()
		{
			Camera camera = Camera.main;
			if (camera != null)
				Console.WriteLine("camera rotation " + camera.transform.eulerAngles + " fov " + camera.fieldOfView.ToString("F1", CultureInfo.InvariantCulture));
			foreach (GameObject go in Scene.Active().ToArray())
			{
				Text text = go.GetComponent<Text>();
				RawImage image = go.GetComponent<RawImage>();
				MeshRenderer renderer = go.GetComponent<MeshRenderer>();
				if (text != null && text.enabled)
					Console.WriteLine(Path(go.transform) + ": \"" + text.text + "\"");
				if (image != null && image.enabled)
					Console.WriteLine(Path(go.transform) + ": texture " + (image.texture == null ? "none" : image.texture.name));
				if (renderer != null && renderer.enabled && go.GetComponent<MeshFilter>()?.mesh != null)
					Console.WriteLine(Path(go.transform) + ": mesh drawn" + (string.IsNullOrEmpty(renderer.material.mainTexture?.name) ? "" : ", texture " + renderer.material.mainTexture.name));
			}
		}
	}
}
