// Stand-in for the touch-gesture plug-in's tap: one finger down and up without moving.
using System.Collections.Generic;
using UnityEngine;

namespace DigitalRubyShared
{
	public class TapGestureRecognizer : GestureRecognizer
	{
		public float ThresholdUnits = 0.35f;

		int fingerId = -1;
		Vector2 start;
		// Set when a second finger or a move spoilt the tap; cleared when every finger is up.
		bool spoilt;

		internal override void Update(List<Touch> touches)
		{
			if (touches.Count == 0)
				return;
			if (touches.Count > 1)
				Fail();
			else if (!spoilt)
			{
				Touch touch = touches[0];
				if (touch.fingerId != fingerId)
				{
					fingerId = touch.fingerId;
					start = touch.position;
					ResetState();
				}
				if ((touch.position - start).magnitude > ThresholdUnits * DotsPerInch || touch.phase == TouchPhase.Canceled)
					Fail();
				else if (touch.phase == TouchPhase.Ended)
				{
					SetFocus(touch.position);
					SetState(GestureRecognizerState.Ended);
				}
			}
			if (AllUp(touches))
			{
				spoilt = false;
				fingerId = -1;
			}
		}

		void Fail()
		{
			if (spoilt)
				return;
			spoilt = true;
			SetState(GestureRecognizerState.Failed);
		}
	}
}
