using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using JalmeVex;

/*
* Main projects controller.
*
* Loads content, handles idle mode.
*/
public class MainController : MonoBehaviour, KioskApplication
{


	/*
	* References to various objects.
	*/
	public KioskApplicationController kiosk;
	public PanoramaController panoramaObject;
	public GameObject startPanel;
	public GameObject startPanelMenuContainer;
	public GameObject startPanelMenuItemPrefab;


	/*
	* Private instance variables.
	*
	* _settings: Global settings class for all maps.
	* _strings: See StringLibrary class.
	* _panoramas: List with all panoramas.
	*/
	private Settings _settings;
	private StringLibrary _strings;
	private List<Panorama> _panoramas = new List<Panorama>();


	/*
	* Idle mode variables (see StartIdle() and StopIdle()).
	*/
	private bool _idle = false;
	private Coroutine _idleCoroutine = null;


	/// <summary>
	/// Global settings class.
	/// </summary>	
	public static Settings settings;


	/*
	* Awake method, attaches the project to the Kiosk Application controller.
	*
	* Project code MUST contain some Kiosk-specific methods, which the controller can call (KioskApplication interface).
	* See MainController.Reset implementation.
	*/
	private void Awake()
	{
		Application.runInBackground = true;
		if (kiosk != null)
		{
			kiosk.Attach(this);
		}
	}


	/*
	* Here we start BootLoader method, which does all the required
	* initialization (loads strings, settings, map files, and all that stuff)
	*/
	void Start()
	{
		StartCoroutine(BootLoader());
	}


	/*
	* Update loop, check for R key to reset a project
	* (without the need to restart .exe file); it's useful even during development.
	*/
	void Update()
	{
		if (Input.GetKeyDown(KeyCode.R))
		{
			Reset();
		}
	}



	/*
	* BootLoader - loading content (settings, strings, maps).
	*/
	IEnumerator BootLoader()
	{
		// This freezer disables screen taps while loading (will enable after loading completed)
		Freezer.Freeze("Load");

		// dir contains a path to streaming assets directory
		string dir = "file://" + Application.streamingAssetsPath + "/";

		// UnityWebRequest is very straightforward method to load any data from files or URL's.
		// More info here: https://docs.unity3d.com/ScriptReference/Networking.UnityWebRequest.html 
		using (UnityWebRequest webRequest = UnityWebRequest.Get(dir + "strings.xml"))
		{
			// Begin loading of file
			yield return webRequest.SendWebRequest();

			// Check for errors
			if (webRequest.isHttpError || webRequest.isNetworkError)
			{
				Debug.LogError(webRequest.error);
				Application.Quit();
			}
			else
			{
				_strings = new StringLibrary(webRequest.downloadHandler.text, false);
				SetLanguage(StringLibrary.language);
				TextName.DefaultLibrary = _strings;
			}
		}

		// Load settings.ini from streaming assets directory (see JalmeVex.Settings class description for more)
		using (UnityWebRequest webRequest = UnityWebRequest.Get(dir + "settings.ini"))
		{
			yield return webRequest.SendWebRequest();
			if (!webRequest.isHttpError && !webRequest.isNetworkError)
			{
				_settings = new Settings(webRequest.downloadHandler.text, false);
				settings = _settings;
			}
		}

		panoramaObject.panSpeedX = _settings.Value<float>("panSpeedX");
		panoramaObject.panSpeedY = _settings.Value<float>("panSpeedY");
		panoramaObject.zoomSpeed = _settings.Value<float>("zoomSpeed");

		// Loading maps (the list of maps inside settings.ini)
		if (_settings.ContainsKey("panoramas"))
		{
			string[] panoPaths = _settings.Value<string[]>("panoramas");
			for (var i = 0; i < panoPaths.Length; i++)
			{
				kiosk.SetProgress((i + 0.5f) / panoPaths.Length);
				// Load map with images (Panorama class is described separately)
				Panorama pano = new Panorama();
				yield return pano.Load(dir + panoPaths[i]);
				string panoDir = dir + panoPaths[i].Substring(0, panoPaths[i].LastIndexOf('/') + 1);
				yield return pano.LoadImages(panoDir);
				for (int j = 0; j < pano.treasures.Length; j++)
				{
					yield return pano.treasures[j].LoadImages(panoDir);
				}
				_panoramas.Add(pano);
			}
		}

		kiosk.SetProgress(1f);
		// Unfreeze the engine (re-enables taps after loading)
		Freezer.UnFreeze("Load");

		// Initially show the start panel
		Reset();
	}


	/*
	* Resets the project to the initial state (stops all animation,
	* hides panoramas and returns to the start panel with the list of maps)
	*
	* Kiosk code: if some screensaver timeout occurred, this method will be called by Kiosk controller
	*/
	public void Reset()
	{
		// BootLoader resets when it has loaded every panorama
		if (Freezer.Frozen("Load"))
		{
			return;
		}
		// Hide the start panel which may be displayed if this method is called by Kiosk Controller
		startPanel.SetActive(false);
		HidePanorama();
		// Unfreeze the whole engine
		Freezer.UnFreezeAll();
		// Stop all unfinished tweens (like ShowTreasure animation)
		iTween.Stop();
		ShowStartPanel();
	}


	/*
	* Sets the language of all texts in project.
	*/
	public void SetLanguage(string lang)
	{
		StringLibrary.language = lang;
	}


	/*
	* Show the panorama in idle mode.
	*/
	public void StartIdle()
	{
		startPanel.SetActive(false);
		// Choose and show a random panorama
		ShowPanorama(UnityEngine.Random.Range(0, _panoramas.Count));
		// Begin smoothly rotating the panorama camera around its axis
		_idleCoroutine = StartCoroutine(panoramaObject.Idle());
	}


	/*
	* Stops idle mode (called by the Kiosk Controller when
	* there really were some taps).
	*/
	public void StopIdle()
	{
		// Check whether we are in idle mode. Naturally any non-idle call to StopIdle method 
		// should be ignored.
		if (_idleCoroutine != null)
		{
			// Stops panorama rotation, which was started in StartIdle(), applies 
			// after the screensaver has been dismissed by the user (any tap on the screen).
			StopCoroutine(_idleCoroutine);
			_idleCoroutine = null;
			// Reset the project back to the initial state.
			Reset();
		}
	}


	/// <summary>
	/// Shows the start panel.
	/// </summary>
	void ShowStartPanel()
	{
		if (startPanelMenuContainer.transform.childCount == 0)
		{
			// Adds maps to the main menu, which is initially empty (see StartPanelMenuItem class)
			for (int i = 0; i < _panoramas.Count; i++)
			{
				GameObject gameObject = Instantiate(startPanelMenuItemPrefab);
				gameObject.transform.SetParent(startPanelMenuContainer.transform);
				gameObject.transform.localScale = Vector3.one;
				gameObject.GetComponent<StartPanelMenuItem>().SetPanorama(_panoramas[i], i, _panoramas.Count, this);
			}
		}
		startPanel.SetActive(true);
	}


	/// <summary>
	/// Hides the start panel and shows the chosen panorama
	/// </summary>
	public void HideStartPanel(int panoramaIndex)
	{
		startPanel.SetActive(false);
		ShowPanorama(panoramaIndex);
	}


	/*
	* Initializes the panorama when starting
	*/
	void ShowPanorama(int panoramaIndex)
	{
		if (panoramaIndex >= _panoramas.Count)
		{
			return;
		}
		panoramaObject.gameObject.SetActive(true);
		panoramaObject.ShowPanorama(_panoramas[panoramaIndex]);
	}

	/*
	* Hides the panorama (used in Reset() and when going back to the panoramas list).
	*/
	void HidePanorama()
	{
		panoramaObject.HidePanorama();
		panoramaObject.gameObject.SetActive(false);
	}

	/*
	* Called when the user presses the home button on the panorama view.
	*/
	public void OnMenuButton()
	{
		if (Freezer.Frozen(""))
		{
			return;
		}
		HidePanorama();
		ShowStartPanel();
	}
}
