/*
 * Shows progress toward a story map's open goal by choosing one counter object for the goal type
 * and forwarding calls to it. Start fills a table from goal type to counter. initProgressUI looks
 * up the map's type, hides the shared background and lets the chosen counter show its own root,
 * the background and its starting texts. Each later count call passes the remaining value: the
 * time counter shows it as minutes and seconds, the switch and collect counters show goal minus
 * remaining, the escort counter counts escort targets behind the players, and the enemy counter
 * updates from defeat callbacks instead.
 */
using UnityEngine;
using System;

/// <summary>
/// 進行度UI表示管理クラス
/// </summary>
public class OpenGoalProgressIndicator : MonoBehaviour
{
	/// <summary>
	/// Start value written to each counter's current text and change tracker on init.
	/// </summary>
	private const int INIT_VALUE = 0;
	/// <summary>
	/// UI
	/// </summary>
	private interface IProgressCounter
	{
		/// <summary>
		/// UI初期化
		/// </summary>
		void init(StoryBattleScene scene, PlayerController playerController, GameObject backGroundImage, int goalValue);
		/// <summary>
		/// UIリセット
		/// </summary>
		void reset();
		/// <summary>
		/// カウント
		/// </summary>
		void count(int remainingValue);
	}

	/// <summary>
	/// 撃破型
	/// </summary>
	[Serializable]
	private class EnemyCounter : IProgressCounter, Enemy.IActionListener
	{
		[SerializeField]
		private GameObject _rootObject;
		[SerializeField]
		private UnityEngine.UI.Text _currentCounter;
		[SerializeField]
		private UnityEngine.UI.Text _goalCount;
		/// <summary>
		/// Starts at the goal and is adjusted by each defeated enemy's addMaxCount.
		/// </summary>
		private int _maxEnemyCount;
		private int _currentCount;

		public void init(StoryBattleScene scene, PlayerController playerController, GameObject backGroundImage, int goalValue)
		{
			if (_goalCount == null || _rootObject == null ||
				 _currentCounter == null || backGroundImage == null || scene == null)
			{
				return;
			}

			_currentCount = INIT_VALUE;
			_currentCounter.text = INIT_VALUE.ToString();
			_goalCount.text = goalValue.ToString();
			_rootObject.SetActive(true);
			_maxEnemyCount = goalValue;
			backGroundImage.SetActive(true);

			// Registers itself with the scene so onDeadEnemy receives defeats; count stays empty
			// because progress arrives only through that callback.
			scene.setEnemyActionListener(this);
		}

		public void reset()
		{
			if (_rootObject == null)
			{
				return;
			}
			_rootObject.SetActive(false);
		}

		public void count(int remainingValue)
		{
			// 撃破型なので、カウントは受身
		}

		public void onDeadEnemy(Enemy enemy)
		{
			if (enemy == null || _goalCount == null || _currentCounter == null)
			{
				return;
			}

			int addMaxCount = enemy.addMaxCount;
			int addKillCount = enemy.addKillCount;

			// Example: goal 10, then an enemy with addMaxCount 2 and addKillCount 1 is defeated,
			// giving 1 of 12.
			if (addMaxCount != 0)
			{
				_maxEnemyCount += addMaxCount;
				_goalCount.text = _maxEnemyCount.ToString();
			}

			if (addKillCount != 0)
			{
				_currentCount += addKillCount;
				_currentCounter.text = _currentCount.ToString();
			}
		}
	}

	/// <summary>
	/// 時間設定型のタイマー
	/// </summary>
	[Serializable]
	private class TimeCounter : IProgressCounter
	{
		private const string TIME_COUNT_SE = "SE_btl_count_01";
		private const string TIME_COUNT_ZERO_SE = "SE_btl_count_02";
		/// <summary>
		/// Ten serves both as the divisor that splits seconds into tens and ones digits and as the
		/// threshold for the countdown sound.
		/// </summary>
		private const int COUNT_DOWN_START_TIME = 10;

		[SerializeField]
		private GameObject _rootObject;
		[SerializeField]
		private UnityEngine.UI.Text _timerTextMinute;
		[SerializeField]
		private UnityEngine.UI.Text _timerTextSecond_10;
		[SerializeField]
		private UnityEngine.UI.Text _timerTextSecond_1;

		/// <summary>
		/// Last value shown; repeats are ignored, so text and sounds change only when the value
		/// changes.
		/// </summary>
		private int _preTimer;
		/// <summary>
		/// Makes the zero sound play at most once per init; once it is set, no countdown sound
		/// plays either.
		/// </summary>
		private bool _didCallTimeZeroSE;

		public void init(StoryBattleScene scene, PlayerController playerController, GameObject backGroundImage, int goalValue)
		{
			if (_timerTextMinute == null || _timerTextSecond_10 == null ||
				_timerTextSecond_1 == null || _rootObject == null || backGroundImage == null)
			{
				return;
			}

			showTimer(goalValue);

			_rootObject.SetActive(true);
			backGroundImage.SetActive(true);
			_didCallTimeZeroSE = false;
		}

		public void reset()
		{
			if (_rootObject == null)
			{
				return;
			}
			_rootObject.SetActive(false);
		}

		public void count(int remainingValue)
		{
			showTimer(remainingValue);
		}

		private void showTimer(int remainingValue)
		{
			if (_timerTextMinute == null || _timerTextSecond_10 == null || _timerTextSecond_1 == null)
			{
				return;
			}

			if (_preTimer == remainingValue)
			{
				return;
			}

			_preTimer = remainingValue;

			// remainingValue / 60 is integer division, so the value is already whole. Example: 75
			// gives minute 1 and seconds 15, split into tens digit 1 and ones digit 5, shown as
			// 1:15.
			int minute = Mathf.FloorToInt(remainingValue / 60);
			_timerTextMinute.text = minute.ToString();

			int seconds = remainingValue - 60 * minute;
			int second_10 = Mathf.FloorToInt(seconds / COUNT_DOWN_START_TIME);
			_timerTextSecond_10.text = second_10.ToString();

			_timerTextSecond_1.text = (seconds - (second_10 * COUNT_DOWN_START_TIME)).ToString();

			// Example: counting 12, 11, 10 down to 0 plays the tick at 10 through 1 and the zero
			// sound once at 0.
			if (!_didCallTimeZeroSE)
			{
				if (remainingValue == 0)
				{
					UIUtility.playUISE(TIME_COUNT_ZERO_SE);
					_didCallTimeZeroSE = true;
				}
				else if (remainingValue <= COUNT_DOWN_START_TIME)
				{
					UIUtility.playUISE(TIME_COUNT_SE);
				}
			}
		}
	}

	/// <summary>
	/// スイッチ発動型
	/// </summary>
	[Serializable]
	private class SwitchCounter : IProgressCounter
	{
		[SerializeField]
		private GameObject _rootObject;
		[SerializeField]
		private UnityEngine.UI.Text _currentCounter;
		[SerializeField]
		private UnityEngine.UI.Text _goalCount;

		private int _maxSwitchCount;
		private int _prevSwitchCount;

		public void init(StoryBattleScene scene, PlayerController playerController, GameObject backGroundImage, int goalValue)
		{
			if (_goalCount == null || _rootObject == null ||
				_currentCounter == null || backGroundImage == null)
			{
				return;
			}

			_prevSwitchCount = INIT_VALUE;
			_currentCounter.text = INIT_VALUE.ToString();
			_goalCount.text = goalValue.ToString();
			_rootObject.SetActive(true);
			_maxSwitchCount = goalValue;
			backGroundImage.SetActive(true);
		}

		public void reset()
		{
			if (_rootObject == null)
			{
				return;
			}
			_rootObject.SetActive(false);
		}

		public void count(int remainingValue)
		{
			if (_currentCounter == null)
			{
				return;
			}

			if (_prevSwitchCount == remainingValue)
			{
				return;
			}

			_prevSwitchCount = remainingValue;

			// Shows the switches done as goal minus remaining; a goal of 5 with 3 remaining shows
			// 2.
			_currentCounter.text = (_maxSwitchCount - remainingValue).ToString();
		}
	}

	/// <summary>
	/// 護衛型
	/// </summary>
	[Serializable]
	private class EscortCounter : IProgressCounter
	{
		[SerializeField]
		private GameObject _rootObject;
		[SerializeField]
		private UnityEngine.UI.Text _currentCounter;
		[SerializeField]
		private UnityEngine.UI.Text _goalCount;

		private PlayerController _playerController;
		private int _prevEscortCount;

		public void init(StoryBattleScene scene, PlayerController playerController, GameObject backGroundImage, int goalValue)
		{
			if (_goalCount == null || _rootObject == null ||
				_currentCounter == null || backGroundImage == null || playerController == null)
			{
				return;
			}

			_prevEscortCount = INIT_VALUE;
			_currentCounter.text = INIT_VALUE.ToString();
			_goalCount.text = goalValue.ToString();
			_rootObject.SetActive(true);
			backGroundImage.SetActive(true);

			setPlayerController(playerController);
		}

		public void reset()
		{
			if (_rootObject == null)
			{
				return;
			}
			_rootObject.SetActive(false);

		}

		public void count(int remainingValue)
		{
			if (_currentCounter == null || _playerController == null)
			{
				return;
			}

			// remainingValue is not used; progress is the total number of escort targets chained
			// behind every player.
			int escortingCount = 0;

			for (int i = 0; i < _playerController.playerMax; i++)
			{
				var player = _playerController.getPlayer(i);

				// A null player adds 0.
				escortingCount += getBehingEscortTarget(player);
			}

			if (_prevEscortCount == escortingCount)
			{
				return;
			}

			_prevEscortCount = escortingCount;

			_currentCounter.text = escortingCount.ToString();
		}

		/// <summary>
		/// PlayerControllerを設定
		/// </summary>
		/// <param name="playerController"></param>
		private void setPlayerController(PlayerController playerController)
		{
			_playerController = playerController;
		}

		/// <summary>
		/// Player周辺の護衛対象の数の計算
		/// </summary>
		/// <param name="player"></param>
		private int getBehingEscortTarget(Player player)
		{
			if (player == null)
			{
				return 0;
			}

			int count = 0;

			// Walks the chain of targets following one another. Example: target A behind the
			// player and target B behind A gives 2.
			EscortTarget currentBelongingToEscortTarget = player.behindEscortTarget;

			while (currentBelongingToEscortTarget != null)
			{
				count++;
				currentBelongingToEscortTarget = currentBelongingToEscortTarget.behindEscortTarget;
			}
			return count;
		}
	}

	/// <summary>
	/// 回収型
	/// </summary>
	[Serializable]
	private class CollectCounter : IProgressCounter
	{
		[SerializeField]
		private GameObject _rootObject;
		[SerializeField]
		private UnityEngine.UI.Text _currentCounter;
		[SerializeField]
		private UnityEngine.UI.Text _goalCount;

		private int _maxCollectCount;
		private int _prevCollectCount;

		public void init(StoryBattleScene scene, PlayerController playerController, GameObject backGroundImage, int goalValue)
		{
			if (_goalCount == null || _rootObject == null ||
				_currentCounter == null || backGroundImage == null)
			{
				return;
			}

			_prevCollectCount = INIT_VALUE;
			_currentCounter.text = INIT_VALUE.ToString();
			_goalCount.text = goalValue.ToString();
			_rootObject.SetActive(true);
			_maxCollectCount = goalValue;
			backGroundImage.SetActive(true);

		}

		public void reset()
		{
			if (_rootObject == null)
			{
				return;
			}
			_rootObject.SetActive(false);
		}

		public void count(int remainingValue)
		{
			if (_currentCounter == null)
			{
				return;
			}

			if (_prevCollectCount == remainingValue)
			{
				return;
			}

			_prevCollectCount = remainingValue;

			// Shows items collected as goal minus remaining; a goal of 8 with 5 remaining shows 3.
			_currentCounter.text = (_maxCollectCount - remainingValue).ToString();
		}
	}

	[SerializeField]
	private GameObject _backGroundImage;
	[SerializeField]
	private EnemyCounter _enemyCounter;
	[SerializeField]
	private TimeCounter _timeCounter;
	[SerializeField]
	private SwitchCounter _switchCounter;
	[SerializeField]
	private EscortCounter _escortCounter;
	[SerializeField]
	private CollectCounter _collectCounter;

	/// <summary>
	/// The counter chosen by initProgressUI; count and resetProgressUI do nothing while it is null.
	/// </summary>
	private IProgressCounter _currentCounter;

	/// <summary>
	/// Maps each open goal type to its counter; it is filled in Start, so initProgressUI finds
	/// nothing before Start has run.
	/// </summary>
	private System.Collections.Hashtable _progressCounters = new System.Collections.Hashtable();

	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="storyInfo"></param>
	public void initProgressUI(StoryBattleScene scene, StoryMapInfoDataTable.StoryMapInfoData storyInfo, PlayerController playerController, int goalValue)
	{
		if (storyInfo == null || _backGroundImage == null || _progressCounters == null)
		{
			return;
		}

		var type = storyInfo.openGoalType;

		// Hashtable returns null for a missing key, and the boss types map to null, so those goals
		// get no counter.
		_currentCounter = _progressCounters[type] as IProgressCounter;

		// Hidden first and shown again only by the chosen counter's init, so an unmapped type or a
		// counter with missing references leaves it hidden.
		_backGroundImage.SetActive(false);

		if (_currentCounter == null)
		{
			return;
		}

		_currentCounter.init(scene, playerController, _backGroundImage, goalValue);
	}

	public void resetProgressUI()
	{
		if (_currentCounter == null)
		{
			return;
		}

		_currentCounter.reset();
	}

	/// <summary>
	/// 表示更新
	/// </summary>
	/// <param name="remainingValue">残りの値</param>
	public void count(int remainingValue)
	{
		if (_currentCounter == null)
		{
			return;
		}

		_currentCounter.count(remainingValue);
	}

	private void Start()
	{
		// Hashtable.Add throws on a duplicate key, so this table is filled once per component.
		_progressCounters.Add(StoryMapInfoTypedef.OPEN_GOAL_TYPE.ANNIHILATE_THE_ENEMY, _enemyCounter);
		_progressCounters.Add(StoryMapInfoTypedef.OPEN_GOAL_TYPE.TIME, _timeCounter);
		_progressCounters.Add(StoryMapInfoTypedef.OPEN_GOAL_TYPE.START_THE_SWITCH, _switchCounter);
		_progressCounters.Add(StoryMapInfoTypedef.OPEN_GOAL_TYPE.ESCORT, _escortCounter);
		_progressCounters.Add(StoryMapInfoTypedef.OPEN_GOAL_TYPE.COLLECT_ITEM, _collectCounter);
		// Boss goal types are registered without a counter.
		_progressCounters.Add(StoryMapInfoTypedef.OPEN_GOAL_TYPE.DEFEAT_THE_BOSS_NPC, null);
		_progressCounters.Add(StoryMapInfoTypedef.OPEN_GOAL_TYPE.DEFEAT_THE_BOSS_ROBOT, null);
	}
}
