// Stand-in for the touch-gesture plug-in's pan: one finger moved past a threshold.
using System.Collections.Generic;
using UnityEngine;

namespace DigitalRubyShared
{
	public class PanGestureRecognizer : GestureRecognizer
	{
		public float ThresholdUnits = 0.2f;

		int fingerId = -1;
		Vector2 start;
		// Set when a second finger came down; cleared when every finger is up.
		bool spoilt;

		internal override void Update(List<Touch> touches)
		{
			if (touches.Count == 0)
				return;
			if (touches.Count > 1)
			{
				if (!spoilt && InProgress)
					SetState(GestureRecognizerState.Failed);
				spoilt = true;
			}
			else if (!spoilt)
			{
				Touch touch = touches[0];
				if (touch.fingerId != fingerId)
				{
					fingerId = touch.fingerId;
					start = touch.position;
					ResetState();
				}
				if (State == GestureRecognizerState.Possible && (touch.position - start).magnitude > ThresholdUnits * DotsPerInch)
				{
					SetFocus(touch.position);
					SetState(GestureRecognizerState.Began);
				}
				else if (InProgress && (touch.position - Focus).magnitude > 0f)
				{
					SetFocus(touch.position);
					SetState(GestureRecognizerState.Executing);
				}
				if (InProgress && IsUp(touch))
					SetState(GestureRecognizerState.Ended);
			}
			if (AllUp(touches))
			{
				spoilt = false;
				fingerId = -1;
			}
		}
	}
}
