/*
 * Paged option view: Start hides every page and shows page 0, and Left or Right moves wrap around
 * the page list while updating the one-based page and total page labels.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OptionPageControllModule : MonoBehaviour, IMoveHandler, IEventSystemHandler
{
	[SerializeField]
	private GameObject[] _pages;

	[SerializeField]
	private Text _currentPageLabel;

	[SerializeField]
	private Text _pageCountLabel;

	private int _currentPage;

	public void OnMove(AxisEventData eventData)
	{
		// The old page is hidden first; Up or Down moves then simply show it again.
		setCurrentPageActive(false);
		switch (eventData.moveDir)
		{
		case MoveDirection.Left:
			_currentPage--;
			// Wraps to the end: with 3 pages, going left from 0 gives -1, which becomes 2.
			_currentPage = ((_currentPage >= 0) ? _currentPage : (_pages.Length - 1));
			UIUtility.playUISE("SE_sys_cmn_02");
			break;
		case MoveDirection.Right:
			_currentPage++;
			// Wraps to the start: going right from page 2 of 3 gives 3, which becomes 0.
			_currentPage = ((_currentPage < _pages.Length) ? _currentPage : 0);
			UIUtility.playUISE("SE_sys_cmn_02");
			break;
		}
		setCurrentPageActive(true);
		refleshLabel();
	}

	private void Start()
	{
		if (_pages == null)
		{
			return;
		}
		for (int i = 0; i < _pages.Length; i++)
		{
			GameObject gameObject = _pages[i];
			if (!(gameObject == null))
			{
				gameObject.SetActive(false);
			}
		}
		setCurrentPageActive(true);
		refleshLabel();
	}

	private void refleshLabel()
	{
		if (_currentPageLabel != null)
		{
			// The label is one-based, so page index 0 shows "1".
			_currentPageLabel.text = (_currentPage + 1).ToString();
		}
		if (_pageCountLabel != null && _pages != null)
		{
			_pageCountLabel.text = _pages.Length.ToString();
		}
	}

	private void setCurrentPageActive(bool active)
	{
		// An empty or null array, or an index out of range, changes nothing.
		if (_pages == null || !ArrayExtension.isValidIndex(_pages, _currentPage))
		{
			return;
		}
		GameObject gameObject = _pages[_currentPage];
		if (gameObject != null)
		{
			gameObject.SetActive(active);
		}
	}
}
