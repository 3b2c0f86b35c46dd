// Stand-in for the touch-gesture plug-in's gesture recognizer base, its states and its event.
using System.Collections.Generic;
using UnityEngine;

namespace DigitalRubyShared
{
	public enum GestureRecognizerState
	{
		Possible,
		Began,
		Executing,
		Ended,
		Failed
	}

	public delegate void GestureRecognizerStateUpdatedDelegate(GestureRecognizer gesture);

	public abstract class GestureRecognizer
	{
		// Screen density that turns thresholds in inches into pixels.
		protected const float DotsPerInch = 100f;

		public GestureRecognizerState State { get; private set; }
		public float FocusX { get; private set; }
		public float FocusY { get; private set; }
		public event GestureRecognizerStateUpdatedDelegate StateUpdated;

		protected Vector2 Focus => new Vector2(FocusX, FocusY);
		protected bool InProgress => State == GestureRecognizerState.Began || State == GestureRecognizerState.Executing;

		// Called by FingersScript each frame with the touches that the UI did not capture.
		internal abstract void Update(List<Touch> touches);

		protected void SetFocus(Vector2 focus)
		{
			FocusX = focus.x;
			FocusY = focus.y;
		}

		protected void SetState(GestureRecognizerState state)
		{
			State = state;
			if (StateUpdated != null)
				StateUpdated(this);
		}

		protected void ResetState()
		{
			State = GestureRecognizerState.Possible;
		}

		protected static bool IsUp(Touch touch)
		{
			return touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
		}

		protected static bool AllUp(List<Touch> touches)
		{
			return touches.TrueForAll(IsUp);
		}
	}
}
