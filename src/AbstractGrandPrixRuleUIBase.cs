/*
 * Shows each team's grand prix win points on a red and a blue slot counter, and mirrors the layout
 * when the sides swap. init shows the grouped objects and rolls both counters to 0. update is the
 * only place this class advances the counters. setTeamPoint rolls a team's counter to a new value.
 * A bonus is first recorded by setTeamBonusPoint and later played by startBonusEffect on the
 * recorded team's counter, with the separate bonus roll time.
 */
using UnityEngine;

/// <summary>
/// GPの勝利ポイントの表示管理クラス
/// </summary>
public abstract class AbstractGrandPrixRuleUIBase : MonoBehaviour, AbstractGPMultiBattleUIBase.IGrandPrixRuleUIBase
{
	[SerializeField]
	private GameObject[] _dispObjects;

	/// <summary>勝利ポイントを増減させるスロットカウンター</summary>
	[SerializeField]
	private SlotCounter _redSlotCounter;

	/// <summary>勝利ポイントを増減させるスロットカウンター</summary>
	[SerializeField]
	private SlotCounter _blueSlotCounter;

	/// <summary>スワップボジションのリスト</summary>
	[SerializeField]
	private SwapPosition[] _swapPositions;

	/// <summary>トグルイメージのリスト</summary>
	[SerializeField]
	private ToggleImage[] _toggleImages;

	/// <summary>X軸反転のリスト</summary>
	[SerializeField]
	private ReverseX[] _reversXObjects;

	/// <summary>獲得ポイント</summary>
	private int _bonusPoint = 0;

	/// <summary>勝利ポイントスロットの演出速度</summary>
	[SerializeField]
	private float _slotRollTime = 0.5f;

	/// <summary>ボーナス時勝利ポイントスロットの演出時間</summary>
	[SerializeField]
	private float _bonusSlotRollTime = 1.5f;

	/// <summary>ボーナス対象</summary>
	private MoveSceneParam.GPTeamParam.TEAM_TYPE _bonusTeam = MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
	
	/// <summary>
	/// 勝利ポイントの表示初期化処理。
	/// </summary>
	public virtual void init()
	{
		dispObjects();

		if (_redSlotCounter != null)
		{
			_redSlotCounter.init(false);
		}

		if (_blueSlotCounter != null)
		{
			_blueSlotCounter.init(false);
		}

		// Both teams start at 0 through the same path as a normal point change.
		setTeamPoint(MoveSceneParam.GPTeamParam.TEAM_TYPE.RED, 0);
		setTeamPoint(MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE, 0);
	}

	/// <summary>
	/// 更新処理
	/// </summary>
	public void update()
	{
		if (_redSlotCounter != null)
		{
			_redSlotCounter.update();
		}

		if (_blueSlotCounter != null)
		{
			_blueSlotCounter.update();
		}
	}

	/// <summary>
	/// 表示左右を入れ替えた際に、座標等を反転させる
	/// </summary>
	public void swapTeamUI()
	{
		// Every listed element is processed; entries with missing references are skipped inside
		// each element's own method.
		if (_swapPositions != null)
		{
			for (int i = 0; i < _swapPositions.Length; i++)
			{
				// 座標のスワップ
				_swapPositions[i].swap();
			}
		}

		if (_toggleImages != null)
		{
			for (int i = 0; i < _toggleImages.Length; i++)
			{
				// 画像のトグル
				_toggleImages[i].toggle();
			}
		}

		if (_reversXObjects != null)
		{
			for (int i = 0; i < _reversXObjects.Length; i++)
			{
				// X軸を反転
				_reversXObjects[i].reverse();
			}
		}
	}

	/// <summary>
	/// ボーナス演出開始
	/// </summary>
	public void startBonusEffect()
	{
		SlotCounter counter = null;
		// Only RED and BLUE map to a counter; with the default INVALID team, as before
		// setTeamBonusPoint runs, nothing plays.
		switch (_bonusTeam)
		{
			case MoveSceneParam.GPTeamParam.TEAM_TYPE.RED:
				counter = _redSlotCounter;
				break;

			case MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE:
				counter = _blueSlotCounter;
				break;
		}
		
		if (counter != null)
		{
			// The bonus goes through addCount with _bonusSlotRollTime (default 1.5), while
			// setTeamPoint uses changeCount with _slotRollTime (default 0.5).
			counter.addCount(_bonusPoint, _bonusSlotRollTime);
		}
	}

	/// <summary>
	/// ボーナス演出を行うかを返します
	/// </summary>
	/// <returns>演出を行うならtrue</returns>
	public bool isEnableBonusPointEffect()
	{
		// A negative bonus also counts as enabled; only exactly 0 turns the effect off.
		return _bonusPoint != 0;
	}

	/// <summary>
	/// ボーナスポイントを返します
	/// </summary>
	/// <returns>ボーナスポイント</returns>
	public int getBonusPoint()
	{
		return _bonusPoint;
	}

	//================================================================================
	// プライベート(private)
	//================================================================================
	/// <summary>
	/// 一括で表示するオブジェクトを表示させる
	/// </summary>
	private void dispObjects()
	{
		if (_dispObjects == null)
		{
			return;
		}

		for (int i = 0; i < _dispObjects.Length; i++)
		{
			GameObject dispObject = _dispObjects[i];
			if (dispObject == null)
			{
				continue;
			}

			dispObject.SetActive(true);
		}
	}

	//================================================================================
	// プロテクト(protected)
	//================================================================================
	/// <summary>
	/// 勝利ポイントを表示する。
	/// </summary>
	/// <param name="team">対象チーム</param>
	/// <param name="point">勝利ポイント</param>
	protected void setTeamPoint(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int point)
	{
		SlotCounter counter = null;
		switch (team)
		{
			case MoveSceneParam.GPTeamParam.TEAM_TYPE.RED:
				counter = _redSlotCounter;
				break;

			case MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE:
				counter = _blueSlotCounter;
				break;
		}

		if (counter != null)
		{
			// Teams other than RED and BLUE have no counter, so the call does nothing for them.
			counter.changeCount(point, _slotRollTime);
		}
	}

	/// <summary>
	/// 獲得ポイントを表示する
	/// </summary>
	/// <param name="team">ボーナス対象チーム</param>
	/// <param name="bonusPoint">獲得ポイント</param>
	protected void setTeamBonusPoint(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int bonusPoint)
	{
		// Only stores the values; nothing shows until startBonusEffect runs, and a later call
		// overwrites both.
		_bonusPoint = bonusPoint;
		_bonusTeam = team;
	}

	//================================================================================
	// プライベートクラス(private)
	//================================================================================
	/// <summary>
	/// スワップポジションの定義
	/// </summary>
	[System.Serializable]
	private struct SwapPosition
	{
		public RectTransform transfrom1;
		public RectTransform transfrom2;

		/// <summary>
		/// 座標のスワップを行う
		/// </summary>
		public void swap()
		{
			if (transfrom1 == null || transfrom2 == null)
			{
				return;
			}

			// Calling swap twice restores both original anchored positions.
			var temp = transfrom1.anchoredPosition;
			transfrom1.anchoredPosition = transfrom2.anchoredPosition;
			transfrom2.anchoredPosition = temp;
		}
	}

	/// <summary>
	/// 画像の定義
	/// </summary>
	[System.Serializable]
	private struct ToggleImage
	{
		public UnityEngine.UI.Image image;
		public Sprite toggleSprite1;
		public Sprite toggleSprite2;

		public void toggle()
		{
			if (image == null)
			{
				return;
			}

			// Any sprite other than toggleSprite1, null included, becomes toggleSprite1; only
			// toggleSprite1 switches to toggleSprite2.
			image.sprite = image.sprite == toggleSprite1 ? toggleSprite2 : toggleSprite1;
		}
	}

	/// <summary>
	/// X軸反転の定義
	/// </summary>
	[System.Serializable]
	private struct ReverseX
	{
		public Transform transform;

		/// <summary>
		/// X軸の反転を行う。
		/// </summary>
		public void reverse()
		{
			if (transform == null)
			{
				return;
			}

			Vector3 scale = transform.localScale;
			// Negating the x scale mirrors the object and its children horizontally; a second call
			// restores it.
			scale.x *= -1;
			transform.localScale = scale;
		}
	}
}
