/*
 * Language option button: a Left or Right move plays that side's arrow animation and sound, then
 * shifts the displayed language by -1 or +1 through OptionUI.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OptionLanguageButton : MonoBehaviour, IMoveHandler, IEventSystemHandler
{
	[SerializeField]
	private OptionUI _optionUi;

	[SerializeField]
	private Animator _rightArrowAnim;

	[SerializeField]
	private Animator _leftArrowAnim;

	public void OnMove(AxisEventData eventData)
	{
		if (!(_optionUi == null))
		{
			int offset = 0;
			switch (eventData.moveDir)
			{
			case MoveDirection.Left:
				UIUtility.startAnimation(_leftArrowAnim);
				offset = -1;
				UIUtility.playUISE("SE_sys_cmn_02");
				break;
			case MoveDirection.Right:
				UIUtility.startAnimation(_rightArrowAnim);
				offset = 1;
				UIUtility.playUISE("SE_sys_cmn_02");
				break;
			// Up, Down and any other direction return without changing the language or playing a
			// sound.
			default:
				return;
			}
			_optionUi.changeDispLanguage(offset);
		}
	}
}
