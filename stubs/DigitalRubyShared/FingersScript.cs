// Stand-in for the touch-gesture plug-in's FingersScript: feeds the screen's touches to the gestures.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DigitalRubyShared
{
	public class FingersScript : MonoBehaviour
	{
		static FingersScript instance;

		readonly List<GestureRecognizer> gestures = new List<GestureRecognizer>();
		readonly HashSet<int> capturedFingers = new HashSet<int>();
		readonly List<Touch> touches = new List<Touch>();

		// Asked for each UI object under a new touch: true gives the touch to the UI.
		public Func<GameObject, bool?> CaptureGestureHandler;

		public static FingersScript Instance
		{
			get
			{
				if (instance == null)
					instance = new GameObject("FingersScript").AddComponent<FingersScript>();
				return instance;
			}
		}

		public static bool HasInstance => instance != null;

		public void AddGesture(GestureRecognizer gesture)
		{
			if (!gestures.Contains(gesture))
				gestures.Add(gesture);
		}

		void Update()
		{
			touches.Clear();
			for (int i = 0; i < Input.touchCount; i++)
			{
				Touch touch = Input.GetTouch(i);
				if (touch.phase == TouchPhase.Began && CapturedByUI(touch.position))
					capturedFingers.Add(touch.fingerId);
				if (!capturedFingers.Contains(touch.fingerId))
					touches.Add(touch);
				else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
					capturedFingers.Remove(touch.fingerId);
			}
			foreach (GestureRecognizer gesture in gestures.ToArray())
				gesture.Update(touches);
		}

		bool CapturedByUI(Vector2 position)
		{
			if (CaptureGestureHandler == null)
				return false;
			foreach (RectTransform rect in FindObjectsOfType<RectTransform>())
			{
				if (rect.gameObject.activeInHierarchy && RectTransformUtility.RectangleContainsScreenPoint(rect, position)
					&& CaptureGestureHandler(rect.gameObject) == true)
					return true;
			}
			return false;
		}
	}
}
