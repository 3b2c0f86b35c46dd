/*
 * Declares the delegate types for the library's connection, message, debug and progress events and
 * for callbacks on a DataItem, along with its status enums.
 */
using System;

namespace JalmeVex
{

/**************************************************************************************************
 *
 *   Delegates of the library's events and callbacks
 *
 *************************************************************************************************/

	public delegate void ConnectedEventHandler(object sender, EventArgs e);
	public delegate void DisconnectedEventHandler(object sender, EventArgs e);
	public delegate void MessageEventHandler(object sender, MessageEventArgs e);
	public delegate void DebugEventHandler(object sender, MessageEventArgs e);
	public delegate void ProgressChangedHandler(object sender, ProgressEventArgs e);
	public delegate void OnLoadHandler(DataItem item);
	public delegate void OnErrorHandler(DataItem item);
	public delegate void PostProcessor(DataItem item);

/**************************************************************************************************
 *
 *   Enums of the library
 *
 *************************************************************************************************/

	public enum DataItemStatus
	{
		None,
		Loaded,
		Error,
		Unloading
	}

	/// <summary>
	/// Loaded is what the viewer example waits for on every existing layer.
	/// </summary>
	public enum SmartImageLayerStatus
	{
		Empty,
		Loading,
		Loaded
	}

	/// <summary>
	/// Contain is the only value of this enum.
	/// </summary>
	public enum ObjectFit
	{
		Contain
	}
}
