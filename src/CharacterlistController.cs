/*
 * Builds a list of the characters the manager reports as usable and keeps the displayed character
 * model in step with the highlighted entry. init filters the data controller's characters into a
 * compact array, which the base selector reads through getDataLength and attachItemInformation.
 * Positions in that array are the list's data indices, while callers use display order values;
 * setSelectType and getSelectedCharaId translate between the two.
 */
using UnityEngine;

public class CharacterlistController : AbstractParamSelector
{
	private ICharacterDataController _characterDataController;
	/// <summary>
	/// Usable characters in data order; null until init runs with a controller.
	/// </summary>
	private CharacterInfoDataTable.CharacterInfoData[] _usableDatas;
	/// <summary>
	/// Slot passed to changeCharacterResource so that slot's model is the one swapped.
	/// </summary>
	private int _playerIndex;

	public void init(ICharacterDataController chaDataController, int playerIndex, int initContentId)
	{
		_characterDataController = chaDataController;
		_playerIndex = playerIndex;

		// 使用可能なデータを列挙.
		if (_characterDataController == null)
		{
			return;
		}

		// Two passes over all characters: the first counts usable entries to size the array, the
		// second fills it, so both must apply the same filter.
		int totalCharacters = CharacterDataManager.getInstance().getTotalCharacterCount();
		int getDataIndex = 0;
		for(int i = 0;i<totalCharacters;i++)
		{
			CharacterInfoDataTable.CharacterInfoData data = _characterDataController.getCharacterData(i);

			if(!isUsableCharacter(data))
			{
				continue;
			}

			++getDataIndex;
		}

		_usableDatas = new CharacterInfoDataTable.CharacterInfoData[getDataIndex];
		getDataIndex = 0;
		for(int i = 0;i<totalCharacters;i++)
		{
			CharacterInfoDataTable.CharacterInfoData data = _characterDataController.getCharacterData(i);
			
			if(!isUsableCharacter(data))
			{
				continue;
			}

			_usableDatas[getDataIndex] = data;

			++getDataIndex;
		}

		base.init(initContentId);
	}

	/// <summary>
	/// index is a display order value, not a list position. With usable display orders 0, 2 and 5,
	/// index 5 selects position 2, while 3 matches nothing and falls back to position 0.
	/// </summary>
	public override void setSelectType(int index)
	{
		if(_usableDatas == null)
		{
			return;
		}

		/// 認識しているリストとUIの位置が一致していないので置き換える.
		int beginType = 0;
		int loopCount = _usableDatas.Length;
		for(int i = 0;i<loopCount;i++)
		{
			if(_usableDatas[i] == null)
			{
				continue;
			}

			if(_usableDatas[i].sortOrderOfDisp == index)
			{
				beginType = i;
				break;
			}
		}

		base.setSelectType(beginType);

		// 先行してキャラの表示データを切り替えておく.
		changeDisplayObject();
	}

	/// <summary>
	/// Returns the highlighted entry's display order, or 0 when the list is unbuilt or the index is
	/// out of range.
	/// </summary>
	public int getSelectedCharaId()
	{
		int dataIndex = getDataIndex();
		if(_usableDatas == null || _usableDatas.isValidIndex(dataIndex) == false)
		{
			return 0;
		}

		return _usableDatas[dataIndex].sortOrderOfDisp;
	}
	
	public CharacterInfoDataTable.CharacterInfoData getSelectedCharaInfo()
	{
		if(_characterDataController == null)
		{
			return null;
		}

		// The display order doubles as the data index for this lookup, and the caller receives a
		// clone of the record.
		int id = getSelectedCharaId();
		CharacterInfoDataTable.CharacterInfoData data = _characterDataController.getCharacterData(id);

		if(data == null)
		{
			return null;
		}

		return data.clone();
	}

	public override int getDataLength()
	{
		if(_usableDatas == null)
		{
			return 0;
		}

		return _usableDatas.Length;
	}

	protected override bool attachItemInformation(int index,int buttonIdx)
	{
		SelectionButton button = getButtonComponent(buttonIdx);
		
		if(button == null)
		{
			return false;
		}

		ListItemBase itemBase = button.buttonInfo;
		if(itemBase == null)
		{
			return false;
		}

		if(_usableDatas == null || _usableDatas.isValidIndex(index) == false)
		{
			return false;
		}

		CharacterInfoDataTable.CharacterInfoData data = _usableDatas[index];
		if(data == null)
		{
			return false;
		}

		// リストから情報を取り出す.
		itemBase.itemID = index;

		// リスト要素のオブジェクトを操作する
		if(button.button == null || button.locale == null)
		{
			return false;
		}

		// The character name becomes the button's name and then serves as the locale key for its
		// label; itemID holds the position in the usable array.
		button.button.name = data == null ? string.Empty : data.charName;
		button.locale.setLocaleString(button.button.name, null);

		return true;
	}

	protected override void onSelected(SelectionButton selected,int moveCount)
	{
		base.onSelected(selected,moveCount);

		/// キャラ表示を変更.
		changeDisplayObject();
	}

	private void changeDisplayObject()
	{
		if(_characterDataController == null)
		{
			return;
		}

		int charaId = getSelectedCharaId();
		_characterDataController.changeCharacterResource(_playerIndex,charaId);
	}

	/// <summary>
	/// Null records are rejected before the manager is asked.
	/// </summary>
	private bool isUsableCharacter(CharacterInfoDataTable.CharacterInfoData characterData)
	{
		// 無効なデータはアウト.
		if(characterData == null)
		{
			return false;
		}

		return CharacterDataManager.getInstance().isUsableCharacter( characterData );
	}
}
