/*
 * Sizes and places one start-panel thumbnail in a grid over its parent rectangle, and wires its
 * click to the controller.
 */
using UnityEngine;
using UnityEngine.UI;

public class StartPanelMenuItem : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}

	public void SetPanorama(Panorama pano, int index, int itemCount, MainController controller)
	{
		Rect rect = transform.parent.GetComponent<RectTransform>().rect;
		int columns = 5;
		// Rows are columns / 3 in integer division. Columns double from 5 until the grid holds
		// itemCount, so 7 items give 10 columns and 3 rows.
		while (columns * (columns / 3) < itemCount)
		{
			columns *= 2;
		}
		float itemWidth = rect.width / columns;
		float itemHeight = rect.height / (columns / 3);
		int row = index / columns;
		int column = index % columns;
		GetComponent<RectTransform>().sizeDelta = new Vector2(itemWidth, itemHeight);
		// Items fill left to right and then top down. The y term is negated so that row 0 sits at
		// the top of the parent.
		GetComponent<RectTransform>().localPosition = new Vector3(-0.5f * rect.width + (column + 0.5f) * itemWidth, -(-0.5f * rect.height + (row + 0.5f) * itemHeight), 0f);
		float margin = 80f;
		this.image.texture = pano.thumbnailTexture;
		this.imageContainer.GetComponent<RectTransform>().sizeDelta = new Vector2(itemWidth - margin, itemHeight - 2f * margin);
		this.imageContainer.GetComponent<RectTransform>().localPosition = new Vector2(0f, 0.5f * margin);
		this.imageContainer.GetComponent<Button>().onClick.AddListener(delegate()
		{
			controller.HideStartPanel(index);
		});
		this.text.GetComponent<TextName>().SetLibrary(pano.strings);
		this.text.GetComponent<RectTransform>().sizeDelta = new Vector2(itemWidth - margin, 40f);
		this.text.GetComponent<RectTransform>().localPosition = new Vector2(0f, -0.5f * itemHeight + margin);
	}

	public GameObject imageContainer;

	public RawImage image;

	public Text text;
}
