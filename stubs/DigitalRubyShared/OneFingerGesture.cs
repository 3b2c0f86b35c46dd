// Stand-in for the touch-gesture plug-in's one-finger gestures: follows one finger from where it went down.
using System.Collections.Generic;
using UnityEngine;

namespace DigitalRubyShared
{
	public abstract class OneFingerGesture : GestureRecognizer
	{
		public float ThresholdUnits = 0.2f;

		int fingerId = -1;
		protected Vector2 start;
		// Set when the gesture was spoilt (e.g. by a second finger); cleared when every finger is up.
		protected bool spoilt;

		protected bool PastThreshold(Touch touch) => (touch.position - start).magnitude > ThresholdUnits * DotsPerInch;

		protected abstract void OnTouch(Touch touch);
		// A second finger, or what else ends the gesture early.
		protected abstract void Spoil();

		internal override void Update(List<Touch> touches)
		{
			if (touches.Count == 0)
				return;
			if (touches.Count > 1)
				Spoil();
			else if (!spoilt)
			{
				Touch touch = touches[0];
				if (touch.fingerId != fingerId)
				{
					fingerId = touch.fingerId;
					start = touch.position;
					ResetState();
				}
				OnTouch(touch);
			}
			if (AllUp(touches))
			{
				spoilt = false;
				fingerId = -1;
			}
		}
	}
}
