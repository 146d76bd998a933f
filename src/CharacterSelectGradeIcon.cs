/*
 * Toggles a grade icon's child objects. selected and unSelected show or hide the background.
 * setOwnState shows either the number object or the none object, and any missing reference is
 * skipped.
 */
using UnityEngine;

public class CharacterSelectGradeIcon : MonoBehaviour
{
	[SerializeField]
	private GameObject _backGround;

	[SerializeField]
	private GameObject _number;

	[SerializeField]
	private GameObject _numberNone;

	public void selected()
	{
		if (_backGround != null)
		{
			_backGround.SetActive(true);
		}
	}

	public void unSelected()
	{
		if (_backGround != null)
		{
			_backGround.SetActive(false);
		}
	}

	public void setOwnState(bool isOwn)
	{
		if (isOwn)
		{
			if (_number != null)
			{
				_number.SetActive(true);
			}

			if (_numberNone != null)
			{
				_numberNone.SetActive(false);
			}
		}
		else
		{
			if (_number != null)
			{
				_number.SetActive(false);
			}

			if (_numberNone != null)
			{
				_numberNone.SetActive(true);
			}
		}
	}
}
