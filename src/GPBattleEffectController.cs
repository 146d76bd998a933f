/*
 * Drives the MVP highlight and cheer sound for the players during a battle. Call init with the
 * player controller first: without it no player visuals change, although the cheer can still play.
 * startBattle clears the remembered MVPs and switches every player to outline on and rim style
 * off, then opens the gate for MVP events. From then on, each onChangeMvp moves a team's rim style
 * from its previous MVP to the reported player, and a new MVP may trigger a cheer. A timer counted
 * down by update throttles the cheer. The other listener callbacks ignore their events.
 */
using UnityEngine;

public class GPBattleEffectController : GPRuleCrystal.ITeamInfoListener, AbstractGPRule.ITeamInfoListenerBase {
	// 定数群.
	private struct SE {
		// プレイヤーの交代時.
		public const string CHANGE_MVP = "SE_btl_kasnei_07";
	}

	// プレイヤーのコントローラ.
	private PlayerController _player = null;

	// 移動時のMVP歓声の時間.
	private float _moveMvpCheerTimer = 0.0f;

	// 有効かどうか.
	private bool _enable = false;

	/// <summary>
	/// One slot per team, indexed by the team type's int value, each holding a player index or -1
	/// for no MVP; with two slots, any team value other than 0 or 1 is ignored by
	/// setCharaModelRimStyle.
	/// </summary>
	private int[] _mvpPlayerIndices = new int[2];
	//=========================================================================
	// メソッド.
	//=========================================================================
	// 初期化.
	public void init( PlayerController player ){
		// パラメータの初期化.
		_player = player;
		// Clears the MVP slots and the cheer timer so that a fresh controller starts with no MVP
		// and no throttle.
		reset();
	}
	// リセット.
	public void reset(){
		// MVPプレイヤーのインデックスをリセット.
		for( int i = 0; i < _mvpPlayerIndices.Length; ++i ){
			_mvpPlayerIndices[i] = -1;
		}
		// 移動時のMVP歓声の時間をリセット.
		_moveMvpCheerTimer = 0.0f;
	}
	// バトル開始.
	public void startBattle(){
		// Clearing the MVP slots here matches the next call, which turns the rim style off for
		// every player, so no slot names a player whose rim is still lit.
		reset();
		// プレイヤーを有効に.
		setPlayerEffectEnable( true, false );

		// Set only after the player visuals are configured; until then onChangeMvp drops its
		// events.
		_enable = true;
	}
	// バトル終了.
	public void endBattle(){
		// プレイヤー無効に.
		setPlayerEffectEnable( false, false );

		_enable = false;
	}

	// 更新処理.
	public void update(){
		// 移動時のMVP歓声の時間.
		if( _moveMvpCheerTimer > 0.0f ){
			// Subtracting the smaller of deltaTime and the remaining time stops the timer at
			// exactly zero, never below. For example, with 0.1 s left and a 0.3 s frame, 0.1 is
			// subtracted and the timer becomes 0.
			_moveMvpCheerTimer -= Mathf.Min( SingletonBase<TimeAdapter>.getInstance().deltaTime, _moveMvpCheerTimer );
		}
	}


	//=========================================================================
	// メソッド(implements GPRuleCrystal.ITeamInfoListener).
	//=========================================================================

	/**
	 * クリスタルカウントが変化した.
	 * @param team チーム種別.
	 * @param crystalCount クリスタルカウント.
	 */
	public void onChangeCrystalCount( MoveSceneParam.GPTeamParam.TEAM_TYPE team, int crystalCount ){
		// do nothing.
	}
	/**
	 * チームのトータルポイントが変化した.
	 * @param team チーム種別.
	 * @param point トータルポイント.
	 */
	public void onChangeTotalPoint( MoveSceneParam.GPTeamParam.TEAM_TYPE team, int point ){
		// do nothing.
	}
	/**
	 * メンバーのMVPが変化した.
	 * @param team チーム種別.
	 * @param memberIndex チーム内のメンバーの並び位置.
	 * @param playerIndex プレイヤーのインデックス.
	 * @param isMvp MVPかどうか.
	 */
	public void onChangeMvp( MoveSceneParam.GPTeamParam.TEAM_TYPE team, int memberIndex, int playerIndex, bool isMvp ){
		// Events before startBattle or after endBattle change neither rim styles nor sound.
		if( _enable == false ){
			return;
		}

		// モデルのリムテクスチャ切り替え.
		setCharaModelRimStyle( team, playerIndex );

		// The rim switch above runs for every event, whatever the flag; the cheer is only
		// requested when the flag is true.
		if( isMvp == true ){
			// 現在のMVPが交代したら時々SEを鳴らす.
			playMoveMvpCheer();
		}
	}
	/**
	 * ボーナスが発生した.
	 * @param team チーム種別.
	 * @param bonusType ボーナスの種類.
	 * @param addPoint 加算するボーナスポイント.
	 */
	public void onBonus( MoveSceneParam.GPTeamParam.TEAM_TYPE team, GPRuleCrystal.BONUS_TYPE bonusType, int addPoint ){
		// do nothing.
	}
	/**
	 * ボーナスポイントが変化した.
	 * @param team チーム種別.
	 * @param point ボーナスポイント.
	 */
	public void onChangeBonusPoint( MoveSceneParam.GPTeamParam.TEAM_TYPE team, int point ){
		// do nothing.
	}


	//=========================================================================
	// メソッド(private).
	//=========================================================================
	// プレイヤーの表示の見た目の有効化設定.
	// リスタート時に一瞬見た目が戻るのを防ぐための有効化設定の処理.
	private void setPlayerEffectEnable( bool outlineEnable, bool rimStyleEnable ){
		// With no player controller nothing is changed.
		if( _player == null ){
			return;
		}
		for( int i = 0; i < _player.playerMax; ++i ){
			Player tmp = _player.getPlayer( i );
			if( tmp == null ){
				continue;
			}
			// Every existing player gets the same outline and rim settings; startBattle and
			// endBattle both pass false for rim, so no player keeps the MVP rim across battles.
			tmp.setCharaModelOutlineEnable( outlineEnable );
			tmp.setCharaModelRimLightStyleEnable( rimStyleEnable );
		}
	}

	// プレイヤーのモデルのリムテクスチャを設定.
	private void setCharaModelRimStyle( MoveSceneParam.GPTeamParam.TEAM_TYPE team, int newMvpPlayerIndex ){
		if( _player == null ){
			return;
		}

		// The team enum is used directly as the slot index into _mvpPlayerIndices.
		int teamInt = (int)team;
		// チームが配列の範囲外か、前のMVPプレイヤーが今回のMVPプレイヤーと同じならスルー.
		if( ( ArrayExtension.isValidIndex<int>( _mvpPlayerIndices, teamInt ) == false ) || ( _mvpPlayerIndices[teamInt] == newMvpPlayerIndex ) ){
			return;
		}

		// 現在のMVPプレイヤーのリムスタイルを通常に設定.
		int oldMvpIndex = _mvpPlayerIndices[teamInt];
		// -1 means the team had no MVP, so there is no rim to turn off.
		if( oldMvpIndex != -1 ){
			Player oldTmp = _player.getPlayer( oldMvpIndex );
			if( oldTmp != null ){
				oldTmp.setCharaModelRimLightStyleEnable( false );
			}
		}

		// 次のMVPプレイヤーのリムスタイルを設定.
		if( newMvpPlayerIndex != -1 ){
			Player newTmp = _player.getPlayer( newMvpPlayerIndex );
			if( newTmp != null ){
				newTmp.setCharaModelRimLightStyleEnable( true );
			}
		}

		// 現在のMVPプレイヤーを今回のMVPプレイヤーを記憶.
		_mvpPlayerIndices[teamInt] = newMvpPlayerIndex;
	}

	// 移動時のMVP歓声を再生.
	private void playMoveMvpCheer(){
		// While the timer runs, further MVP changes are silent. For example, with a 3 s interval
		// and changes at 0 s and 1 s, only the first plays, and a cheer is possible again once
		// update has counted 3 s.
		if( _moveMvpCheerTimer > 0.0f ){
			// 再生中なら、処理しない.
			return;
		}

		// SE再生.
		SoundManager soundManager = SingletonBaseWithGameObject<SoundManager>.getInstance();
		soundManager.play( SE.CHANGE_MVP, -1f );

		// 再生中のタイマーを追加.
		GPBattleDefData def = SingletonBase<DefineManager>.getInstance().gpBattleDef;
		// Only update counts this down, so the cheer stays blocked while update is not being
		// called.
		_moveMvpCheerTimer = def.moveMvpSeInterval;
	}
}
