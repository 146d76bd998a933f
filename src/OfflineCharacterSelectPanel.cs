/*
 * Runs the offline character-select screen for up to eight local slots, pairing each slot's
 * CharacterSelectPlayerInfo panel with a CharacterSelectObjectViewer that shows its model and team
 * visuals. A small state machine drives it. In the main state each frame polls every slot's pad
 * and routes input to the info that pad currently controls. Once every present info is fixed, it
 * notifies OfflineReadyScene and parks in the all-fixed state. _maxPlayerCount bounds nearly every
 * slot loop, so setPlayerCount should come before init and reset. _usedCharacterIds records the
 * character index each human slot holds, so COM slots can be moved onto free ones, and
 * setPlayerInfo finally packs all choices back into GameSceneManager's parameters.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

//*----------------------------------------------------------------------------*
//|                    　　  オフライン_キャラクター選択パネル　　                    |*
//*----------------------------------------------------------------------------*/

public partial class OfflineCharacterSelectPanel : PanelButtonSelector, ICharacterDataController, ITopknotDataController
{
	#region CONST
	/// <summary> キャラクターIDが不正の場合のインデックス値 </summary>
	public const int INVALID_CHARACTER = -1;
	/// <summary> 無効なディスプレイインデックス </summary>
	private const int INVALID_DISP_INDEX = -1;
	/// <summary> 本画面が開いた場合に動かせる最低限のプレイヤーの個数 </summary>
	private const int MIN_BATTLE_PLAYER = 2;
	/// <summary> デフォルトのキャラクターのインデックス値(最小値) </summary>
	private const int DEFAULT_CHARA_ID_MIN = 0;
	/// <summary> デフォルトのキャラクターのインデックス値(最大値) </summary>
	private const int DEFAULT_CHARA_ID_MAX = 8;
	/// <summary> プレイヤー1のインデックス </summary>
	private const int PLAYER1_INDEX = 0;
	/// <summary>
	/// プレイヤーを管理する変数の初期値
	/// </summary>
	private const int INIT_PLAYER_ID = 0;
	/// <summary> 音声のフェードアウト時間 </summary>
	private const float VOICE_FADE_TIME = 0.25f;

	/// <summary> ステート </summary>
	private struct STATE
	{
		/// <summary>
		/// These keys are registered in Awake and passed to fsm.setState and fsm.isState, so each
		/// use must match the registered string exactly.
		/// </summary>
		public const string CLOSE	= "close";
		public const string OPEN	= "open";
		public const string MAIN	= "main";
		public const string All_FIX	= "allFix";
		public const string DIALOG	= "dialog";
	}
	#endregion // CONST

	#region 変数
	/// <summary> シーンオブジェクト </summary>
	[SerializeField]
	private OfflineReadyScene _scene;
	/// <summary>
	/// キャラクター情報領域
	/// </summary>
	[SerializeField]
	private CharacterSelectPlayerInfo[] _playerInfos;
	///<summary>
	/// キャラクター表示領域
	///</summary>
	[SerializeField]
	private CharacterSelectObjectViewer[] _characterViewers = new CharacterSelectObjectViewer[8];
	/// <summary> カスタムインプットモジュール </summary>
	[SerializeField]
	private CustomInputModule _inputModule;
	/// <summary> 強制的に横持ち設定するかどうかを表示するダイアログ </summary>
	[SerializeField]
	private NotificationDialog _forciblyAsSetSidewaysDialog;
	/// <summary> 選択ボタンを押せる間隔 </summary>
	private float[] _inputTimers = new float[8];
	/// <summary> プレイヤー人数 </summary>
	private int _maxPlayerCount = 8;
	/// <summary> 使用中のキャラクターID </summary>
	private int[] _usedCharacterIds = new int[8]{ INVALID_CHARACTER, INVALID_CHARACTER, INVALID_CHARACTER, INVALID_CHARACTER, INVALID_CHARACTER, INVALID_CHARACTER, INVALID_CHARACTER, INVALID_CHARACTER };
	/// <summary> 使用されているチーム </summary>
	private bool[] _selectedTeams = new bool[7];
	/// <summary> キャラクター情報の表示位置 </summary>
	private int[] _dispIndices;
	#endregion // 変数

	#region プロパティ
	/// <summary>
	/// True only while the machine sits in MAIN, not while opening, showing the dialog, closed, or
	/// after every slot has fixed.
	/// </summary>
	public bool isMainState
	{
		get { return fsm.isState( STATE.MAIN ); }
	}
	#endregion // プロパティ

	#region MONO
	/// <summary>
	/// 初期化
	/// </summary>
	protected override void Awake()
	{
		// CLOSE and All_FIX register no handlers, so nothing runs there until another call changes
		// the state; MAIN and DIALOG do all their work in exec callbacks.
		fsm.init( new IFsmState[] {
			new FsmState( STATE.CLOSE,				null,			null,			null ),
			new FsmState( STATE.OPEN,	entryOpen,		execOpen,		exitOpen ),
			new FsmState( STATE.MAIN,				null,			execMain,		null ),
			new FsmState( STATE.All_FIX,			null,			null,			null ),
			new FsmState( STATE.DIALOG,				null,			execDialog,		null ),
		} );
	}
	#endregion // MONO

	#region PUBLIC
	/// <summary>
	/// 初期化
	/// 戻す対象などを登録
	/// </summary>
	public override void init()
	{
		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		// Player 1 is always set up even if the scene parameters hold no entry for it; every other
		// slot is set up only when characterParams has that index.
		for( int playerIndex = 0; playerIndex < _maxPlayerCount; playerIndex++ ) {
			if( playerIndex != PLAYER1_INDEX ) {
				if( !gameSceneManager.param.characterParams.isValidIndex( playerIndex ) ) {
					continue;
				}
			}
			if( !_playerInfos.isValidIndex( playerIndex ) ) {
				continue;
			}

			CharacterSelectPlayerInfo playerInfo = _playerInfos[playerIndex];
			if( playerInfo == null ) {
				continue;
			}

			// Each info learns its owning panel and slot index here; the viewer is initialised
			// only once, so calling init again does not re-run viewer setup.
			playerInfo.init( this, playerIndex );

			CharacterSelectObjectViewer viewer = _characterViewers[playerIndex];
			if( viewer == null ) {
				continue;
			}
			if( !viewer.isInit ) {
				viewer.init( playerIndex );
			}
		}
	}

	/// <summary>
	/// リセット開始
	/// </summary>
	public void reset()
	{
		// All eight repeat timers are cleared, not just the active ones, so a slot enabled later
		// starts with no leftover delay.
		for( int playerIndex = 0; playerIndex < 8; playerIndex++ ) {
			_inputTimers[playerIndex] = 0.0f;
		}
		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// NPC joining counts as allowed for any NPC type other than NONE; resetPlayerInfo uses it
		// to open non-human slots as COM rather than NONE.
		bool isJoinNPC = ( gameSceneManager.param.localBattleRuleParam.npcType != MoveSceneParam.LocalBattleRuleParam.NPC_TYPE.NONE );
		bool useTeam = gameSceneManager.param.ruleParam.getRuleFlag( MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE );

		for( int playerIndex = 0; playerIndex < _maxPlayerCount; playerIndex++ ) {
			if( !gameSceneManager.param.characterParams.isValidIndex( playerIndex ) ) {
				continue;
			}

			// Player 1 is always treated as human; any other slot is human only if its stored
			// control type is PLAYER and its pad is connected, so a disconnected pad turns that
			// slot into COM or NONE.
			bool isPlayer = true;
			if( playerIndex != PLAYER1_INDEX ) {
				if( gameSceneManager.param.characterParams[playerIndex].controlType != BattleDef.CONTROL_TYPE.PLAYER || !SingletonBaseWithGameObject<InputAdapter>.getInstance().isConnected( playerIndex ) ) {
					isPlayer = false;
				}
			}
			if( _playerInfos == null || !_playerInfos.isValidIndex( playerIndex ) || _characterViewers == null || !_characterViewers.isValidIndex( playerIndex ) || !gameSceneManager.param.characterParams.isValidIndex( playerIndex ) ) {
				continue;
			}

			int teamId = BattleDef.INVALID_MULTIPLAY_TEAM;	// 無効値で埋めておく

			// チーム対戦をする場合だけ、チーム情報をセットしてから情報を更新する
			// (シーン遷移でチーム対戦かどうか関係なくリセットするため)
			if( useTeam ) {
				teamId = gameSceneManager.param.multiplayParam.playerParams[playerIndex].team;
				// Example: with team battle on and no stored team, slot 3 gets 3 % 2 = 1, so unset
				// slots alternate between teams 0 and 1.
				if( teamId == BattleDef.INVALID_MULTIPLAY_TEAM ) {
					// 対応するプレイヤーの値を初期値とする
					teamId = playerIndex % 2;
				}
			}

			resetPlayerInfo( playerIndex, _playerInfos[playerIndex], _characterViewers[playerIndex], isPlayer, teamId, isJoinNPC );
		}

		// プレイヤー最大人数に満たないキャラ選択Infoは、非表示にする
		for( int playerIndex = _maxPlayerCount; playerIndex < _playerInfos.Length; playerIndex++ ) {
			if( !_playerInfos.isValidIndex( playerIndex ) ) {
				continue;
			}
			CharacterSelectPlayerInfo infoPanel = _playerInfos[playerIndex];
			if( infoPanel == null ) {
				continue;
			}
			infoPanel.gameObject.SetActive( false );
		}
	}
	/// <summary>
	/// 選択されたプレイヤー情報をシーンパラメータに設定
	/// </summary>
	public void setPlayerInfo()
	{
		GameSceneManager gameScene = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		CharacterDataManager charaData = SingletonBase<CharacterDataManager>.getInstance();
		LocaleManager localeManager = SingletonBase<LocaleManager>.getInstance();

		// slotIndex is the next write position in the scene parameters and advances only for
		// PLAYER, COM and NONE infos, so results are packed from slot 0 in panel order.
		int playerCount = 0;
		int npcCount = 0;
		int slotIndex = 0;
		// チーム対戦かどうかの取得
		bool useTeam = gameScene.param.ruleParam.getRuleFlag( MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE );

		// 情報を詰めるので、いったんリセットする
		gameScene.param.resetCharacterParams();
		// Character params, multiplay params and items are all cleared before packing, so
		// positions past the last packed slot keep their reset values.
		gameScene.param.multiplayParam.reset();
		gameScene.param.resetItems();
		for( int playerIndex = 0; playerIndex < _maxPlayerCount; playerIndex++ ) {
			CharacterSelectPlayerInfo infoPanel = _playerInfos[playerIndex];
			if( infoPanel == null ) {
				continue;
			}
			// 解決した後では遅いので、先に値を突っ込んでおく
			infoPanel.setSelectedCharacterId();
			infoPanel.setSelectedTopknotId();

			MoveSceneParam.CharacterParam characterParam = infoPanel.characterParam;
			// statusId falls back to 0 when the selected character has no info entry.
			CharacterInfoDataTable.CharacterInfoData characterInfo = charaData.getCharacterInfo( characterParam.characterId );
			characterParam.statusId = 0;
			if( characterInfo != null ) {
				characterParam.statusId = characterInfo.normalStatusId;
			}
			// playerCount counts PLAYER and COM entries and npcCount only COM; NONE takes a
			// position but counts toward neither. Example: PLAYER, COM, NONE, PLAYER fills slots 0
			// to 3 with playerCount 3 and npcCount 1.
			switch( characterParam.controlType ) {
			case BattleDef.CONTROL_TYPE.PLAYER:	// プレイヤー
				gameScene.param.characterParams[slotIndex] = characterParam;
				gameScene.param.items[slotIndex] = infoPanel.playerItem;
				// プレイヤー名称の取得
				if( localeManager != null ) {
					// The name key is chosen by the packed slot index, not the panel index, so
					// names follow the compacted order.
					gameScene.param.multiplayParam.playerParams[slotIndex].playerName = localeManager.tbl.getLocaleDataVal( BattleDef.DISP_PLAYER_INDEX_LOCALE_KEYS[slotIndex] );
				}
				// チーム
				if( useTeam ) {
					gameScene.param.multiplayParam.playerParams[slotIndex].team = infoPanel.getSelectedTeamId();
				}

				playerCount++;
				slotIndex++;
				break;
			case BattleDef.CONTROL_TYPE.COM:	// ＣＯＭ
				gameScene.param.characterParams[slotIndex] = characterParam;
				gameScene.param.items[slotIndex] = infoPanel.playerItem;
				// プレイヤー名称の取得
				if( localeManager != null ) {
					gameScene.param.multiplayParam.playerParams[slotIndex].playerName = localeManager.tbl.getLocaleDataVal( BattleDef.DISP_PLAYER_INDEX_LOCALE_KEYS[slotIndex] );
				}
				// チーム
				if( useTeam ) {
					gameScene.param.multiplayParam.playerParams[slotIndex].team = infoPanel.getSelectedTeamId();
				}

				npcCount++;
				playerCount++;
				slotIndex++;
				break;
			case BattleDef.CONTROL_TYPE.NONE:	// 乱入プレイヤー待ち
				gameScene.param.characterParams[slotIndex] = characterParam;
				gameScene.param.items[slotIndex] = infoPanel.playerItem;
				gameScene.param.multiplayParam.playerParams[slotIndex].team = BattleDef.INVALID_MULTIPLAY_TEAM;		// 無効値で埋めておく

				slotIndex++;
				break;
			}
		}
		gameScene.param.playerCount = playerCount;
		gameScene.param.npcCount = npcCount;
	}

	/// <summary>
	/// シーン完了時の処理
	/// </summary>
	public void onMoveScene()
	{
		if( _characterViewers == null ) {
			return;
		}
		// Walks every viewer, not just the first _maxPlayerCount, so models in viewers disabled by
		// setPlayerCount are also returned.
		for( int i = 0; i < _characterViewers.Length; i++ ) {
			CharacterSelectObjectViewer viewer = _characterViewers[i];
			if( viewer == null ) {
				continue;
			}
			viewer.returnCharacterModel();
		}
	}

	/// <summary>
	/// 登録プレイヤー数の設定
	/// </summary>
	/// <param name="playerCount">プレイヤー数</param>
	public void setPlayerCount( int playerCount )
	{
		// Later per-slot loops stop at this count, so it must be set before init and reset to
		// cover the intended slots.
		_maxPlayerCount = playerCount;
		seActivePanelBytMaxPlayerCount( _maxPlayerCount );
	}

	/// <summary>
	/// プレイヤーの枠と、キャラクターが生成される枠と、PadIndexを合わせる
	/// </summary>
	public void setPadIndex( int playerIndex, int padIndex )
	{
		if( _characterViewers == null || !_characterViewers.isValidIndex( playerIndex ) ) {
			return;
		}
		CharacterSelectObjectViewer viewer = _characterViewers[playerIndex];
		if( viewer == null ) {
			return;
		}
		// Only the viewer records the pad; the info panel at the same index is left as it is.
		viewer.setPadIndex( padIndex );
	}
	/// <summary>
	/// 音声再生中か
	/// </summary>
	/// <returns> true : 一人でも再生中 false : 全員終了している</returns>
	public bool isPlayingVoices()
	{
		for( int playerIndex = 0; playerIndex < _maxPlayerCount; playerIndex++ ) {
			if( !_playerInfos.isValidIndex( playerIndex ) ) {
				continue;
			}
			CharacterSelectPlayerInfo playerInfo = _playerInfos[playerIndex];
			if( playerInfo == null ) {
				continue;
			}

			// Stops at the first slot still playing; slots past _maxPlayerCount are never checked.
			if( playerInfo.isPlayingVoice() ) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// 音声のフェードアウト
	/// </summary>
	public void voiceFadeOut()
	{
		for( int playerIndex = 0; playerIndex < _maxPlayerCount; playerIndex++ ) {
			if( !_playerInfos.isValidIndex( playerIndex ) ) {
				continue;
			}
			CharacterSelectPlayerInfo playerInfo = _playerInfos[playerIndex];
			if( playerInfo == null ) {
				continue;
			}
			playerInfo.voiceFadeOut();
		}
	}

	#region キャラクター操作
	/// <summary>
	/// ControlTypeがNONEの場合とコントロールプレイヤー以下で操作しているプレイヤー以外でCOM状態の要素を選択可能状態に戻す処理
	/// </summary>
	public void searchNextControlInfo()
	{
		// Acts only once player 1's effective info, which may be another slot it is driving, is
		// fixed; the hand-off itself is done by that info.
		CharacterSelectPlayerInfo characterInfo = getControlPlayerInfo( PLAYER1_INDEX );
		if( characterInfo != null && characterInfo.isFix ) {
			characterInfo.searchNextControlInfo();
		}
	}
	/// <summary>
	/// ControlTypeがNONEの場合とコントロールプレイヤー以下で操作しているプレイヤー以外でCOM状態の要素を選択可能状態に戻す処理
	/// </summary>
	/// <param name="controlPlayerIndex">操作しているプレイヤーのインデックス</param>
	public bool searchNextControlInfo( int controlPlayerIndex )
	{
		if( _playerInfos == null ) {
			return false;
		}
		// Slot 0 is skipped; the first unfixed slot from 1 upward whose control type is COM or
		// NONE is handed to controlPlayerIndex, and false means no such slot remains.
		for( int playerIndex = 1; playerIndex < _maxPlayerCount; playerIndex++ ) {
			if( !_playerInfos.isValidIndex( playerIndex ) ) {
				continue;
			}
			CharacterSelectPlayerInfo characterInfo = _playerInfos[playerIndex];
			if( characterInfo == null ) {
				continue;
			}
			if( characterInfo.isFix ) {
				continue;
			}

			if( characterInfo.characterParam.controlType != BattleDef.CONTROL_TYPE.COM
			&&	characterInfo.characterParam.controlType != BattleDef.CONTROL_TYPE.NONE ) {
				continue;
			}
			characterInfo.setControl( controlPlayerIndex );
			return true;
		}
		return false;
	}
	/// <summary>
	/// ControlTypeがNONEの情報を選択可能か
	/// </summary>
	/// <param name="playerIndex">情報の操作プレイヤーのインデックス</param>
	public bool canFixNonePlayer( int playerIndex )
	{
		if( _playerInfos == null ) {
			return false;
		}
		// Starts at 1 so the slot being decided is counted along with each fixed NONE slot.
		// Example: with four slots and one fixed NONE, 4 - 2 = 2 meets MIN_BATTLE_PLAYER; with two
		// fixed NONE, 4 - 3 = 1 fails.
		int npcCount = 1;
		for( int validPlayerIndex = 0; validPlayerIndex < _maxPlayerCount; validPlayerIndex++ ) {
			if( !_playerInfos.isValidIndex( validPlayerIndex ) ) {
				continue;
			}
			CharacterSelectPlayerInfo characterInfo = _playerInfos[validPlayerIndex];
			if( characterInfo == null ) {
				continue;
			}
			if( !characterInfo.isFix ) {
				continue;
			}
			if( characterInfo.characterParam.controlType == BattleDef.CONTROL_TYPE.NONE ) {
				npcCount++;
			}
		}
		// NONEをプレイヤーに変更したあと、対戦を進行できるかどうか
		if( ( _maxPlayerCount - npcCount ) < MIN_BATTLE_PLAYER ) {
			return false;
		}
		// Passing the head-count check still requires the team check.
		return canFixSelectedParam( playerIndex );
	}

	/// <summary>
	/// 選択された情報が選択可能か(チーム対戦時にチーム数0にならないか)
	/// </summary>
	/// <param name="playerIndex">情報の操作プレイヤーのインデックス</param>
	public bool canFixSelectedParam( int playerIndex )
	{
		if( _playerInfos == null ) {
			return false;
		}

		// Without team battle any choice is accepted; the checks below run only under team rules.
		bool isUseTeam = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.ruleParam.getRuleFlag( MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE );

		// チーム制の場合はチーム情報について検証を行う必要がある
		if( !isUseTeam ) {
			return true;
		}

		// 使用中のチームフラグをクリア
		for( int i = 0; i < _selectedTeams.Length; i++ ) {
			_selectedTeams[i] = false;
		}

		// Starts at the other slots' count and drops by one for each slot that is null or is
		// another slot not yet fixed; the caller's own slot is counted whether fixed or not.
		int fixedValidPlayerCount = _maxPlayerCount - 1;	// 自分自身は除外する
		for( int validPlayerIndex = 0; validPlayerIndex < _maxPlayerCount; validPlayerIndex++ ) {
			if( !_playerInfos.isValidIndex( validPlayerIndex ) ) {
				continue;
			}
			CharacterSelectPlayerInfo characterInfo = _playerInfos[validPlayerIndex];
			if( characterInfo == null || ( !characterInfo.isFix && validPlayerIndex != playerIndex ) ) {		// 決定済みではない & 自分自身ではない
				fixedValidPlayerCount--;
				continue;
			}

			if( characterInfo.characterParam.controlType == BattleDef.CONTROL_TYPE.NONE ) {					// NONEのものは検索対象外
				continue;
			}

			// Team indices outside the seven flags are ignored rather than counted.
			int teamIndex = characterInfo.teamController.getDataIndex();
			if( !_selectedTeams.isValidIndex( teamIndex ) ) {
				continue;
			}
			// 設定されたチームフラグを立てる
			_selectedTeams[teamIndex] = true;
		}

		// 使われているチーム数
		int teamCount = 0;
		for( int i = 0; i < _selectedTeams.Length; i++ ) {
			if( _selectedTeams[i] ) {
				teamCount++;
			}
		}
		// 全員NONEである場合 または 1チームしか使用されていない場合はSTARTを選択可能にしない
		if( fixedValidPlayerCount == _maxPlayerCount - 1 && teamCount <= 1 ) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// 選択したキャラクターIDを保存する
	/// </summary>
	/// <param name="selectedCharacterIndex">選択したキャラクターID</param>
	/// <param name="characterIndex">キャラクターが配置されているインデックス</param>
	public void setUsedCharacter( int selectedCharacterIndex, int characterIndex )
	{
		// Out-of-range slots are ignored silently; storing INVALID_CHARACTER frees a slot's
		// character.
		if( _usedCharacterIds == null || !_usedCharacterIds.isValidIndex( characterIndex ) ) {
			return;
		}
		_usedCharacterIds[characterIndex] = selectedCharacterIndex;
	}
	/// <summary>
	/// フィックス可能なプレイヤーが選択するキャラクターIDの解除
	/// </summary>
	/// <param name="characterIndex">キャラクターが配置されているインデックス</param>
	/// <param name="controlPlayerIndex">キャラクターのコントロールを行う情報のプレイヤーインデックス</param>
	/// <returns></returns>
	public bool unFixCharacter( int characterIndex, int controlPlayerIndex )
	{
		// 自分自身の解除はできない
		if( characterIndex == controlPlayerIndex ) {
			return false;
		}
		if( _playerInfos == null ) {
			return false;
		}

		// The released slot's character is freed first, so getUnusedCharacterId can hand it out
		// again.
		setUsedCharacter( INVALID_CHARACTER, characterIndex );
		// 解除することで開始できないパターンもある
		for( int playerIndex = characterIndex; playerIndex >= 0; playerIndex-- ) {
			if( !_playerInfos.isValidIndex( playerIndex ) ) {
				continue;
			}
			CharacterSelectPlayerInfo characterInfo = _playerInfos[playerIndex];
			if( characterInfo == null ) {
				continue;
			}
			if( !characterInfo.isFix ) {
				continue;
			}
			// ＣＯＭでもNONEでもない場合
			if( characterInfo.characterParam.controlType != BattleDef.CONTROL_TYPE.COM
			&&	characterInfo.characterParam.controlType != BattleDef.CONTROL_TYPE.NONE ) {
				continue;
			}
			characterInfo.unFix( controlPlayerIndex );
			return true;
		}
		_playerInfos[controlPlayerIndex].unFix( controlPlayerIndex );
		return true;
	}
	/// <summary>
	/// 使用するキャラクターを変更
	/// </summary>
	/// <param name="selectedCharacterId">選択されたキャラクターのID</param>
	/// <param name="characterIndex">選択したインデックス</param>
	public void changeCOMCharacter( int selectedCharacterId, int characterIndex )
	{
		// The new pick is recorded first, so both the clash scan and getUnusedCharacterId see it.
		setUsedCharacter( selectedCharacterId, characterIndex );

		if( _usedCharacterIds == null || !_usedCharacterIds.isValidIndex( characterIndex ) ) {
			return;
		}
		for( int playerIndex = 0; playerIndex < _maxPlayerCount; playerIndex++ ) {
			CharacterSelectPlayerInfo characterInfo = _playerInfos[playerIndex];
			// Each fixed COM slot holding the same character index moves to the lowest free index;
			// the array is updated before the next lookup, so two clashing COM slots receive
			// different indices.
			if( _usedCharacterIds[playerIndex] == selectedCharacterId ) {
				// コントロールがＣＯＭでフィックスされている
				if( characterInfo.characterParam.controlType == BattleDef.CONTROL_TYPE.COM && characterInfo.isFix ) {
					int unUsedCharcterId = getUnusedCharacterId();
					_usedCharacterIds[playerIndex] = unUsedCharcterId;
					characterInfo.setCharacter( unUsedCharcterId );
					characterInfo.setSelectedCharacterId();
				}
			}
		}
	}
	#endregion // キャラクター操作

	#region 情報取得系
	/// <summary>
	/// プレイヤー操作情報を取得
	/// </summary>
	public CharacterSelectPlayerInfo getControlPlayerInfo( int index )
	{
		if( _playerInfos == null || !_playerInfos.isValidIndex( index ) ) {
			return null;
		}
		CharacterSelectPlayerInfo playerInfo = _playerInfos[index];
		if( playerInfo == null ) {
			return null;
		}

		// Other slots, and player 1 before it fixes, simply get their own info.
		if( index != PLAYER1_INDEX || !playerInfo.isFix ) {
			return playerInfo;
		}
		// 他のプレイヤー情報を操作している場合はそちらを返す
		for( int i = 0; i < _maxPlayerCount; i++ ) {
			if( i == PLAYER1_INDEX ) {
				continue;
			}
			if( !_playerInfos.isValidIndex( i ) ) {
				continue;
			}
			CharacterSelectPlayerInfo playerInfo2 = _playerInfos[i];
			if( playerInfo2 == null ) {
				continue;
			}
			if( playerInfo2.controlPlayer == index ) {
				return _playerInfos[i];
			}
		}
		return _playerInfos[index];
	}

	/// <summary>
	/// 表示位置に対応するキャラクター情報を取得
	/// </summary>
	/// <param name="index">表示位置のインデックス</param>
	public CharacterSelectPlayerInfo getCharacterInfo( int index )
	{
		// Display positions map to slot indices through _dispIndices; null comes back while it is
		// unset or when the stored value is not a valid slot, as after close fills it with
		// INVALID_DISP_INDEX.
		if( _dispIndices == null || !_dispIndices.isValidIndex( index ) ) {
			return null;
		}
		int playerIndex = _dispIndices[index];
		if( _playerInfos == null || !_playerInfos.isValidIndex( playerIndex ) ) {
			return null;
		}
		return _playerInfos[playerIndex];
	}

	#region ICharacterDataController インターフェイス
	// 数
	// ゲームシーンにおいて、キャラクター差し替えが発生しないのでDataTableのキャラクター数、
	// 或いは、CharacterデータマネージャーのElementCount等、好きに返す
	public int getCharacterDataLength()
	{
		// Reports 0 while CharacterDataManager is unavailable.
		CharacterDataManager characterManager = SingletonBase<CharacterDataManager>.getInstance();
		if( characterManager == null ) {
			return 0;
		}
		return characterManager.getTotalCharacterCount();
	}

	public int getTopknotDataLength()
	{
		CharacterDataManager characterManager = SingletonBase<CharacterDataManager>.getInstance();
		if( characterManager == null ) {
			return 0;
		}
		return characterManager.getTotalTopknotCount();
	}

	// 取得
	public CharacterInfoDataTable.CharacterInfoData getCharacterData( int id )
	{
		CharacterDataManager characterManager = SingletonBase<CharacterDataManager>.getInstance();
		if( characterManager == null ) {
			return null;
		}
		// id is treated as a position in the manager's sorted character order, not as a raw
		// CharacterID.
		return characterManager.getCharacterInfoFromSorted( id );
	}

	public TopKnotInfoDataTable.TopKnotInfoData getTopKnotData( CharacterDataManager.TopKnotID topKnotId )
	{
		CharacterDataManager characterManager = SingletonBase<CharacterDataManager>.getInstance();
		if( characterManager == null ) {
			return null;
		}
		return characterManager.getTopKnotInfo( topKnotId );
	}

	public TopKnotInfoDataTable.TopKnotInfoData getTopKnotDataByTotalIndex( int totalTopKnotIndex )
	{
		CharacterDataManager characterManager = SingletonBase<CharacterDataManager>.getInstance();
		if( characterManager == null ) {
			return null;
		}
		return characterManager.getTopKnotInfoByTotalIndex( totalTopKnotIndex );
	}
	#endregion // ICharacterDataController インターフェイス

	#endregion // 情報取得系

	/// <summary>
	/// 表示
	/// </summary>
	/// <param name="prevPanel">前のパネル</param>
	public override void show( PanelButtonSelector prevPanel )
	{
		// base.show runs first, then the caption is reset to index 0.
		base.show( prevPanel );
		setCaption( 0 );
	}

	/// <summary>
	/// 閉じる
	/// </summary>
	public override void close()
	{
		base.close();
		// Display mappings are invalidated before entering CLOSE, so getCharacterInfo returns null
		// until they are set again.
		if( _dispIndices != null ) {
			for( int i = 0; i < _dispIndices.Length; i++ ) {
				_dispIndices[i] = INVALID_DISP_INDEX;
			}
		}
		fsm.setState( STATE.CLOSE );
	}

	public void openForciblyAsSetSidewaysDialog()
	{
		if( _forciblyAsSetSidewaysDialog == null ) {
			return;
		}
		// Entering DIALOG suspends the main per-slot polling; execDialog returns to MAIN once the
		// dialog is no longer open.
		_forciblyAsSetSidewaysDialog.open( 0 );
		fsm.setState( STATE.DIALOG );
	}
	/// <summary>
	/// キャンセル波及処理
	/// </summary>
	public void onCancelCharacterSelect()
	{
		if( _scene == null ) {
			return;
		}

		_scene.onCancelCharacterSelect();
	}
	/// <summary>
	/// キャンセルSE再生
	/// </summary>
	public void playCancelSE()
	{
		UIUtility.playUISE( "SE_sys_cmn_01" );
	}
	/// <summary>
	/// 選択不可能時のSE再生
	/// </summary>
	public void playInactiveSE()
	{
		UIUtility.playUISE( "SE_sys_cmn_03" );
	}

	#region キャラクター選択オブジェクトビューワー
	/// <summary>
	/// 乱入ボタンの表示非表示
	/// </summary>
	/// <param name="playerIndex">プレイヤーのインデックス</param>
	/// <param name="isActive">表示非表示のフラグ</param>
	/// <param name="isNone">NONEの場合はテキストのみ表示非表示にする</param>
	public void setSubmitObjectsActive( int playerIndex, bool isActive, bool isNone = false )
	{
		if( _characterViewers == null || !_characterViewers.isValidIndex( playerIndex ) ) {
			return;
		}
		CharacterSelectObjectViewer objectViewer = _characterViewers[playerIndex];
		if( objectViewer == null ) {
			return;
		}
		// setSubmitObjectsActiveにおいて、isActive = false はNONEの場合にあたる
		if( isNone ) {
			objectViewer.setActiveSubmitText( isActive );
			return;
		}

		// isActive = true で呼ばれた場合、そのままisActiveを代入すると当たり判定が表示されるため、その対処を行う
		if( _playerInfos == null || !_playerInfos.isValidIndex( playerIndex ) ) {
			return;
		}
		CharacterSelectPlayerInfo playerInfo = _playerInfos[playerIndex];
		if( playerInfo == null ) {
			return;
		}
		objectViewer.setActiveSubmitObjects( isActive, (TeamInfoTypedef.TEAM_TYPE)playerInfo.getSelectedTeamId() );
	}

	/// <summary>
	/// キャラクター変更
	/// </summary>
	/// <param name="playerId">変更するプレイヤー</param>
	/// <param name="characterId">変更するキャラクター</param>
	public void changeCharacterResource( int playerId, int characterId )
	{
		// characterId is a sorted-list position here; negative values are rejected, and it is
		// converted through the info data to a real CharacterID before the viewer builds the
		// model.
		if( _scene == null || _characterViewers == null || !_characterViewers.isValidIndex( playerId ) || characterId < 0 ) {
			return;
		}
		CharacterDataManager characterDataManager = SingletonBase<CharacterDataManager>.getInstance();
		if( characterDataManager == null ) {
			return;
		}

		CharacterInfoDataTable.CharacterInfoData characterInfoData = characterDataManager.getCharacterInfoFromSorted( characterId );
		if( characterInfoData == null ) {
			return;
		}

		CharacterSelectObjectViewer characterViewer = _characterViewers[playerId];
		if( characterViewer == null ) {
			return;
		}

		characterViewer.createCharacter( CharacterDataManager.getCharacterId( characterInfoData ) );
	}

	/// <summary>
	/// トップノット変更
	/// </summary>
	/// <param name="playerIndex">変更するプレイヤー</param>
	/// <param name="topKnotId">変更するトップノットのカテゴリとId</param>
	public void changeTopKnotResource( int playerIndex, CharacterDataManager.TopKnotID topKnotId )
	{
		if( _scene == null || _characterViewers == null || !_characterViewers.isValidIndex( playerIndex ) ) {
			return;
		}
		CharacterDataManager characterManager = SingletonBase<CharacterDataManager>.getInstance();
		if( characterManager == null ) {
			return;
		}

		// Unlike character changes, the topknot is looked up by its full ID, and the viewer
		// receives its pack, prefab and rod flag.
		TopKnotInfoDataTable.TopKnotInfoData topKnotInfoData = characterManager.getTopKnotInfo( topKnotId );
		if( topKnotInfoData == null ) {
			return;
		}
		CharacterSelectObjectViewer characterViewer = _characterViewers[playerIndex];
		if( characterViewer == null ) {
			return;
		}

		characterViewer.createTopknot( topKnotInfoData.topKnotPack, topKnotInfoData.topKnotPrefab, topKnotInfoData.rodEnable );
	}

	/// <summary>
	/// プレイヤー参加状態の設定
	/// </summary>
	/// <param name="playerId">プレイヤーId</param>
	/// <param name="isJoin">参加しているかどうか</param>
	/// <param name="isTeam">チーム対戦かどうか</param>
	public void setCharacterJoinState( int playerId, bool isJoin, bool isTeam )
	{
		if( _characterViewers == null || !_characterViewers.isValidIndex( playerId ) ) {
			return;
		}
		CharacterSelectObjectViewer characterViewer = _characterViewers[playerId];
		if( characterViewer == null ) {
			return;
		}
		// The team comes from getControlPlayerInfo, so for a fixed player 1 it is the team of the
		// slot player 1 is now driving.
		characterViewer.setJoinState( isJoin, isTeam, (TeamInfoTypedef.TEAM_TYPE)getControlPlayerInfo( playerId ).getSelectedTeamId() );
	}

	public void dispAllTeamUIs( int playerIndex, TeamInfoTypedef.TEAM_TYPE team )
	{
		// Applies team colour, emblem and emblem tint in that order for one slot.
		dispTeamColor	( playerIndex, team );
		dispTeamEmblem	( playerIndex, team );
		setEmblemColor	( playerIndex, team );
	}

	/// <summary>
	/// チームの色の設定
	/// </summary>
	/// <param name="playerIndex">プレイヤーのインデックス</param>
	/// <param name="team">チームの色データ</param>
	public void dispTeamColor( int playerIndex, TeamInfoTypedef.TEAM_TYPE team )
	{
		if( _characterViewers == null || !_characterViewers.isValidIndex( playerIndex ) ) {
			return;
		}
		CharacterSelectObjectViewer characterViewer = _characterViewers[playerIndex];
		if( characterViewer == null ) {
			return;
		}
		characterViewer.dispTeamColor( team );
	}

	/// <summary>
	/// チームのエンブレムの設定
	/// </summary>
	/// <param name="playerIndex">プレイヤーのインデックス</param>
	/// <param name="team">チームの色データ</param>
	public void dispTeamEmblem( int playerIndex, TeamInfoTypedef.TEAM_TYPE team )
	{
		if( _characterViewers == null || !_characterViewers.isValidIndex( playerIndex ) ) {
			return;
		}
		CharacterSelectObjectViewer characterViewer = _characterViewers[playerIndex];
		if( characterViewer == null ) {
			return;
		}
		characterViewer.dispTeamEmblem( team );
	}

	/// <summary>
	/// エンブレムのカラーを変更
	/// </summary>
	/// <param name="playerIndex">エンブレムを変更するプレイヤーのインデックス</param>
	public void setEmblemColor( int playerIndex, TeamInfoTypedef.TEAM_TYPE team )
	{
		if( _characterViewers == null || !_characterViewers.isValidIndex( playerIndex ) ) {
			return;
		}
		CharacterSelectObjectViewer characterViewer = _characterViewers[playerIndex];
		if( characterViewer == null ) {
			return;
		}
		characterViewer.setEmblemColor( team );
	}

	/// <summary>
	/// エンブレムのカラーをデフォルトに変更
	/// </summary>
	/// <param name="playerIndex">エンブレムを変更するプレイヤーのインデックス</param>
	public void setDefaultEmblemColor( int playerIndex )
	{
		if( _characterViewers == null || !_characterViewers.isValidIndex( playerIndex ) ) {
			return;
		}
		CharacterSelectObjectViewer characterViewer = _characterViewers[playerIndex];
		if( characterViewer == null ) {
			return;
		}
		characterViewer.setDefaultEmblemColor();
	}

	/// <summary>
	/// キャラクターの回転処理
	/// </summary>
	/// <param name="playerIndex">キャラクター回転処理を行うプレイヤー</param>
	/// <param name="isCharacterSelect">キャラクターが選択中かどうか</param>
	public void rotateCharacter( int playerIndex, bool isCharacterSelect )
	{
		if( _characterViewers == null || !_characterViewers.isValidIndex( playerIndex ) ) {
			return;
		}
		CharacterSelectObjectViewer charaaterViewer = _characterViewers[playerIndex];
		if( charaaterViewer == null ) {
			return;
		}
		charaaterViewer.rotateCharacter( isCharacterSelect );
	}
	#endregion // キャラクター選択オブジェクトビューワー

	/// <summary>
	/// プレイヤーの最大人数に応じて対象のキャラクター選択オブジェクトビューワーをSetActiveする
	/// </summary>
	/// <param name="maxPlayerCount">プレイヤー最大人数</param>
	private void seActivePanelBytMaxPlayerCount( int maxPlayerCount )
	{
		if( _characterViewers == null ) {
			return;
		}
		// viewerIndex is shared by both loops: the first enables viewers below the smaller of
		// maxPlayerCount and the viewer count, and the second disables the rest. Example: a count
		// of 3 with eight viewers enables 0 to 2 and disables 3 to 7.
		int viewerIndex = 0;
		for( ; viewerIndex < maxPlayerCount && viewerIndex < _characterViewers.Length; viewerIndex++ ) {
			CharacterSelectObjectViewer characterViewer = _characterViewers[viewerIndex];
			if( characterViewer == null ) {
				continue;
			}
			characterViewer.gameObject.SetActive( true );
		}
		for( ; viewerIndex < _characterViewers.Length; viewerIndex++ ) {
			CharacterSelectObjectViewer characterViewer = _characterViewers[viewerIndex];
			if( characterViewer == null ) {
				continue;
			}
			characterViewer.gameObject.SetActive( false );
		}
	}
	/// <summary>
	/// 強制的に横持ち設定するかどうかを表示するダイアログが表示中かどうか
	/// </summary>
	/// <returns>true.表示中 / false.表示中でない</returns>
	public bool isOpenForciblyAsSetSidewaysDialog()
	{
		return ( _forciblyAsSetSidewaysDialog != null ) && _forciblyAsSetSidewaysDialog.isOpen;
	}
	/// <summary>
	/// 強制的に横持ちに設定する
	/// </summary>
	public void forciblyAsSetSideways()
	{
		// Switches every pad assignment to single mode through InputAdapter; the panel's state
		// machine is not changed here.
		SingletonBaseWithGameObject<InputAdapter>.getInstance().setAllAssignmentModeSingle();
	}
	/// <summary>
	/// 開く遷移
	/// </summary>
	protected override FsmSystem.ACTION execOpen( FsmSystem fsm )
	{
		// Runs the base opening step, then ends this frame's processing.
		base.execOpen( fsm );
		return FsmSystem.ACTION.END;
	}

	#endregion // PUBLIC

	#region PRIVATE
	private FsmSystem.ACTION execMain( FsmSystem fsm )
	{
		// The all-fixed check runs before any input, so in the frame the last slot fixes, the
		// scene is told and the machine parks in All_FIX, where no handler runs.
		if( isAllPlayerFix() ) {
			_scene.onAllPlayerFix();
			fsm.setState( STATE.All_FIX );
			return FsmSystem.ACTION.END;
		}
		if( execDispForciblyAsSetSidewaysDialog() ) {
			return FsmSystem.ACTION.END;
		}

		InputAdapter inputAdapter = SingletonBaseWithGameObject<InputAdapter>.getInstance();
		for( int playerIndex = 0; playerIndex < _maxPlayerCount; playerIndex++ ) {
			// Input from pad N goes to getControlPlayerInfo(N), so after fixing, player 1's
			// presses reach the slot it is driving.
			CharacterSelectPlayerInfo playerInfo = getControlPlayerInfo( playerIndex );
			if( playerInfo == null ) {
				continue;
			}

			// まず未接続であるかどうかのチェックから
			if( playerIndex != PLAYER1_INDEX && !inputAdapter.isConnected( playerIndex ) ) {
				if( playerInfo.characterParam.controlType != BattleDef.CONTROL_TYPE.PLAYER ) {
					// もしNPC加入可にされているなら処理しない
					continue;
				}
				playerInfo.resetState();
				searchNextControlInfo();
			}
			else if( playerIndex != PLAYER1_INDEX && !playerInfo.isJoin ) {
				// 乱入の間はキャラ選択のカーソル移動などはしない(PLAYER１以外)
				if( UIUtility.isInputAny( playerIndex ) ) {
					// Any button on an unjoined pad requests a join instead of moving the cursor.
					playerInfo.requestJoin();
				}
			} else {
				// Cursor movement is handled before buttons, and submit wins over cancel when both
				// arrive in the same frame.
				padUpdate( playerIndex, playerInfo );
				if( UIUtility.isInputSubmit( playerIndex ) ) {
					playerInfo.onSubmit();
				} else if( UIUtility.isInputCancel( playerIndex ) ) {
					playerInfo.onCancel( INVALID_DISP_INDEX );
				}
			}
		}
		return FsmSystem.ACTION.END;
	}
	/// <summary>
	/// 強制横持ち確認ダイアログ表示中の処理
	/// </summary>
	/// <returns>fsmSystem.ACTIONにENDを返す</returns>
	private FsmSystem.ACTION execDialog( FsmSystem fsm )
	{
		// Checked every frame; the panel stays here, with no slot input handled, until the dialog
		// reports it is closed.
		if( !isOpenForciblyAsSetSidewaysDialog() ) {
			fsm.setState( STATE.MAIN );
		}
		return FsmSystem.ACTION.END;
	}
	/// <summary>
	/// パッドのメイン処理
	/// </summary>
	private void padUpdate( int playerIndex, CharacterSelectPlayerInfo playerInfo )
	{
		if( !_inputTimers.isValidIndex( playerIndex ) ) {
			return;
		}
		// カスタムインプットモジュールが反応する待ち時間の減算
		_inputTimers[playerIndex] -= Time.deltaTime;
		// キャラクター選択の上下左右
		MoveDirection inputDirection = UIUtility.getInputDirection( playerIndex );
		if( inputDirection != MoveDirection.None ) {
			if( _inputTimers[playerIndex] <= 0.0f ) {
				playerInfo.updateContents( inputDirection );
				// ボタンを押して間隔を変える
				if( _inputModule != null ) {
					_inputTimers[playerIndex] = _inputModule.inputInterval;
				}
			}
		} else {
			_inputTimers[playerIndex] = 0.0f;
		}
	}

	/// <summary>
	/// プレイヤー情報をブランクする
	/// </summary>
	/// <param name="playerIndex">プレイヤーINdex</param>
	/// <param name="playerInfo">対応するプレイヤー情報</param>
	/// <param name="isPlayer">プレイヤーかどうか</param>
	/// <param name="teamId">チームID</param>
	/// <param name="isJoinNPC">対戦でNPCの加入が許可されているかどうか</param>
	private void resetPlayerInfo( int playerIndex, CharacterSelectPlayerInfo playerInfo, CharacterSelectObjectViewer viewer, bool isPlayer, int teamId, bool isJoinNPC )
	{
		if( playerInfo == null || viewer == null ) {
			return;
		}
		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		MoveSceneParam.CharacterParam characters = gameSceneManager.param.characterParams[playerIndex];
		CharacterDataManager.CharacterID characterId = characters.characterId;
		CharacterDataManager.TopKnotID topKnotId = characters.topKnotId;
		// INVALID_IDだった場合のみ、デフォルト値を代入する
		if( characterId == CharacterDataManager.CharacterID.INVALID_ID ) {
			characterId.contentType = CharacterInfoTypedef.CONTENT_TYPE.BUILTIN;
			characterId.characterId = (byte)playerIndex;
		}
		if( topKnotId == CharacterDataManager.TopKnotID.INVALID_ID ) {
			topKnotId.contentType = TopKnotInfoTypedef.CONTENT_TYPE.BUILTIN;
			topKnotId.topKnotId = 0;
		}

		int characterIndex = 0;
		// Without a scene, the list selection defaults to index 0.
		if( _scene != null ) {
			characterIndex = _scene.getCharacterIndex( characterId );
		}

		if( isPlayer ) {
			playerInfo.open( playerIndex, BattleDef.CONTROL_TYPE.PLAYER, teamId, isJoinNPC );
			// Only human slots record their character in _usedCharacterIds; non-human slots store
			// INVALID_CHARACTER so they never block another slot's choice.
			_usedCharacterIds[playerIndex] = characterIndex;
		} else {
			// isJoinNPC により、選択プレイヤーのコントロール可否が決まる仕様
			if( isJoinNPC ) {
				playerInfo.open( playerIndex, BattleDef.CONTROL_TYPE.COM, teamId, isJoinNPC );
			} else {
				playerInfo.open( playerIndex, BattleDef.CONTROL_TYPE.NONE, teamId, isJoinNPC );
			}
			// For a COM or NONE slot whose stored character's index is already recorded, the list
			// starts on the lowest free index instead; this lookup uses the stored ID, not the
			// defaulted one above.
			int notOpenedCharacterIndex = _scene.getCharacterIndex( gameSceneManager.param.characterParams[playerIndex].characterId );
			if( System.Array.IndexOf( _usedCharacterIds, notOpenedCharacterIndex ) >= 0 ) {
				characterIndex = getUnusedCharacterId();
			}
			_usedCharacterIds[playerIndex] = INVALID_CHARACTER;
		}

		if( playerInfo.characterList != null ) {
			playerInfo.characterList.setSelectType( characterIndex );
		}
		if( playerInfo.topKnotList != null ) {
			playerInfo.topKnotList.setSelectType( topKnotId );
		}
		// Without team battle, teamId stays INVALID_MULTIPLAY_TEAM and is still cast to TEAM_TYPE
		// for the viewer.
		viewer.setJoinState( isPlayer, gameSceneManager.param.ruleParam.getRuleFlag( MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE ), (TeamInfoTypedef.TEAM_TYPE)teamId );
	}
	/// <summary>
	/// 全プレイヤーが操作を完了しているかどうか
	/// </summary>
	private bool isAllPlayerFix()
	{
		if( _playerInfos == null ) {
			return false;
		}
		// Missing or out-of-range infos are skipped, so only present infos must be fixed; with
		// none present the result is true.
		for( int i = 0; i < _maxPlayerCount; i++ ) {
			if( !_playerInfos.isValidIndex( i ) ) {
				continue;
			}
			CharacterSelectPlayerInfo characterInfo = _playerInfos[i];
			if( characterInfo == null ) {
				continue;
			}

			if( !characterInfo.isFix ) {
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// 強制横持ち確認ダイアログを表示したかどうか
	/// </summary>
	/// <returns>true.表示した / false.表示していない</returns>
	private bool execDispForciblyAsSetSidewaysDialog()
	{
		return false;
	}
	/// <summary>
	/// どのプレイヤーでも選択していないキャラクターIDを返す
	/// </summary>
	public int getUnusedCharacterId()
	{
		// Returns the lowest index from 0 to 7 not found in _usedCharacterIds. Example: with 0 and
		// 1 recorded and the rest INVALID_CHARACTER, it returns 2. If all eight are taken, it
		// falls back to DEFAULT_CHARA_ID_MIN, so that index may be shared.
		for( int i = 0; i < DEFAULT_CHARA_ID_MAX; i++ ) {
			// _usedCharacterIdsの中にインデックスiというidが入っていない場合は、そのインデックスは使われていないということ
			if( System.Array.IndexOf( _usedCharacterIds, i ) < 0 ) {
				return i;
			}
		}
		return DEFAULT_CHARA_ID_MIN;
	}
	#endregion // PRIVATE
}
