using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeVex
{

/**************************************************************************************************
 *
 *   Class IdleCounter: counts the seconds since the last Restart and calls back at time points
 *
 *************************************************************************************************/

	public class IdleCounter : MonoBehaviour
	{
		private class TimePoint
		{
			public float time;
			public Action<float> callback;
			public bool passed;
		}

		/// <summary>
		/// The static calls act on the last counter that woke up, so a new kiosk starts fresh.
		/// </summary>
		private static IdleCounter instance;

		private readonly List<TimePoint> points = new List<TimePoint>();
		private float time;
		private bool paused;

		public static void AddTimePoint(float seconds, Action<float> callback)
		{
			if (instance != null)
				instance.points.Add(new TimePoint { time = seconds, callback = callback });
		}

		public static void Pause()
		{
			if (instance != null)
				instance.paused = true;
		}

		public static void UnPause()
		{
			if (instance != null)
				instance.paused = false;
		}

		/// <summary>
		/// Sets the count to zero, re-arms every time point and ends a pause.
		/// </summary>
		public static void Restart()
		{
			if (instance == null)
				return;
			instance.time = 0;
			instance.paused = false;
			foreach (var point in instance.points)
				point.passed = false;
		}

		private void Awake()
		{
			instance = this;
		}

		private void Update()
		{
			if (paused)
				return;
			time += Time.deltaTime;
			// A callback may restart or pause the counter; the points after it then see the new state.
			for (int i = 0; i < points.Count; i++)
			{
				if (!paused && !points[i].passed && time >= points[i].time)
				{
					points[i].passed = true;
					points[i].callback(time);
				}
			}
		}
	}
}
