/*
 * Loads data items from files on a background thread and queues those with a post-processor for
 * the caller to finish through Process. Load builds a DataItem and appends it to queue. The worker
 * takes items in FIFO order, adds them to loading and reads the file. ItemSuccess or ItemFailed
 * then sets the status, updates the counters behind progress and fires the item's events. Unload
 * marks or removes items by key. Freezer keeps a static set of named freeze keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

namespace JalmeVex
{
	public class DataItem
	{
		public string url = "";

		public object key;

		public object data;

		public DataItemStatus status;

		public PostProcessor postProcessor;

		/// <summary>
		/// Only the first failure message is kept, since ItemFailed writes it only while it is
		/// empty.
		/// </summary>
		public string error = "";

		public bool isAssetBundle;

		public event OnLoadHandler OnLoad;

		public event OnErrorHandler OnError;

		/// <summary>
		/// The post-processor is expected to replace data with its result; an exception, or data
		/// left null afterwards, sets Error and returns false. Without a post-processor this
		/// returns true.
		/// </summary>
		public bool Process()
		{
			if (this.postProcessor != null)
			{
				try
				{
					this.postProcessor(this);
				}
				catch (Exception ex)
				{
					this.error = ex.Message;
					this.status = DataItemStatus.Error;
					return false;
				}
				if (this.data == null)
				{
					this.error = "Processing error";
					this.status = DataItemStatus.Error;
					return false;
				}
			}
			return true;
		}

		public void TriggerOnLoad()
		{
			OnLoadHandler onLoad = this.OnLoad;
			if (onLoad == null)
			{
				return;
			}
			onLoad(this);
		}

		public void TriggerError()
		{
			OnErrorHandler onError = this.OnError;
			if (onError == null)
			{
				return;
			}
			onError(this);
		}
	}

	public class DataLoader
	{
		/// <summary>
		/// Share of queued items that have finished: 4 queued, 2 loaded and 1 failed give 0.75.
		/// Returns 1 when nothing is queued.
		/// </summary>
		public float progress
		{
			get
			{
				if (this.queuedItems <= 0)
				{
					return 1f;
				}
				return 1f * (this.loadedItems + this.failedItems) / this.queuedItems;
			}
		}

		public DataLoader()
		{
			// The worker loops until stopFlag is set. LoadItem runs while the loading lock is
			// held, so Unload waits for a read in progress before it marks items.
			this.loadingThread = new Thread(delegate()
			{
				while (!this.stopFlag)
				{
					DataItem dataItem = null;
					lock (this.queue)
					{
						if (this.queue.Count > 0)
						{
							dataItem = this.queue[0];
							this.queue.RemoveAt(0);
						}
					}
					if (dataItem != null)
					{
						lock (this.loading)
						{
							this.loading.Add(dataItem);
							this.LoadItem(dataItem);
						}
					}
				}
			});
			this.loadingThread.Start();
		}

		~DataLoader()
		{
			this.Stop();
		}

		/// <summary>
		/// Blocks the caller, polling every 50 ms, until the worker sees stopFlag and exits.
		/// </summary>
		public void Stop()
		{
			this.stopFlag = true;
			while (this.loadingThread.IsAlive)
			{
				Thread.Sleep(50);
			}
		}

		public DataItem Load(string url, object key, OnLoadHandler loadCallback = null, OnErrorHandler errorCallback = null, PostProcessor postProcessor = null)
		{
			DataItem dataItem = this.CreateItem(url, key, loadCallback, errorCallback, postProcessor);
			this.EnqueueItem(dataItem);
			return dataItem;
		}

		/// <summary>
		/// Keys are compared with == on object, so by reference. Loading items are only marked
		/// Unloading, which makes ItemSuccess and ItemFailed skip them. Queued or processing items
		/// are removed and subtracted from queuedItems.
		/// </summary>
		public void Unload(object key)
		{
			lock (this.loading)
			{
				foreach (DataItem dataItem in this.loading)
				{
					if (dataItem.key == key)
					{
						lock (dataItem)
						{
							dataItem.status = DataItemStatus.Unloading;
						}
					}
				}
			}
			lock (this.queue)
			{
				int i = 0;
				while (i < this.queue.Count)
				{
					if (this.queue[i].key == key)
					{
						this.queue[i].status = DataItemStatus.Unloading;
						this.queuedItems--;
						this.queue.RemoveAt(i);
						// Steps back after RemoveAt so the element that shifted into index i is
						// checked too.
						i--;
					}
					i++;
				}
			}
			lock (this.processingQueue)
			{
				int j = 0;
				while (j < this.processingQueue.Count)
				{
					if (this.processingQueue[j].key == key)
					{
						this.processingQueue[j].status = DataItemStatus.Unloading;
						this.queuedItems--;
						this.processingQueue.RemoveAt(j);
						j--;
					}
					j++;
				}
			}
		}

		private void EnqueueItem(DataItem item)
		{
			lock (this.queue)
			{
				this.queuedItems++;
				this.queue.Add(item);
			}
		}

		private DataItem CreateItem(string url, object key, OnLoadHandler loadCallback = null, OnErrorHandler errorCallback = null, PostProcessor postProcessor = null)
		{
			DataItem dataItem = new DataItem
			{
				key = key,
				url = url,
				postProcessor = postProcessor
			};
			if (loadCallback != null)
			{
				dataItem.OnLoad += loadCallback;
			}
			if (errorCallback != null)
			{
				dataItem.OnError += errorCallback;
			}
			return dataItem;
		}

		/// <summary>
		/// Runs post-processors on the main thread for up to numItems waiting items. It stops early
		/// once processingTimeLimit milliseconds have elapsed, if the limit is positive.
		/// Items not processed in time stay queued for the next call.
		/// </summary>
		public void Process(int numItems = 1)
		{
			this.stopwatch = Stopwatch.StartNew();
			// Copies up to numItems under the lock so the post-processors run without holding it.
			List<DataItem> items = new List<DataItem>();
			lock (this.processingQueue)
			{
				for (int i = 0; i < numItems && i < this.processingQueue.Count; i++)
				{
					items.Add(this.processingQueue[i]);
				}
			}
			foreach (DataItem dataItem in items)
			{
				lock (this.processingQueue)
				{
					this.processingQueue.Remove(dataItem);
				}
				if (dataItem.status != DataItemStatus.Unloading)
				{
					dataItem.Process();
				}
				// ItemSuccess did not count items that have a post-processor, so they are counted
				// here, whether or not processing succeeded.
				Interlocked.Increment(ref this.loadedItems);
				if (this.processingTimeLimit > 0f && this.stopwatch.ElapsedMilliseconds > this.processingTimeLimit)
				{
					break;
				}
			}
			this.stopwatch.Stop();
		}

		private void LoadItem(DataItem item)
		{
			if (!item.url.StartsWith("http://") && !item.url.StartsWith("https://"))
			{
				string path = Path.Combine(this.localRoot, item.url);
				if (!File.Exists(path))
				{
					this.ItemFailed(item, "File not found " + path);
					return;
				}
				try
				{
					item.data = File.ReadAllBytes(path);
					if (item.data != null)
					{
						this.ItemSuccess(item);
					}
					else
					{
						this.ItemFailed(item, "Error");
					}
				}
				catch (Exception ex)
				{
					this.ItemFailed(item, ex.Message);
				}
			}
		}

		/// <summary>
		/// Runs on the loading thread, so OnLoad fires there, before any post-processor has run on
		/// the item.
		/// </summary>
		private void ItemSuccess(DataItem item)
		{
			if (item.status == DataItemStatus.Unloading)
			{
				return;
			}
			item.status = DataItemStatus.Loaded;
			if (item.postProcessor != null)
			{
				lock (this.processingQueue)
				{
					this.processingQueue.Add(item);
				}
			}
			else
			{
				Interlocked.Increment(ref this.loadedItems);
			}
			item.TriggerOnLoad();
		}

		private void ItemFailed(DataItem item, string message = "Error")
		{
			if (item.status == DataItemStatus.Unloading)
			{
				return;
			}
			item.status = DataItemStatus.Error;
			if (item.error == "")
			{
				item.error = message;
			}
			this.failedItems++;
			item.TriggerError();
		}

		public string localRoot = "";

		public string remoteRoot = "";

		public List<DataItem> processingQueue = new List<DataItem>();

		private List<DataItem> queue = new List<DataItem>();

		private List<DataItem> loading = new List<DataItem>();

		private Thread loadingThread;

		private bool stopFlag;

		private int queuedItems;

		private int loadedItems;

		private int failedItems;

		private Stopwatch stopwatch;

		public float processingTimeLimit;
	}
}

namespace JalmeVex
{
	/// <summary>
	/// Each key present is one freeze request. Freeze ignores duplicates, so one UnFreeze clears a
	/// key however often it was frozen.
	/// </summary>
	public class Freezer
	{
		/// <summary>
		/// An empty key asks whether any key is present.
		/// </summary>
		public static bool Frozen(string key = "")
		{
			if (key == "")
			{
				return Freezer.freezers.Count > 0;
			}
			return Freezer.freezers.Contains(key);
		}

		/// <summary>
		/// True when some key other than key is present: with only "menu" frozen,
		/// FrozenExcept("menu") is false and FrozenExcept("map") is true.
		/// </summary>
		public static bool FrozenExcept(string key)
		{
			if (Freezer.Frozen(key))
			{
				return Freezer.freezers.Count > 1;
			}
			return Freezer.freezers.Count > 0;
		}

		public static void Freeze(string key)
		{
			if (!Freezer.Frozen(key))
			{
				Freezer.freezers.Add(key);
			}
		}

		public static void UnFreeze(string key)
		{
			if (Freezer.Frozen(key))
			{
				Freezer.freezers.Remove(key);
			}
		}

		public static void UnFreezeAll()
		{
			Freezer.freezers.Clear();
		}

		private static List<string> freezers = new List<string>();
	}
}
