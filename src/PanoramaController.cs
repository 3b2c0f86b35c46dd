using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DigitalRubyShared;
using JalmeVex;

public class PanoramaController : MonoBehaviour {


	public Camera mainCamera = null;
	public Material sphereMaterial;
	public Material patchMaterial;
	public float panSpeedX = 1f;
	public float panSpeedY = 1f;
	public float zoomSpeed = 1f;
	public float panoramaRadius;
	public GameObject panoramaPanel;
	public TextName panoramaPanelTitle;
	public TextName panoramaPanelHint;
	public Text panoramaPanelCounter;
	public GameObject treasureInfoPanel;
	public GameObject finishPanel;
	public RectTransform arrowHintSprite;
	public int arrowHintDelay;
	public RectTransform uiCanvas;


	List<GameObject> _treasureObjects = new List<GameObject>();
	List<GameObject> _treasureOutlineObjects = new List<GameObject>();
	Panorama _panorama = null;
	GameObject _sphereObject = null;
	List<int> _visitedTreasures = new List<int>();
	bool _arrowHintRunning = false;
	Coroutine _arrowHintCoroutine = null;
	bool _nextTreasureAfterInfoPanel = true;



	private TapGestureRecognizer _tapGesture;

	private PanGestureRecognizer _panGesture;

	private ScaleGestureRecognizer _zoomGesture;
	Vector2 _gesturePrevPos;

	void Awake()
	{
		// setup the tap gesture
		_tapGesture = new TapGestureRecognizer();
		_tapGesture.ThresholdUnits = 0.1f;
		_tapGesture.StateUpdated += TapGesture_StateUpdated;
		FingersScript.Instance.AddGesture(_tapGesture);

		// setup the pan gesture
		_panGesture = new PanGestureRecognizer();
		_panGesture.ThresholdUnits = 0.1f;
		_panGesture.StateUpdated += PanGesture_StateUpdated;
		FingersScript.Instance.AddGesture(_panGesture);

		// setup the scale/zoom gesture
		_zoomGesture = new ScaleGestureRecognizer();
		_zoomGesture.StateUpdated += ZoomGesture_StateUpdated;
		FingersScript.Instance.AddGesture(_zoomGesture);
	}

	void Update()
	{
		if (!treasureInfoPanel.activeInHierarchy && !finishPanel.activeInHierarchy && !Freezer.Frozen(""))
		{
			mainCamera.fieldOfView = Mathf.Clamp(mainCamera.fieldOfView - 2 * Input.mouseScrollDelta.y, _panorama.minFov, _panorama.maxFov);
		}
	}

	public void ShowPanorama(Panorama panorama)
	{
		HidePanorama();
		_panorama = panorama;
		if (_sphereObject == null)
		{
			// Create the big textured globe 
			_sphereObject = PanoramaUtils.CreatePanoramaPatch(Vector3.zero, panoramaRadius, new Vector2(Mathf.PI, 0f), new Vector2(2f * Mathf.PI, Mathf.PI));
			_sphereObject.name = "Panorama Sphere";
			_sphereObject.GetComponent<MeshRenderer>().material = Instantiate(sphereMaterial);
			_sphereObject.SetActive(true);
			_sphereObject.transform.SetParent(transform, true);
			_sphereObject.transform.localScale = Vector3.one;
			_sphereObject.transform.localPosition = mainCamera.transform.localPosition;
		}
		// Set applicable image to the globe 
		_sphereObject.GetComponent<MeshRenderer>().material.mainTexture = _panorama.imageTexture;
		for (int i = 0; i < _panorama.treasures.Length; i++)
		{
			// Calculations for proper texture placement on the sphere
			Vector2 patchPos = new Vector2(2f * Mathf.PI * _panorama.treasures[i].uvPos.x, -Mathf.PI * _panorama.treasures[i].uvPos.y + Mathf.PI / 2f);
			Vector2 patchSize = new Vector2(2f * Mathf.PI * _panorama.treasures[i].uvSize.x, Mathf.PI * _panorama.treasures[i].uvSize.y);
			// Create the `treasure` patch (initially invisible; its collider and texture alpha
			// allow clicking only on non-transparent texture pixels)
			GameObject patch = PanoramaUtils.CreatePanoramaPatch(Vector3.zero, 0.99f * panoramaRadius, patchPos, patchSize);
			patch.name = "Panorama Patch - " + i;
			patch.GetComponent<MeshRenderer>().material = Instantiate(patchMaterial);
			patch.GetComponent<MeshRenderer>().material.renderQueue = 3200;
			patch.GetComponent<MeshRenderer>().material.mainTexture = _panorama.treasures[i].patchTexture;
			patch.GetComponent<MeshRenderer>().enabled = false;
			patch.SetActive(true);
			patch.transform.SetParent(transform, true);
			patch.transform.localScale = Vector3.one;
			patch.transform.localPosition = mainCamera.transform.localPosition;
			_treasureObjects.Add(patch);

			// Create the `treasure outline` patch (the texture which shows up when the treasure is found)
			Vector2 outPatchPos = new Vector2(2f * Mathf.PI * _panorama.treasures[i].uvPos.x, -Mathf.PI * _panorama.treasures[i].uvPos.y + Mathf.PI / 2f);
			Vector2 outPatchSize = new Vector2(2f * Mathf.PI * _panorama.treasures[i].uvSizeOutline.x, Mathf.PI * _panorama.treasures[i].uvSizeOutline.y);
			GameObject outPatch = PanoramaUtils.CreatePanoramaPatch(Vector3.zero, 0.99f * panoramaRadius, outPatchPos, outPatchSize);
			outPatch.name = "Panorama Outline Patch - " + i;
			outPatch.GetComponent<MeshRenderer>().material = Instantiate(patchMaterial);
			outPatch.GetComponent<MeshRenderer>().material.renderQueue = 3100;
			outPatch.GetComponent<MeshRenderer>().material.mainTexture = _panorama.treasures[i].outlineTexture;
			outPatch.GetComponent<MeshRenderer>().enabled = false;
			outPatch.SetActive(true);
			outPatch.transform.SetParent(transform, true);
			outPatch.transform.localScale = Vector3.one;
			outPatch.transform.localPosition = mainCamera.transform.localPosition;
			_treasureOutlineObjects.Add(outPatch);
		}
		// Initial panel and camera state
		panoramaPanel.SetActive(true);
		panoramaPanelTitle.SetLibrary(panorama.strings);
		mainCamera.transform.eulerAngles = Vector3.zero;
		mainCamera.fieldOfView = _panorama.maxFov;
		// Choose the first `treasure`
		SetNextTreasure();
	}

	public void HidePanorama()
	{
		for (int i = 0; i < _treasureObjects.Count; i++)
		{
			Destroy(_treasureObjects[i]);
		}
		_treasureObjects.Clear();
		for (int i = 0; i < _treasureOutlineObjects.Count; i++)
		{
			Destroy(_treasureOutlineObjects[i]);
		}
		_treasureOutlineObjects.Clear();
		_visitedTreasures.Clear();
		finishPanel.SetActive(false);
		treasureInfoPanel.SetActive(false);
		panoramaPanel.SetActive(false);
	}

	private void SetNextTreasure()
	{
		_arrowHintRunning = false;
		_sphereObject.GetComponent<MeshRenderer>().material.color = new Color(1f, 1f, 1f);
		panoramaPanelHint.gameObject.SetActive(false);
		if (_visitedTreasures.Count >= _panorama.treasures.Length)
		{
			// All `treasures` have been found, show the finish panel
			ShowFinishPanel();
			return;
		}
		// Choose a random treasure
		int treasureId;
		do
		{
			treasureId = UnityEngine.Random.Range(0, _panorama.treasures.Length);

		} while (_visitedTreasures.Contains(treasureId));
		_visitedTreasures.Add(treasureId);

		// Show the hint with arrow
		panoramaPanelHint.gameObject.SetActive(true);
		treasureId = _visitedTreasures[_visitedTreasures.Count - 1];
		panoramaPanelHint.SetLibrary(_panorama.treasures[treasureId].strings);
		panoramaPanelCounter.gameObject.SetActive(true);
		panoramaPanelCounter.text = (_visitedTreasures.Count - 1) + "/" + _panorama.treasures.Length;
		if (_arrowHintCoroutine != null)
		{
			StopCoroutine(_arrowHintCoroutine);
		}
		_arrowHintCoroutine = StartCoroutine(ShowHint());
	}

	// Nice and flashy `treasure` appearance, the surrounding panorama dims within 3 seconds. 
	IEnumerator ShowTreasure(int treasureId)
	{
		_arrowHintRunning = false;
		Freezer.Freeze("treasure");
		_treasureOutlineObjects[treasureId].GetComponent<MeshRenderer>().enabled = true;
		_treasureObjects[treasureId].GetComponent<MeshRenderer>().enabled = true;
		_treasureObjects[treasureId].GetComponent<MeshRenderer>().material.color = new Color(1f, 1f, 1f, 1f);
		_treasureOutlineObjects[treasureId].GetComponent<MeshRenderer>().material.color = new Color(1f, 1f, 1f, 0f);
		iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", 1, "time", 3f,
			"onupdatetarget", gameObject,
			"onupdate", (Action<object>)((object newVal) =>
			{
				var val = (float)newVal;
				float c = 0.8f + 0.2f * Mathf.Sin(8f * Mathf.PI * val);
				Color outlinesColor = _panorama.outlinesColor;
				_treasureOutlineObjects[treasureId].GetComponent<MeshRenderer>().material.color = new Color(c * outlinesColor.r, c * outlinesColor.g, c * outlinesColor.b, outlinesColor.a * Mathf.Clamp(4f * val, 0f, 1f));
				float g = 1f - Mathf.Clamp(3f * val, 0f, 0.8f);
				_sphereObject.GetComponent<MeshRenderer>().material.color = new Color(g, g, g);
			})
		));
		yield return new WaitForSecondsRealtime(3.3f);
		Freezer.UnFreeze("treasure");
		ShowTreasureInfoPanel(treasureId, true);
	}

	// Pulsing arrow hint pointing at the current `treasure`, shown after a delay
	IEnumerator ShowHint()
	{
		_arrowHintRunning = true;
		arrowHintSprite.gameObject.SetActive(false);
		for (int i = 0; i < (20 * arrowHintDelay); i++)
		{
			if (!_arrowHintRunning)
			{
				break;
			}
			yield return new WaitForSeconds(0.05f);
		}
		int treasureId = _visitedTreasures[_visitedTreasures.Count - 1];
		Vector3 sphericalPos = new Vector3(2f * Mathf.PI * _panorama.treasures[treasureId].uvPos.x, -Mathf.PI * _panorama.treasures[treasureId].uvPos.y + Mathf.PI / 2f, 1f);
		Vector3 affinePos = PanoramaUtils.SphericalToAffine(sphericalPos);
		Vector2 uiOffset = new Vector2(uiCanvas.sizeDelta.x / 2f, uiCanvas.sizeDelta.y / 2f);
		float t = 0;
		while (_arrowHintRunning)
		{
			Vector3 uiCanvasPos = mainCamera.WorldToViewportPoint(affinePos);
			Vector2 uiSpherePos = new Vector2(uiCanvasPos.x * uiCanvas.sizeDelta.x, uiCanvasPos.y * uiCanvas.sizeDelta.y);
			arrowHintSprite.localPosition = uiSpherePos - uiOffset;
			if ((uiCanvasPos.x >= 0 && uiCanvasPos.x <= 1
				&& uiCanvasPos.y >= 0 && uiCanvasPos.y <= 1
				&& uiCanvasPos.z > 0))
			{
				arrowHintSprite.gameObject.SetActive(true);
			}
			else
			{
				arrowHintSprite.gameObject.SetActive(false);
			}
			float s = 1f + 0.1f * Mathf.Sin(t);
			arrowHintSprite.localScale = new Vector3(s, s, s);
			t += Mathf.PI / 10f;
			yield return new WaitForSecondsRealtime(0.03f);
		}
		arrowHintSprite.gameObject.SetActive(false);
		_arrowHintRunning = false;
	}

	private void ShowTreasureInfoPanel(int treasureId, bool nextTreasure)
	{
		TextName[] texts = treasureInfoPanel.GetComponentsInChildren<TextName>();
		for (int i = 0; i < texts.Length; i++)
		{
			texts[i].SetLibrary(_panorama.treasures[treasureId].strings);
		}

		treasureInfoPanel.GetComponentInChildren<RawImage>().texture = _panorama.treasures[treasureId].imageTexture;
		if (treasureInfoPanel.GetComponentInChildren<RawImage>().texture == null)
		{
			treasureInfoPanel.GetComponentInChildren<RawImage>().texture = _panorama.treasures[treasureId].patchTexture;
		}
		treasureInfoPanel.GetComponentInChildren<AspectRatioFitter>().aspectRatio =
				(float)treasureInfoPanel.GetComponentInChildren<RawImage>().texture.width /
				(float)treasureInfoPanel.GetComponentInChildren<RawImage>().texture.height;
		treasureInfoPanel.SetActive(true);
		_nextTreasureAfterInfoPanel = nextTreasure;
	}

	public void HideTreasureInfoPanel()
	{
		treasureInfoPanel.SetActive(false);
		if (_nextTreasureAfterInfoPanel)
		{
			SetNextTreasure();
		}
	}

	private void ShowFinishPanel()
	{
		finishPanel.SetActive(true);
		finishPanel.transform.Find("PanoDescriptionText").GetComponent<TextName>().SetLibrary(_panorama.strings);
	}

	public IEnumerator Idle()
	{
		panoramaPanelHint.gameObject.SetActive(false);
		panoramaPanelCounter.gameObject.SetActive(false);
		while (true)
		{
			yield return new WaitForSecondsRealtime(0.03f);
			mainCamera.transform.Rotate(Vector3.up, 0.2f);
		}
	}

	#region Gestures related methods
	private void TapGesture_StateUpdated(GestureRecognizer gesture)
	{
		if (Freezer.Frozen("") || !gameObject.activeInHierarchy)
		{
			return;
		}
		if (gesture.State == GestureRecognizerState.Ended)
		{
			Ray ray = mainCamera.ScreenPointToRay(new Vector3(gesture.FocusX, gesture.FocusY, 0));
			int treasureId = _visitedTreasures[_visitedTreasures.Count - 1];
			for (int hitId = 0; hitId < _treasureObjects.Count; hitId++)
			{
				if (_treasureObjects[hitId].GetComponent<MeshCollider>().Raycast(ray, out RaycastHit hit, mainCamera.farClipPlane))
				{
					if (_panorama.treasures[hitId].patchTexture != null && _panorama.treasures[hitId].patchTexture.GetPixel(
						(int)(hit.textureCoord.x * (_panorama.treasures[hitId].patchTexture.width - 1)),
						(int)(hit.textureCoord.y * (_panorama.treasures[hitId].patchTexture.height - 1))
						).a > 0.1f)
					{
						// Got a non-transparent `treasure` texture pixel under the click ray
						if (hitId == treasureId)
						{
							// The `treasure` currently searched for, flash it and show its texts
							StartCoroutine(ShowTreasure(hitId));
						}
						else
						{
							// Texts about an already found `treasure`
							if (_treasureObjects[hitId].GetComponent<MeshRenderer>().enabled == true)
							{
								ShowTreasureInfoPanel(hitId, false);
							}
						}
					}
				}
			}
		}
	}

	private void PanGesture_StateUpdated(GestureRecognizer gesture)
	{
		if (Freezer.Frozen("") || !gameObject.activeInHierarchy)
		{
			return;
		}
		if (gesture.State == GestureRecognizerState.Began)
		{
			_gesturePrevPos = new Vector2(gesture.FocusX, gesture.FocusY);
		}
		if (gesture.State == GestureRecognizerState.Executing)
		{
			var newPos = new Vector2(gesture.FocusX, gesture.FocusY);
			var delta = newPos - _gesturePrevPos;
			// the camera now could have any possible fov value, so we must decrease sensitivity for smaller fov values by applying coefficient (see below)
			mainCamera.transform.Rotate(Vector3.up, -delta.x * panSpeedX / 10f * (mainCamera.fieldOfView / 70f), Space.World);
			mainCamera.transform.Rotate(Vector3.right, delta.y * panSpeedY / 10f * (mainCamera.fieldOfView / 70f), Space.Self);
			_gesturePrevPos = new Vector2(gesture.FocusX, gesture.FocusY);
		}
	}

	private void ZoomGesture_StateUpdated(GestureRecognizer gesture)
	{
		if (Freezer.Frozen("") || !gameObject.activeInHierarchy)
		{
			return;
		}
		if (gesture.State == GestureRecognizerState.Executing)
		{
			mainCamera.fieldOfView = Mathf.Clamp(mainCamera.fieldOfView / (1 + (_zoomGesture.ScaleMultiplier - 1) * zoomSpeed), _panorama.minFov, _panorama.maxFov);
		}
	}
	#endregion
}
