/*
 * Finds a top-level window owned by this process through the Win32 user32 API, and shows it
 * maximized, hides it or minimizes it. Update retries the search each frame until a handle is
 * found; until then Show, Hide and Minimize do nothing.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using UnityEngine;

public class UnityWindows : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
		if (!this.WindowHandleFound)
		{
			this.FindWindow();
		}
	}

	public void Show()
	{
		if (this.WindowHandleFound)
		{
			UnityWindows.ShowWindow(this.WindowHandle.Handle, SW_MAXIMIZE);
		}
	}

	public void Hide()
	{
		if (this.WindowHandleFound)
		{
			UnityWindows.ShowWindow(this.WindowHandle.Handle, SW_HIDE);
		}
	}

	public void Minimize()
	{
		if (this.WindowHandleFound)
		{
			UnityWindows.ShowWindow(this.WindowHandle.Handle, SW_MINIMIZE);
		}
	}

	[DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
	private static extern bool EnumWindows(UnityWindows.EnumWindowsProc callback, IntPtr extraData);

	[DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
	private static extern int GetWindowThreadProcessId(HandleRef handle, out int processId);

	[DllImport("user32.dll")]
	private static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);

	private void FindWindow()
	{
		UnityWindows.EnumWindows(new UnityWindows.EnumWindowsProc(this.EnumWindowsCallBack), IntPtr.Zero);
	}

	/// <summary>
	/// EnumWindows calls this for each top-level window. Returning false stops the enumeration at
	/// the first window whose owning process id matches this process.
	/// </summary>
	public bool EnumWindowsCallBack(IntPtr hWnd, IntPtr lParam)
	{
		int processId = 0;
		// HandleRef keeps this component reachable while the native call uses hWnd.
		UnityWindows.GetWindowThreadProcessId(new HandleRef(this, hWnd), out processId);
		int id = Process.GetCurrentProcess().Id;
		if (processId == id)
		{
			this.WindowHandle = new HandleRef(this, hWnd);
			this.WindowHandleFound = true;
			return false;
		}
		return true;
	}

	private HandleRef WindowHandle;

	private bool WindowHandleFound;

	/// <summary>
	/// Command values for the nCmdShow argument of ShowWindow.
	/// </summary>
	private const int SW_HIDE = 0;

	private const int SW_MAXIMIZE = 3;

	private const int SW_MINIMIZE = 6;

	private const int SW_RESTORE = 9;

	private const int SW_SHOW = 5;

	private const int SW_SHOWDEFAULT = 10;

	private const int SW_SHOWMAXIMIZED = 3;

	private const int SW_SHOWMINIMIZED = 2;

	private const int SW_SHOWMINNOACTIVE = 7;

	private const int SW_SHOWNA = 8;

	private const int SW_SHOWNOACTIVATE = 4;

	private const int SW_SHOWNORMAL = 1;

	private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);
}
