/*
 * Shows a marker for each player on a UI canvas, made of a plate (frame and arrow) and a separate
 * name plate, with sprites taken from team info. init picks each plate's frame and arrow sprites.
 * resetNamePlates hides every plate and marks the players in the given index list as targeted.
 * Later calls to setActivePlate(s) and setActiveNamePlates touch only targeted plates. The
 * _showName flag and the team-battle rule flag together decide what may appear, and
 * setNamePlatePosition keeps a plate inside the canvas.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// ネームプレートアイコンのUI
/// </summary>
public class NamePlatesUI : MonoBehaviour
{
	[SerializeField]
	private GameObject _namePlateRoot = null;

	[SerializeField]
	private NamePlate[] _namePlates = null;

	[Serializable]
	private struct NamePlate
	{
		private struct HASH_ANIMATOR
		{
			/// <summary>
			/// Hashed once here so the SetBool calls below do not hash the parameter name on every
			/// call.
			/// </summary>
			public static readonly int IS_ACTIVE = Animator.StringToHash("IsActive");
		}

		public GameObject plateObj;
		public RectTransform transform;
		public uGUITextCustom playerName;
		public GameObject namePlateObj;
		public Image plateFrame;
		public Image plateArrow;
		public Animator animatorArrow;
		/// <summary>
		/// Set only by resetNamePlates; setActiveNamePlates and setActivePlate skip any plate where
		/// it is false.
		/// </summary>
		public bool isPlayerTargeting;

		public NamePlate(GameObject plateObj, RectTransform transform,
			uGUITextCustom playerName, GameObject namePlateObj,
			Image plateFrame, Image plateArrow,
			Animator animatorArrow, bool isPlayerTargeting)
		{
			this.plateObj = plateObj;
			this.transform = transform;
			this.playerName = playerName;
			this.namePlateObj = namePlateObj;
			this.plateFrame = plateFrame;
			this.plateArrow = plateArrow;
			this.animatorArrow = animatorArrow;
			this.isPlayerTargeting = isPlayerTargeting;
		}

		public void setActivePlate(bool isActive)
		{
			if (plateObj == null)
			{
				return;
			}

			plateObj.SetActive(isActive);
		}

		public void setActiveNamePlate(bool isActive)
		{
			if (namePlateObj == null)
			{
				return;
			}

			namePlateObj.SetActive(isActive);
		}

		public void startAnimation()
		{
			if (animatorArrow == null)
			{
				return;
			}

			// SetBool is skipped while the arrow's object is inactive in the hierarchy, so a plate
			// switched on later needs startAnimation called again.
			if (!animatorArrow.gameObject.activeInHierarchy)
			{
				return;
			}

			animatorArrow.SetBool(HASH_ANIMATOR.IS_ACTIVE, true);
		}

		public void stopAnimation()
		{
			if (animatorArrow == null)
			{
				return;
			}

			if (!animatorArrow.gameObject.activeInHierarchy)
			{
				return;
			}

			animatorArrow.SetBool(HASH_ANIMATOR.IS_ACTIVE, false);
		}
	}

	/// <summary>
	/// When true, names may be shown, and plates are also shown outside team battles.
	/// </summary>
	private bool _showName = false;

	public void init(IHandle comHdl, IHandle comUIHdl)
	{
		if (_namePlates == null)
		{
			return;
		}

		var gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		bool isTeamBattle = gameSceneManager.param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE);

		if (gameSceneManager.param.multiplayParam.playerParams == null)
		{
			return;
		}

		var resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		var teamInfoDatas = SingletonBase<CharacterDataManager>.getInstance().teamInfos;

		// Only indices valid in both the player parameter array and _namePlates get sprites, and
		// never more than eight.
		for (int i = 0; i < 8; ++i)
		{
			if ( !(ArrayExtension.isValidIndex(gameSceneManager.param.multiplayParam.playerParams, i) &&
						 ArrayExtension.isValidIndex(_namePlates, i)))
			{
				continue;
			}

			int team = 0;
			// Outside team battles every plate takes the team info at index 6; in team battles a
			// player whose team is -1 keeps its current sprites.
			if (!isTeamBattle)
			{
				team = 6;
			}
			else
			{
				var player = gameSceneManager.param.multiplayParam.playerParams[i];
				if (player.team == -1)
				{
					continue;
				}

				team = player.team;
			}

			// A missing team entry leaves that plate's sprites unchanged.
			var teamInfo = teamInfoDatas.getTeamInfoData(team);
			if (teamInfo == null)
			{
				continue;
			}

			var namePlate = _namePlates[i];

			if (namePlate.plateArrow != null)
			{
				namePlate.plateArrow.sprite = resourceManager.getAsset<Sprite>(comUIHdl, teamInfo.namePlateArrow);
			}

			if (namePlate.plateFrame != null)
			{
				namePlate.plateFrame.sprite = resourceManager.getAsset<Sprite>(comUIHdl, teamInfo.namePlate);
			}
		}
	}

	public void setShowNameFlag(bool isEnable)
	{
		_showName = isEnable;
	}

	public void resetNamePlates(int[] playerIndices)
	{
		if (_namePlateRoot == null || _namePlates == null)
		{
			return;
		}

		_namePlateRoot.SetActive(true);

		// 非表示にする
		for (int i = 0;i < _namePlates.Length;++i)
		{
			var namePlate = _namePlates[i];

			// プレートを非表示
			namePlate.setActivePlate(false);

			namePlate.setActiveNamePlate(false);

			// NamePlate is a struct, so namePlate is a copy; the show/hide calls above still work
			// through its object references, but the flag must be written to the array element to
			// persist.
			_namePlates[i].isPlayerTargeting = false;
		}

		// With a null list every plate stays hidden and untargeted, while the root stays active.
		if (playerIndices == null)
		{
			return;
		}

		var param = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		bool isTeamBattle = param.param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE);

		// 参加プレイヤー分のネームプレートを表示
		for (int i = 0; i < playerIndices.Length; ++i)
		{
			int playerIndex = playerIndices[i];
			// Indices that fail the validity check are skipped; a duplicate index just repeats the
			// same work.
			if (!ArrayExtension.isValidIndex(_namePlates, playerIndex))
			{
				continue;
			}

			var namePlate = _namePlates[playerIndex];
			_namePlates[playerIndex].isPlayerTargeting = true;

			// ネームプレートを表示
			if( _showName ){
				namePlate.setActiveNamePlate(true);
			}

			// In a team battle the plate is shown even with names hidden, so only the frame and
			// arrow appear.
			if( isTeamBattle || _showName ) {
				namePlate.setActivePlate(true);
			}
		}
	}

	public void setActiveNamePlates(bool isActive)
	{
		if (_namePlates == null)
		{
			return;
		}

		for (int i = 0; i < _namePlates.Length; ++i)
		{
			var namePlate = _namePlates[i];

			if (!namePlate.isPlayerTargeting)
			{
				continue;
			}

			// With _showName false every targeted name plate is hidden whatever isActive says.
			bool isLocalActive = _showName && isActive;
			namePlate.setActiveNamePlate(isLocalActive);
		}
	}

	public void setActivePlates(bool isActive)
	{
		if (_namePlates == null)
		{
			return;
		}

		for (int i = 0; i < _namePlates.Length; ++i)
		{
			setActivePlate(i, isActive);

		}
	}

	public void setActivePlate(int playerIndex, bool isActive)
	{
		if (_namePlates == null ||
			 !ArrayExtension.isValidIndex(_namePlates, playerIndex))
		{
			return;
		}

		var namePlate = _namePlates[playerIndex];

		if (!namePlate.isPlayerTargeting)
		{
			return;
		}

		var param = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		bool isTeamBattle = param.param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE);

		// プレートを表示
		bool isPlateActive = (_showName || isTeamBattle) && isActive;
		// Example: in a non-team battle with _showName false the result is false for any isActive,
		// so the plate hides.
		namePlate.setActivePlate(isPlateActive);

		// ネームプレートを表示中でなければ矢印のアニメーションを有効にする
		if (isPlateActive && !isActiveNamePlate(playerIndex))
		{
			// The plate was switched on just above because startAnimation does nothing while the
			// arrow is inactive in the hierarchy.
			namePlate.startAnimation();
		}
	}

	public bool isActiveNamePlate(int playerIndex)
	{
		if (_namePlates == null)
		{
			return false;
		}

		if (!ArrayExtension.isValidIndex(_namePlates, playerIndex))
		{
			return false;
		}

		var namePlate = _namePlates[playerIndex];

		if (namePlate.namePlateObj == null)
		{
			return false;
		}

		// activeSelf reports the name plate's own flag even while _namePlateRoot or a parent is
		// hidden.
		return namePlate.namePlateObj.activeSelf;
	}

	public bool isActivePlate(int playerIndex)
	{
		if (_namePlates == null)
		{
			return false;
		}

		if (!ArrayExtension.isValidIndex(_namePlates, playerIndex))
		{
			return false;
		}

		var namePlate = _namePlates[playerIndex];

		if (namePlate.plateObj == null)
		{
			return false;
		}

		return namePlate.plateObj.activeSelf;
	}

	public void startAnimation()
	{
		if(_namePlates == null)
		{
			return;
		}

		for (int i = 0; i < _namePlates.Length; ++i)
		{
			if (!ArrayExtension.isValidIndex(_namePlates, i))
			{
				continue;
			}

			var namePlate = _namePlates[i];
			namePlate.startAnimation();
		}
	}

	public void stopAnimation()
	{
		if (_namePlates == null)
		{
			return;
		}

		for (int i = 0; i < _namePlates.Length; ++i)
		{
			if (!ArrayExtension.isValidIndex(_namePlates, i))
			{
				continue;
			}

			var namePlate = _namePlates[i];
			namePlate.stopAnimation();
		}
	}

	/// <summary>
	/// プレイヤー名を設定する
	/// </summary>
	/// <param name="playerIndex">プレイヤーのインデックス</param>
	/// <param name="playerName">プレイヤー名</param>
	/// <param name="localeKey">言語情報</param>
	public void setPlayerName(int playerIndex, string playerName, string localeKey)
	{
		if (_namePlates == null)
		{
			return;
		}

		if (!ArrayExtension.isValidIndex(_namePlates, playerIndex))
		{
			return;
		}

		var namePlate = _namePlates[playerIndex];

		UIUtility.setLocaleName(namePlate.playerName, playerIndex, playerName, localeKey, SingletonBase<LocaleManager>.getInstance());
	}

	public void setNamePlatePosition(Canvas canvas, Vector3 position, int index)
	{
		if (canvas == null ||
			 _namePlates == null)
		{
			return;
		}

		if (!ArrayExtension.isValidIndex(_namePlates, index))
		{
			return;
		}

		var namePlate = _namePlates[index];

		if (namePlate.transform == null)
		{
			return;
		}

		// The incoming position is compared against canvas.pixelRect, so it must be in the same
		// pixel space.
		var bounds = canvas.pixelRect;
		var transform = namePlate.transform;

		// Keeps the whole scaled rect inside the canvas. Example: xMin 0, xMax 1920, width 200,
		// scale 1, pivot 0.5 gives a range of 100 to 1820, so an x of 1900 becomes 1820.
		position.x = Mathf.Clamp(position.x,
			bounds.xMin + transform.sizeDelta.x * transform.lossyScale.x * transform.pivot.x,
			bounds.xMax - transform.sizeDelta.x * transform.lossyScale.x * (1.0f - transform.pivot.x));

		position.y = Mathf.Clamp(position.y,
			bounds.yMin + transform.sizeDelta.y * transform.lossyScale.y * transform.pivot.y,
			bounds.yMax - transform.sizeDelta.y * transform.lossyScale.y * (1.0f - transform.pivot.y));

		transform.position = position;
	}
}
