/*
 * Kiosk shell that loads kiosk.ini from StreamingAssets in a coroutine, then sets up idle time
 * points, a NetworkClient to the launcher process, and one button per configured language.
 * Launcher messages arrive through a network event, are queued under a lock, and Update handles
 * one per frame. Attached KioskApplication instances receive language changes, resets and idle
 * start/stop calls from here. Until SetProgress has been given a value that reaches 1.0, Update
 * reports PROGRESS to the launcher about once a second; after that, LOADED is sent and the idle
 * counter runs.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using JalmeVex;
using DigitalRubyShared;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using System.IO;
using System.Collections.Concurrent;
using System.Linq;
using System.Globalization;

/// <summary>
/// Holds a language code and its status, which is one of the three constants below.
/// </summary>
public class KioskLanguage
{
	public const string DISABLED = "disabled";
	public const string INACTIVE = "inactive";
	public const string ACTIVE = "active";

	public string name = null;
	public string status = INACTIVE;
}

public class KioskApplicationController : MonoBehaviour
{	
	public JalmeVex.Settings settings;
	
	GameObject errorMessage;
	GameObject progressMessage;

	GameObject languagePanel;
	GameObject languageInactive;
	GameObject languageActive;
	GameObject languageDisabled;
	GameObject homeButton;

	Queue<MessageEventArgs> messages = new Queue<MessageEventArgs>();
	List<KioskLanguage> languages = new List<KioskLanguage>();
	List<KioskApplication> apps = new List<KioskApplication>();
	NetworkClient network = null;

	/// <summary>
	/// Set by Hide and cleared by Show, so other code can tell the kiosk window is minimized.
	/// </summary>
	public static bool minimized = false;
	double timeSinceLastProgressReport = 0;
	bool loaded = false;
	bool initialized = false;
	/// <summary>
	/// Last value given to SetProgress; Update reports it and 1.0 or more completes loading.
	/// </summary>
	double progress = 0.0f;

	string language = null;

	public void Attach(KioskApplication app)
	{
		apps.Add(app);
	}

	/// <summary>
	/// Adds IdleCounter and UnityWindows when absent because later code calls
	/// GetComponent&lt;UnityWindows&gt;() and the static IdleCounter methods.
	/// </summary>
	void Awake()
    {
		if (!gameObject.GetComponent<IdleCounter>())
			gameObject.AddComponent<JalmeVex.IdleCounter>();
		if (!gameObject.GetComponent<UnityWindows>())
			gameObject.AddComponent<UnityWindows>();
		// Keeps the player updating while minimized, so queued launcher messages such as SHOW are
		// still processed.
		Application.runInBackground = true;

        errorMessage = transform.Find("Errors").gameObject;
        errorMessage.SetActive(false);

        languagePanel = transform.Find("Languages").gameObject;
        languageActive = languagePanel.transform.Find("Active").gameObject;
        languageInactive = languagePanel.transform.Find("Inactive").gameObject;
        languageDisabled = languagePanel.transform.Find("Disabled").gameObject;

		languageActive.SetActive(false);
		languageInactive.SetActive(false);
		languageDisabled.SetActive(false);

		homeButton = transform.Find("Home").gameObject;
		homeButton.GetComponent<Button>().onClick.AddListener(Home);

        progressMessage = transform.Find("Progress").gameObject;

		// Settings, network and languages exist only after this coroutine finishes; until then
		// network is null and Update shows the DISCONNECTED error.
		StartCoroutine("LoadIni");
    }

	IEnumerator LoadIni()
	{
		string uri = "file://"+System.IO.Path.Combine(Application.streamingAssetsPath, "kiosk.ini");
		
		using (UnityWebRequest webRequest = UnityWebRequest.Get(uri))
		{
			Debug.Log("Loading "+uri);

			// On a network error the coroutine stops here, so idle, network and languages are
			// never set up.
			yield return webRequest.SendWebRequest();
			if (webRequest.isNetworkError)
			{
				Debug.LogError("Ini file error: "+uri);
				yield break;
			}

			var iniContent = webRequest.downloadHandler.text;
			settings = new JalmeVex.Settings(iniContent, false);
			Debug.Log("Kiosk.ini loaded");

			if (settings.ContainsKey("hide_launcher") && settings.Value<bool>("hide_launcher"))
				homeButton.SetActive(false);

			SetupIdleBehavior();
			Debug.Log("Idle behaviour initialized");
			SetupNetwork();
			Debug.Log("Network initialized");
			SetupLanguages();
			Debug.Log("Languages initialized");
		}
	}

	void Start()
	{
		if (FingersScript.HasInstance)
		{
			// Any object with a Button component yields true; every other object yields null.
			FingersScript.Instance.CaptureGestureHandler = (GameObject obj) =>
			{
				Button button = obj.GetComponent<Button>();
				if (button != null)
					return true;
				return null;
			};
		}
	}

	void SetupIdleBehavior()
	{
		// A time point of zero or less is not registered; "idle" starts the apps' idle mode and
		// "suspend" goes Home.
		float idleTimePoint = settings.Value<float>("idle");
		if (idleTimePoint > 0)
			IdleCounter.AddTimePoint(idleTimePoint, delegate (float time) { StartIdle(); });
		idleTimePoint = settings.Value<float>("suspend");
		if (idleTimePoint > 0)
			IdleCounter.AddTimePoint(idleTimePoint, delegate (float time) { Home(); });
		// Stays paused until OnLoaded unpauses it, so no idle action fires during loading.
		IdleCounter.Pause();
	}
	
	void SetupNetwork()
	{
		network = new JalmeVex.NetworkClient(settings.Value<string>("process"));
		
		network.Start();
		network.MessageEvent += Network_MessageEvent;
		network.ConnectEvent += Network_ConnectEvent;
		network.DisconnectEvent += Network_DisconnectEvent;
		network.DebugEvent += Network_DebugEvent;
	}

	void Network_DebugEvent(object sender, JalmeVex.MessageEventArgs e)
	{
	}

	void Network_DisconnectEvent(object sender, EventArgs e)
	{
		Debug.Log("Disconnected");
	}

	void Network_ConnectEvent(object sender, EventArgs e)
	{
		NetworkClient client = sender as NetworkClient;
		Debug.Log("Connected");
		// A connection made after loading finished gets LOADED again, since OnLoaded's own send
		// may have happened while disconnected.
		if (client.connected && loaded)
			client.Send("LOADED");
	}

	void Network_MessageEvent(object sender, JalmeVex.MessageEventArgs e)
	{
		// Only enqueues, under the lock that Update also takes; the handling, which touches Unity
		// objects, happens later in Update.
		lock (messages)
		{
			messages.Enqueue(e);
		}
	}

	void ProcessNetworkMessage(MessageEventArgs e)
	{
		switch (e.command)
		{
			case "LANGUAGE":
			{
				SetLanguage(e.value);
				break;
			}

			case "SHOW":
			{
				Show();
				break;
			}

			case "HIDE":
			{
				Hide();
				break;
			}

			case "CLOSE":
			{
				Application.Quit();
				break;
			}
		}
	}


	void ReportProgress(double progress)
	{
		// InvariantCulture keeps a '.' decimal separator on any locale, e.g. 0.5 is sent as
		// "PROGRESS;0.5".
		network?.Send("PROGRESS;"+progress.ToString(CultureInfo.InvariantCulture));
		// The loaded flag limits OnLoaded to one call, even though Update keeps calling this until
		// loaded is set.
		if (progress >= 1.0 && !loaded)
			OnLoaded();
	}

	void OnLoaded()
	{
		IdleCounter.UnPause();
		Debug.Log("Data loaded");
		network?.Send("LOADED");
		progressMessage.SetActive(false);
        loaded = true;
	}

	void ReportLanguage(string lang)
	{
		network?.Send("LANGUAGE;"+lang);
	}

	void SetLanguage(string lang, bool reportToLauncher=false)
	{
		// Stays empty when lang matches no enabled language; then all enabled languages become
		// inactive and no app is told.
		var active = "";
                foreach(var language in languages)
                {
                    // Disabled languages keep their status and their greyed style from
                    // SetupLanguages.
                    if(language.status != KioskLanguage.DISABLED)
                    {
                        if (language.name == lang)
                        {
                            language.status = KioskLanguage.ACTIVE;
                            active = lang;
                        }
                        else
                        {
                            language.status = KioskLanguage.INACTIVE;
                        }
                    }
                }
                UpdateLanguagePanel();

        if (active.Length > 0)
        {
			apps.ForEach(app => { app.SetLanguage(lang); });
        }

		if (reportToLauncher)
			ReportLanguage(lang);
	}

	void SetupLanguages()
	{
		// Each installed language becomes a clone of the Inactive template, named with its code so
		// UpdateLanguagePanel can find it again by name.
		var installedLanguages = new List<string>(settings.Value<string[]>("languages"));
		var disabledLanguages = settings.ContainsKey("disabled_languages") ? new List<string>(settings.Value<string[]>("disabled_languages")) : new List<string>();

		string primaryLanguage = settings.Value<string>("language");

		// Setup Language panels in Kiosk
		var disabledLanguageSprite = languageDisabled.GetComponentInChildren<Image>().sprite;
		var disabledLanguageTextColor = languageDisabled.GetComponentInChildren<Text>().color;

		languages = new List<KioskLanguage>();

		foreach (string lang in installedLanguages)
		{
			GameObject languageButton = GameObject.Instantiate(languageInactive);
			KioskLanguage language = new KioskLanguage {name = lang};
			languages.Add(language);

			if (disabledLanguages.IndexOf(lang) >= 0)
			{
				language.status = KioskLanguage.DISABLED;
				languageButton.GetComponentInChildren<Image>().sprite = disabledLanguageSprite;
				languageButton.GetComponentInChildren<Text>().color = disabledLanguageTextColor;
				languageButton.GetComponentInChildren<Button>().enabled = false;
			}
			else
			{
				// With an empty "language" setting, the first language that is not disabled
				// becomes primary.
				if (primaryLanguage.Length == 0)
					primaryLanguage = lang;

				languageButton.GetComponentInChildren<Button>().onClick.AddListener(delegate () { SetLanguage(lang, true); });
			}

			languageButton.transform.SetParent(languagePanel.transform, false);
			languageButton.name = lang;
			languageButton.GetComponentInChildren<Text>().text = lang.ToUpper();
			languageButton.SetActive(true);
		}

		// Not reported to the launcher, since reportToLauncher is false; only button clicks
		// report.
		SetLanguage(primaryLanguage);
	}

	void UpdateLanguagePanel()
	{
		// Fewer than two languages hides the panel; it is not activated again here.
		if (languages.Count < 2)
		{
			languagePanel.SetActive(false);
		}

		var inactiveSprite = languageInactive.GetComponentInChildren<Image>().sprite;
		var inactiveTextColor = languageInactive.GetComponentInChildren<Text>().color;
		var activeSprite = languageActive.GetComponentInChildren<Image>().sprite;
		var activeTextColor = languageActive.GetComponentInChildren<Text>().color;

		foreach (var l in languages)
		{
            GameObject lang = languagePanel.transform.Find(l.name).gameObject;
            if (l.status == KioskLanguage.ACTIVE)
			{
				lang.GetComponentInChildren<Image>().sprite = activeSprite;
				lang.GetComponentInChildren<Text>().color = activeTextColor;
			}
			else if (l.status == KioskLanguage.INACTIVE)
			{
				lang.GetComponentInChildren<Image>().sprite = inactiveSprite;
				lang.GetComponentInChildren<Text>().color = inactiveTextColor;
			}
		}
	}

	void Hide()
	{
		Debug.Log("Received HIDE signal");

		minimized = true;

		// Reset application to default state

		apps.ForEach(app => { app.Reset(); });
		
		// BreakIdle restarts the counter and stops app idle modes; the Pause afterwards keeps it
		// stopped while minimized, until Show restarts it.
		GetComponent<UnityWindows>().Minimize();
		BreakIdle();
		IdleCounter.Pause();
	}

	void Show()
	{
		Debug.Log("Received SHOW signal");

		minimized = false;

		// Reset application to default state
		apps.ForEach(app => { app.Reset(); });

		GetComponent<UnityWindows>().Show();
		IdleCounter.Restart();
	}

	void StartIdle()
	{
		apps.ForEach(app => { app.StartIdle(); });
	}

	void BreakIdle()
	{
		IdleCounter.Restart();
		apps.ForEach(app => { app.StopIdle(); });
	}

     void Update()
     {
	   // Watch for touch or keyboard events and stop idle state
	   if (Input.touchCount > 0 || Input.anyKeyDown)
	   {
		 // Any touch or key press restarts the idle counter and takes the apps out of idle mode.
		 BreakIdle();
	   }

	   // Process network messages
	   JalmeVex.MessageEventArgs msg = null;
	   // At most one message is taken per frame; a burst is worked through over the following
	   // frames.
	   lock (messages)
	   {
		 if (messages.Count > 0)
		   msg = messages.Dequeue();
	   }
	   if (msg != null)
	   {
		 ProcessNetworkMessage(msg);
	   }

	   // Mark network as initialized if it is connected
	   if (!initialized && network != null && network.connected)
	   {
		 initialized = true;
		 network.Send("INITIALIZED");
	   }

	   // Show an error while the network is not connected
	   if (network == null || !network.connected)
	   {
		 Error("DISCONNECTED");
	   }
	   else
		   Error("");

	   // Report loading progress until loaded is set
	   if (!loaded)
	   {
		 timeSinceLastProgressReport += Time.deltaTime;
		 // At 60 fps this is about every 61 frames, after which the timer goes back to zero.
		 if (timeSinceLastProgressReport > 1)
		 {
		   ReportProgress(progress);
		   timeSinceLastProgressReport = 0;
		 }
	   }
     }

	void Home()
	{
		if (network != null && network.connected)
		{
			network.Send("SHOW");
			// Only an "inmemory" key that is present and false quits; otherwise the kiosk hides
			// and stays loaded for the next SHOW.
			if (settings.ContainsKey("inmemory") && !settings.Value<bool>("inmemory"))
				Application.Quit();
			else
				Hide();
		}
	}

	void OnApplicationQuit()
	{
		if (network != null )
		{
			network.Stop();
		}
	}

	public void Error(string message)
	{
		// An empty message hides the error panel, and any other text is shown in its Text child.
		if (message == "")
        {
			errorMessage.SetActive(false);
        }
        else
        {
            var t = errorMessage.transform.Find("Text");
            t.GetComponent<Text>().text = message;
            errorMessage.SetActive(true);
        }
	}

	public void SetProgress(float progress)
    {
		this.progress = progress;
		
		if(progressMessage != null)
        {
			if (progress > 0)
            {
				var t = progressMessage.transform.Find("Text");
				// For example 0.456 becomes 45.6, rounds to 46 and shows "46%".
				t.GetComponent<Text>().text = ((int)Math.Round(progress*100))+"%";
			}
				
            // The panel stays hidden for zero progress and after loading.
            progressMessage.SetActive(progress > 0 && !loaded);
        }
            
    }

}
