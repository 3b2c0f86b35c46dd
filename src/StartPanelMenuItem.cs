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

	/// <summary>
	/// Places this item in a grid laid over the parent rect, three times as many columns as rows,
	/// filled row by row from the top.
	/// </summary>
	public void SetPanorama(Panorama pano, int index, int itemCount, MainController controller)
	{
		Rect rect = base.transform.parent.GetComponent<RectTransform>().rect;
		int num = 5;
		// The column count doubles until columns*(columns/3) holds every item. 5 columns give
		// 5*1=5 slots, and 10 columns give 10*3=30 slots, using integer division.
		while (num * (num / 3) < itemCount)
		{
			num *= 2;
		}
		float num2 = rect.width / (float)num;
		float num3 = rect.height / (float)(num / 3);
		int num4 = index / num;
		int num5 = index % num;
		base.GetComponent<RectTransform>().sizeDelta = new Vector2(num2, num3);
		// Y is negated so row 0 sits at the top of the parent.
		base.GetComponent<RectTransform>().localPosition = new Vector3(-0.5f * rect.width + ((float)num5 + 0.5f) * num2, -(-0.5f * rect.height + ((float)num4 + 0.5f) * num3), 0f);
		float num6 = 80f;
		this.image.texture = pano.thumbnailTexture;
		// The image is inset by the margin, with twice the margin taken vertically and shifted up
		// to leave room for the caption below.
		this.imageContainer.GetComponent<RectTransform>().sizeDelta = new Vector2(num2 - num6, num3 - 2f * num6);
		this.imageContainer.GetComponent<RectTransform>().localPosition = new Vector2(0f, 0.5f * num6);
		// index is captured per item, so each button reports its own panorama.
		this.imageContainer.GetComponent<Button>().onClick.AddListener(delegate()
		{
			controller.HideStartPanel(index);
		});
		this.text.GetComponent<TextName>().SetLibrary(pano.strings);
		this.text.GetComponent<RectTransform>().sizeDelta = new Vector2(num2 - num6, 40f);
		this.text.GetComponent<RectTransform>().localPosition = new Vector2(0f, -0.5f * num3 + num6);
	}

	public GameObject imageContainer;

	public RawImage image;

	public Text text;
}
