// Stand-in for the touch-gesture plug-in's scale: a two-finger pinch.
using System.Collections.Generic;
using UnityEngine;

namespace DigitalRubyShared
{
	public class ScaleGestureRecognizer : GestureRecognizer
	{
		float distance;

		// Distance between the fingers now over the distance at the last update.
		public float ScaleMultiplier { get; private set; } = 1f;

		internal override void Update(List<Touch> touches)
		{
			if (touches.Count < 2)
			{
				if (InProgress)
					SetState(GestureRecognizerState.Ended);
				return;
			}
			Vector2 a = touches[0].position;
			Vector2 b = touches[1].position;
			float newDistance = (a - b).magnitude;
			SetFocus((a + b) / 2f);
			if (!InProgress)
			{
				distance = newDistance;
				ScaleMultiplier = 1f;
				SetState(GestureRecognizerState.Began);
			}
			else if (newDistance != distance && distance > 0f)
			{
				ScaleMultiplier = newDistance / distance;
				distance = newDistance;
				SetState(GestureRecognizerState.Executing);
			}
			if (IsUp(touches[0]) || IsUp(touches[1]))
				SetState(GestureRecognizerState.Ended);
		}
	}
}
