/*
 * Moves the marker to the clicked point, converted into this RectTransform's local space through
 * mainCamera, unless JalmeVex.Freezer.Frozen reports true.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ImageClickHandler : MonoBehaviour, IPointerClickHandler
{
	public GameObject marker;
	public Camera mainCamera;

	public void OnPointerClick(PointerEventData eventData)
	{
		if (JalmeVex.Freezer.Frozen(""))
			return;

		Vector2 localCursor;

		RectTransformUtility.ScreenPointToLocalPointInRectangle(GetComponent<RectTransform>(), eventData.position, mainCamera, out localCursor);
		marker.GetComponent<RectTransform>().localPosition = localCursor;
	}
}
