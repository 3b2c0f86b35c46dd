// Stand-in for the touch-gesture plug-in's pan: one finger moved past a threshold.
using UnityEngine;

namespace DigitalRubyShared
{
	public class PanGestureRecognizer : OneFingerGesture
	{
		protected override void Spoil()
		{
			if (!spoilt && InProgress)
				SetState(GestureRecognizerState.Failed);
			spoilt = true;
		}

		protected override void OnTouch(Touch touch)
		{
			if (State == GestureRecognizerState.Possible && PastThreshold(touch))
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
	}
}
