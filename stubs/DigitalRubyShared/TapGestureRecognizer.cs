// Stand-in for the touch-gesture plug-in's tap: one finger down and up without moving.
using UnityEngine;

namespace DigitalRubyShared
{
	public class TapGestureRecognizer : OneFingerGesture
	{
		public TapGestureRecognizer()
		{
			ThresholdUnits = 0.35f;
		}

		protected override void Spoil()
		{
			if (spoilt)
				return;
			spoilt = true;
			SetState(GestureRecognizerState.Failed);
		}

		protected override void OnTouch(Touch touch)
		{
			if (PastThreshold(touch) || touch.phase == TouchPhase.Canceled)
				Spoil();
			else if (touch.phase == TouchPhase.Ended)
			{
				SetFocus(touch.position);
				SetState(GestureRecognizerState.Ended);
			}
		}
	}
}
