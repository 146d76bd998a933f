/*
 * Scrolls a ScrollRect with navigation input by moving its content against the vertical move
 * vector scaled by _moveSpeed, then clamps the normalized position to 0–1.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OptionMoveEventScroll : MonoBehaviour, IMoveHandler, IEventSystemHandler
{
	[SerializeField]
	private ScrollRect _scrollRect;

	[SerializeField]
	private float _moveSpeed = 1f;

	public void OnMove(AxisEventData eventData)
	{
		if (eventData == null)
		{
			return;
		}
		if (_scrollRect == null)
		{
			return;
		}
		Vector3 localPosition = _scrollRect.content.localPosition;
		// Example: moveVector.y 1 with speed 20 lowers the content's y by 20.
		localPosition.y -= eventData.moveVector.y * _moveSpeed;
		_scrollRect.content.localPosition = localPosition;
		_scrollRect.verticalNormalizedPosition = Mathf.Clamp(_scrollRect.verticalNormalizedPosition, 0f, 1f);
	}
}
