/*
 * Supplies cassette data to the swipe selector. init gathers the cassettes that
 * CharacterDataManager reports as usable into _usableDatas before the base builds its buttons, so
 * getDataLength and attachItemInformation work on that filtered list. Callers select by cassette
 * id, the selector works with positions in the list, and getCassetteInfo maps the selected
 * position back to a cassette entry.
 */
using UnityEngine;

/// <summary>
/// キャラクター設定画面のカセットの選択
/// </summary>
public class CassetteSelectController : AbstractParamSelector
{
    private const int CASSETTE_NAME_PREFIX = 1230;
    private CassetteInfoDataTable.CassetteInfoData[] _usableDatas;
	private LocaleUtility.CassetteReplaceProc _cassetteReplaceProc = new LocaleUtility.CassetteReplaceProc(string.Empty);

    /// <summary>
    /// 選択情報の初期化
    /// </summary>
    /// <param name="initIndex"></param>
    public override void init(int initIndex)
    {
		var characterData = SingletonBase<CharacterDataManager>.getInstance();
		var dt = characterData.cassetteDatas;
        if (dt == null)
        {
            // With no cassette table the base init is skipped, so no buttons are created.
            return;
        }

        // Two passes over the table: the first counts usable entries to size the array, and the
        // second fills it in the same order.
        int dataCount = dt.cassetteInfoDataCount;
        int usableDataCount = 0;
        for (int i = 0; i < dataCount; i++)
        {
            var data = dt.getCassetteInfoData(i);
            if (!characterData.isUsableCassette(data))
            {
                continue;
            }

            ++usableDataCount;
        }

        _usableDatas = new CassetteInfoDataTable.CassetteInfoData[usableDataCount];
        usableDataCount = 0;
        for (int i = 0; i < dataCount; ++i)
        {
            var data = dt.getCassetteInfoData(i);
            if (!characterData.isUsableCassette(data))
            {
                continue;
            }

            _usableDatas[usableDataCount] = data;
            usableDataCount++;
        }

        base.init(initIndex);
    }

    /// <summary>
    /// 使用するカセットを設定
    /// </summary>
    /// <param name="index"></param>
    public override void setSelectType(int index)
    {
        if (_usableDatas == null)
        {
            return;
        }

        // 所有インデックスからbuttonIndex算出
        int dispIndex = 0;
        int usableDataCount = _usableDatas.Length;
        for (int i = 0; i < usableDataCount; ++i)
        {
            if (_usableDatas[i] == null)
            {
                continue;
            }

            // The cassette id is turned into its position in _usableDatas; an id that is not found
            // leaves position 0, which selects the first usable cassette.
            if (_usableDatas[i].id == index)
            {
                dispIndex = i;
                break;
            }
        }

        // 中で使うdispIndexで呼ぶ
        base.setSelectType(dispIndex);
    }

    /// <summary>
    /// 現在設定されているカセットを返します
    /// </summary>
    /// <returns></returns>
    public CassetteInfoDataTable.CassetteInfoData getCassetteInfo()
    {
        // getDataIndex gives the list position stored on the selected button; it also returns 0
        // when no button is selected, which yields the first cassette.
        var index = getDataIndex();
        if (_usableDatas == null || !_usableDatas.isValidIndex(index))
        {
            // 装備カセットなしという物は無い
            return null;
        }

        return _usableDatas[index];
    }

    /// <summary>
    /// データ数の取得
    /// </summary>
    /// <returns></returns>
    public override int getDataLength()
    {
        if(_usableDatas == null)
        {
            return 0;
        }

        return _usableDatas.Length;
    }

    /// <summary>
    /// ボタンに情報を附加
    /// </summary>
    /// <param name="index">データインデックス</param>
    /// <param name="buttonIdx">ボタンのインデックス</param>
    /// <returns></returns>
    protected override bool attachItemInformation(int index, int buttonIdx)
    {
        var selected = getButtonComponent(buttonIdx);
        if (selected == null)
        {
            return false;
        }
		var button = selected.buttonInfo;
		if (button == null)
		{
			return false;
		}

		// データが存在しない場合
		if (_usableDatas == null || !_usableDatas.isValidIndex(index))
		{
			return false;
		}

		var info = _usableDatas[index];
		if (info == null)
		{
			return false;
		}

		// itemID holds the list position, not the cassette id, and it is written before the checks
		// below, so a false return can still leave it updated.
		button.itemID = index;

		if (selected.button == null || selected.locale == null)
		{
			return false;
		}
		// アイテム名
		selected.button.name = info.name;
		_cassetteReplaceProc.setText(info.name);

		// The localized label is built from CASSETTE_NAME_PREFIX with the replace proc, which now
		// holds this cassette's name.
		selected.locale.setLocaleString(CASSETTE_NAME_PREFIX, _cassetteReplaceProc);

		return true;
    }
}
