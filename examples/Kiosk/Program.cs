// The start of the kiosk: stands in for the engine's scene, builds it and runs the player.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lays out every UI object through the helpers below, each at a local position and size in pixels
/// relative to its parent, then hands the pieces to the controllers through their fields.
/// </summary>
public static class KioskScene
{
	/// <summary>
	/// Builds the scene under an inactive root, so every Awake runs when the caller activates it.
	/// </summary>
	public static GameObject Build()
	{
		GameObject root = new GameObject("Scene");
		// While the root is inactive, components added below get no Awake, so fields set after
		// each AddComponent (main.kiosk, panorama.mainCamera and the rest) are already in place
		// when any Awake runs.
		root.SetActive(false);

		GameObject cameraObject = new GameObject("Camera");
		cameraObject.transform.SetParent(root.transform, false);
		Camera camera = cameraObject.AddComponent<Camera>();

		// UI world coordinates are screen pixels, so the canvas sits at the centre of the screen.
		GameObject canvas = Ui("Canvas", root.transform, 0f, 0f, 1920f, 1080f);
		canvas.transform.localPosition = new Vector3(960f, 540f, 0f);

		GameObject app = Ui("App", canvas.transform, 0f, 0f, 1920f, 1080f);
		GameObject startPanel = Ui("StartPanel", app.transform, 0f, 0f, 1920f, 1080f);
		Label("Heading", startPanel.transform, 0f, 460f, 1600f, 100f, "heading");
		GameObject menu = Ui("Menu", startPanel.transform, 0f, -40f, 1800f, 800f);
		startPanel.SetActive(false);

		// The panorama's UI; the panels are shown and hidden by PanoramaController.
		GameObject panoramaUi = Ui("Panorama", canvas.transform, 0f, 0f, 1920f, 1080f);
		GameObject panel = Ui("Panel", panoramaUi.transform, 0f, 0f, 1920f, 1080f);
		Text title = Label("Title", panel.transform, 0f, 480f, 1200f, 80f, "title");
		Text hint = Label("Hint", panel.transform, 0f, -460f, 1400f, 80f, "hint");
		// The counter has no key and so no TextName: PanoramaController gets this Text itself,
		// while title and hint are handed over as their TextName components.
		Text counter = Label("Counter", panel.transform, 860f, 480f, 160f, 80f, null);
		Button panelMenuButton = MakeButton("MenuButton", panel.transform, -860f, -480f, 160f, 80f, "MENU");
		// The arrow hint is the text "v" in an 80 by 80 box, hidden at start; the panorama
		// receives only its RectTransform.
		GameObject arrow = Ui("Arrow", panel.transform, 0f, 0f, 80f, 80f);
		arrow.AddComponent<Text>().text = "v";
		arrow.SetActive(false);
		panel.SetActive(false);

		GameObject info = Ui("Info", panoramaUi.transform, 0f, 0f, 1400f, 900f);
		Label("Title", info.transform, 0f, 380f, 1200f, 80f, "title");
		Label("Text", info.transform, 300f, 0f, 700f, 600f, "text");
		// The image spans x -650 to -50 (centre -350, width 600) and the text above spans -50 to
		// 650 (centre 300, width 700), so they meet at x = -50 inside the 1400-wide panel.
		GameObject infoImage = Ui("Image", info.transform, -350f, 0f, 600f, 600f);
		infoImage.AddComponent<RawImage>();
		infoImage.AddComponent<AspectRatioFitter>();
		// At (650, 400) with size 80, the close button's edges reach x 690 and y 440, just inside
		// the panel's half-extents of 700 and 450, so it sits in the top-right corner.
		Button closeButton = MakeButton("Close", info.transform, 650f, 400f, 80f, 80f, "X");
		info.SetActive(false);

		GameObject finish = Ui("Finish", panoramaUi.transform, 0f, 0f, 1200f, 700f);
		Label("PanoDescriptionText", finish.transform, 0f, 50f, 1000f, 400f, "description");
		// This MENU button and the one on the panorama panel both lead to main.OnMenuButton, wired
		// at the end of Build.
		Button finishMenuButton = MakeButton("MenuButton", finish.transform, 0f, -250f, 300f, 80f, "MENU");
		finish.SetActive(false);

		// The kiosk shell is the last child of the canvas, so it is drawn over the app.
		GameObject kioskObject = Ui("Kiosk", canvas.transform, 0f, 0f, 1920f, 1080f);
		GameObject errors = Ui("Errors", kioskObject.transform, 0f, 0f, 800f, 200f);
		Label("Text", errors.transform, 0f, 0f, 800f, 200f, null);
		GameObject languages = Ui("Languages", kioskObject.transform, 0f, -500f, 600f, 60f);
		// All three language buttons sit at the same point inside Languages and differ only in
		// name and colours; each one's texture also takes its name.
		LanguageButton("Active", languages.transform, new Color(0.2f, 0.5f, 1f), Color.white);
		LanguageButton("Inactive", languages.transform, new Color(0.3f, 0.3f, 0.3f), new Color(0.8f, 0.8f, 0.8f));
		LanguageButton("Disabled", languages.transform, new Color(0.15f, 0.15f, 0.15f), new Color(0.4f, 0.4f, 0.4f));
		// Home's 100 by 100 box at (-900, 480) reaches -950 and 530, leaving 10 pixels to the left
		// and top edges of the canvas, whose half-extents are 960 and 540.
		MakeButton("Home", kioskObject.transform, -900f, 480f, 100f, 100f, "HOME");
		GameObject progress = Ui("Progress", kioskObject.transform, 0f, 0f, 400f, 100f);
		Label("Text", progress.transform, 0f, 0f, 400f, 100f, null).text = "0%";
		KioskApplicationController kiosk = kioskObject.AddComponent<KioskApplicationController>();

		// The menu-item prefab lives outside the scene, under an inactive holder, as an asset would.
		GameObject prefabHolder = new GameObject("Prefabs");
		prefabHolder.SetActive(false);
		GameObject item = Ui("MenuItem", prefabHolder.transform, 0f, 0f, 360f, 400f);
		GameObject itemImage = Ui("Image", item.transform, 0f, 0f, 280f, 240f);
		// The Button is on the image box, so the tappable area is that 280 by 240 box and not the
		// title below it.
		itemImage.AddComponent<Button>();
		GameObject thumbnail = Ui("Thumbnail", itemImage.transform, 0f, 0f, 280f, 240f);
		StartPanelMenuItem menuItem = item.AddComponent<StartPanelMenuItem>();
		menuItem.imageContainer = itemImage;
		menuItem.image = thumbnail.AddComponent<RawImage>();
		menuItem.text = Label("Title", item.transform, 0f, -120f, 280f, 40f, "title");

		MainController main = app.AddComponent<MainController>();
		main.kiosk = kiosk;
		main.startPanel = startPanel;
		main.startPanelMenuContainer = menu;
		// The prefab's holder is not under root, so activating the scene never activates the
		// prefab.
		main.startPanelMenuItemPrefab = item;

		// After the canvas, so the app's Start freezes taps before the panorama's first Update.
		GameObject panoramaObject = new GameObject("Panorama");
		panoramaObject.transform.SetParent(root.transform, false);
		PanoramaController panorama = panoramaObject.AddComponent<PanoramaController>();
		panorama.mainCamera = camera;
		panorama.sphereMaterial = new Material(Shader.Find("Unlit/Texture"));
		panorama.patchMaterial = new Material(Shader.Find("Unlit/Transparent"));
		panorama.panoramaRadius = 10f;
		panorama.arrowHintDelay = 5;
		panorama.panoramaPanel = panel;
		panorama.panoramaPanelTitle = title.GetComponent<TextName>();
		panorama.panoramaPanelHint = hint.GetComponent<TextName>();
		panorama.panoramaPanelCounter = counter;
		panorama.treasureInfoPanel = info;
		panorama.finishPanel = finish;
		panorama.arrowHintSprite = arrow.GetComponent<RectTransform>();
		panorama.uiCanvas = canvas.GetComponent<RectTransform>();
		main.panoramaObject = panorama;

		panelMenuButton.onClick.AddListener(main.OnMenuButton);
		finishMenuButton.onClick.AddListener(main.OnMenuButton);
		closeButton.onClick.AddListener(panorama.HideTreasureInfoPanel);
		return root;
	}

	/// <summary>
	/// Makes an object with a RectTransform under parent; SetParent with false keeps the given
	/// local values rather than a world position, and the size goes into sizeDelta.
	/// </summary>
	static GameObject Ui(string name, Transform parent, float x, float y, float width, float height)
	{
		GameObject gameObject = new GameObject(name, typeof(RectTransform));
		gameObject.transform.SetParent(parent, false);
		gameObject.transform.localPosition = new Vector3(x, y, 0f);
		gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
		return gameObject;
	}

	/// <summary>
	/// A text; with a key, a TextName fills it from the string library.
	/// </summary>
	static Text Label(string name, Transform parent, float x, float y, float width, float height, string key)
	{
		GameObject gameObject = Ui(name, parent, x, y, width, height);
		Text text = gameObject.AddComponent<Text>();
		if (key != null)
			gameObject.AddComponent<TextName>().m_TextName = key;
		return text;
	}

	static Button MakeButton(string name, Transform parent, float x, float y, float width, float height, string caption)
	{
		GameObject gameObject = Ui(name, parent, x, y, width, height);
		// The caption fills the whole button box at its centre; the Button goes on the outer
		// object, which is what is returned.
		Label("Text", gameObject.transform, 0f, 0f, width, height, null).text = caption;
		return gameObject.AddComponent<Button>();
	}

	static void LanguageButton(string name, Transform parent, Color background, Color textColor)
	{
		GameObject gameObject = Ui(name, parent, 0f, 0f, 80f, 50f);
		// A one-pixel texture in the background colour is stretched as the button's sprite; the
		// label below gets only a colour and no text.
		Texture2D texture = new Texture2D(1, 1);
		texture.name = name;
		texture.SetPixel(0, 0, background);
		// Apply uploads the SetPixel change; without it the sprite would not show the colour.
		texture.Apply();
		gameObject.AddComponent<Image>().sprite = Sprite.Create(texture, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
		Label("Text", gameObject.transform, 0f, 0f, 80f, 50f, null).color = textColor;
		gameObject.AddComponent<Button>();
	}
}

public static class Program
{
	public static void Main(string[] args)
	{
		// The first argument, else StreamingAssets under the working directory, is made absolute
		// before anything reads it.
		Application.streamingAssetsPath = Path.GetFullPath(args.Length > 0 ? args[0] : "StreamingAssets");
		GameObject root = KioskScene.Build();
		// Activation runs every Awake in the scene, so it must come before Player.Run, which is
		// handed standard input.
		root.SetActive(true);
		Player.Run(Console.In);
	}
}
