/*
 * Implements the player's side of bomb, tracking, falling and UI callbacks, plus the entry, exec
 * and exit handlers of the player's state machine, covering play, punch, lift, throw, slip, stun,
 * entrust, dying and dead. Most timed states load _tmpTimer from the player definition on entry
 * and count it down by the frame delta in exec; they then call fsm.setState and run the shared
 * update helpers ending in updateByMap. The two flying death states count _tmpTimer up as elapsed
 * time instead. Registered action listeners are told of kicks, lifts, punches and deaths by player
 * index. Bomb placement fills one reused bomb-info record, and grid-aware movement is resolved one
 * cell at a time.
 */
using UnityEngine;

using UnityEngine.UI;

using BombTrigger = System.UInt16;
using BombTriggerFlg = System.UInt32;

public partial class Player : IEnemyTarget, ITrackTarget, Fire.IInvoker, Bomb.IBombOperator, FallState.IFallable, AbstractBattleUIBase.IUILink
{
	/// <summary>
	/// Upward pushes are checked against the cells above the player, and every other direction
	/// against canMove toward the matching map direction.
	/// </summary>
	public bool isPushable(IntVector3 direction)
	{
		// 上方向のみ上方向に大丈夫かを判定。それ以外は、足の向き側に大丈夫かを判定
		if (direction.y > 0)
		{
			// 上方向は、指定の高さまでに壁やブロックがあったら不可、それ以外はOK
			int length = direction.y;
			IntVector3 checkidx = _curIndex;
			checkidx.y += 1;
			// Checks length-1 cells starting one above the player. For direction.y = 3 it tests
			// _curIndex.y+1 and +2; for direction.y = 1 the loop never runs and the push is
			// allowed.
			for(int i = 1; i < length; ++i)
			{
				Map.MapElement elem = _map.getMapElement(checkidx);
				// 何もないくらやみステージは物置けない
				if (elem == null)
				{
					// A missing element, such as a cell outside the map, refuses the push rather
					// than treating the space as empty.
					return false;
				}
				// エレメントが取れて、壁とかなければ先を読む
				if (elem.isExistBlock) { return false; }
				++checkidx.y;
			}
			return true;
		}

		// プレイヤーの向きに対して前にブロックがある状態でなければ、通常の積み可能
		MapDef.DIR dir = MapDef.getDir(direction);
		// Downward and horizontal directions both end up here.
		return canMove(_curIndex, dir);
	}

	/// <summary>
	/// While a skill state is active, its own isInfluenceTheFloor flag decides the result. If the
	/// skill's state object is null, the result falls back to true, the same as outside skills.
	/// </summary>
	public bool isInfulenceTheFloor()
	{
		//スキル中は スキルの実行中はブロック消せないよフラグを返します
		if (_fsm.isState(STATE.NORMAL_SKILL))
		{
			return (_normalSkillState != null) ? _normalSkillState.isInfluenceTheFloor : true;
		}
		else if (_fsm.isState(STATE.SPECIAL_SKILL))
		{
			return (_specialSkillState != null) ? _specialSkillState.isInfluenceTheFloor : true;
		}

		//それ以外は 消してOKフラグを
		return true;
	}

	/// <summary>
	/// Listeners are notified before the kick sound; null slots in the listener array are skipped.
	/// </summary>
	public void onKickBomb()
	{
		if (_aListeners != null)
		{
			for(int i = 0; i < _aListeners.Length; ++i)
			{
				IActionListener listener = _aListeners[i];
				if (listener == null) { continue; }
				listener.onKickBomb(_playerIndex);
			}
		}

		playSe("SE_btl_cmn_11");
	}

	public void onLiftBomb(Bomb bomb)
	{
		playSe("SE_btl_cmn_09");

		// execLift returns to PLAY as soon as _liftBomb is null, so this assignment is what keeps
		// the carrying states alive.
		_liftBomb = bomb;

		if (_aListeners != null)
		{
			for(int i = 0; i < _aListeners.Length; ++i)
			{
				IActionListener listener = _aListeners[i];
				if (listener == null) { continue; }
				listener.onLiftBomb(_playerIndex);
			}
		}
	}

	public void onPunchBomb()
	{
		if (_aListeners != null)
		{
			for(int i = 0; i < _aListeners.Length; ++i)
			{
				IActionListener listener = _aListeners[i];
				if (listener == null) { continue; }
				listener.onPunchBomb(_playerIndex);
			}
		}
	}

	public void onAttractBomb()
	{
	}

	//
	// ITrackTarget
	//
	public Vector3 getPos() { return pos; }
	/// <summary>
	/// A null model leaves both the position and the map registration untouched. When
	/// calcIndexEnable is true, the player is removed from its old cell before being entered at the
	/// new one, so it is never registered in two cells.
	/// </summary>
	public void setPos(Vector3 pos, bool calcIndexEnable)
	{
		if (_model == null) { return; }
		_model.transform.position = pos;

		if (!calcIndexEnable) { return; }

		IntVector3 index = posToIndex(pos);
		exitMap();
		entryMap(index);
	}

	//
	// FallState.IFallable
	//
	public void entryFall(FsmSystem fsm)
	{
		// 落下開始音
		playSe("SE_btl_cmn_13");
		// Resetting the move animation speed keeps walk speed from carrying into the fall.
		resetMoveAnimSpeed();
	}
	public void exitFall(FsmSystem fsm)
	{

		// A bomb in the landing cell gets its explosion check before the landing sound plays.
		tryBombExplosionInCurrentElem();
		// 着地音
		playSe("SE_btl_cmn_14");
	}
	/// <summary>
	/// Only a block that is not itself requested to fall stops the fall. A cell holding a falling
	/// block, or no block, is fallable; an out-of-range cell (null) is not.
	/// </summary>
	public bool isFallable(IntVector3 dstIdx, Map.MapElement dstElem)
	{

		// 値の取得に失敗（範囲外の地点）したら落下不可
		if (dstElem == null) { return false; }

		// 一部探査フラグで処理が分岐しているが、
		// アイテムや爆弾などで落下不可扱いとしている場合、
		// そもそも呼ばれない処理なので簡略化中
		bool result = (dstElem.isExistBlock && !dstElem.block.fallRequestFlg);
		return !result;
	}
	/// <summary>
	/// A failed fall becomes a break request made in the player's own name.
	/// </summary>
	public void onFailedFall() { breakRequestByPlayer(_playerIndex); }

	public void playVoice(VOICE_TYPE voiceType)
	{
		// No labels, or an empty array, means this voice type plays nothing; otherwise one label
		// is picked at random.
		string[] labels = getVoiceLabels(voiceType);
		if (labels == null || labels.Length <= 0) { return; }
		SoundManager.getInstance().playRandom(labels, -1f);
	}

	/// <summary>
	/// Walks up to 6 cells above the player. Null cells are skipped rather than ending the walk,
	/// and the first pressed cell ends it with success. A block met before any pressed cell returns
	/// false with uiPos left at the raw position. For example, a block at y+3 with nothing pressed
	/// below it gives false.
	/// </summary>
	public bool getNameAttachedPosition(out Vector3 uiPos)
	{
		uiPos = pos;
		int maxLength = 6;
		IntVector3 putIdx = _curIndex;

		for(int i = 0; i < maxLength; ++i)
		{
			putIdx.y += 1;
			Map.MapElement element = _map.getMapElement(putIdx);
			if (element == null) { continue; }
			if (element.isPressed) { break; }	// 空中にあるブロックに追従するので、要素が無い限りは×
			if (element.isExistBlock) { return false; }
		}

		// The UI offset is applied only on success.
		uiPos = uiPos + PLAYER_UI_POSITION;
		return true;
	}

	/// <summary>
	/// 衝突するユニット群のビットリストを獲得
	/// </summary>
	public void findHitUnitBits(out Bit8 hitPlayers, out Bit32 hitEnemies)
	{
		// Both sets start empty, so the early returns report no hits; a null map, a dead player or
		// a falling player hits nothing.
		hitPlayers = new Bit8();
		hitEnemies = new Bit32();

		if (_map == null) { return; }
		if (isDead || _fsm.isState(STATE.FALL)) { return; }

		IntVector3 idx = this.idx;
		// Scans the player's own cell and the cell directly above it.
		for(int i = 0; i < 2; ++i, ++idx.y)
		{
			Map.MapElement elem = _map.getMapElement(idx);
			if (elem == null) { continue; }

			//
			// プレイヤーとの衝突に関する処理
			//
			if (player != null)
			{
				for(int j = 0; j < player.playerMax; ++j)
				{
					Player p = player.getPlayer(j);
					// The player itself and other players that are dead or falling are never
					// reported.
					if (p == null || p.isDead || p.isState(STATE.FALL) || j == _playerIndex) { continue; }

					// マス中央にいるプレイヤーとの衝突
					if (elem.isExist(j)) { hitPlayers.up(j); }
					else
					{
						// 他プレイヤーのの過去の位置が自分と同じマスだったら軌跡との衝突
						// マス中央にいるプレイヤーの過去位置が自分とマス中央だったら衝突と判定する
						Map.MapElement oldElem = _map.getMapElement(p.idx);
						// Trail hit. The lookup uses the cell the other player is registered at,
						// not the scanned cell. If player j is still recorded there, the position
						// at offset 0 of its buffer is converted to an index and compared with the
						// scanned cell.
						if (oldElem == null) { continue; }
						if (!oldElem.isExist(j)) { continue; }

						Vector3 oldPos = p._posBuffer.get(0);
						IntVector3 oldidx = p.posToIndex(oldPos);

						if (oldidx == idx)
						{
							hitPlayers.up(j);
						}
					}
				}
			}

			//
			// エネミーとの衝突に関する処理
			//
			if (enemy != null && elem.isExistEnemies)
			{
				// Enemies are tested only when the scanned cell reports any enemy. Each active
				// enemy registered in that cell sets its own bit.
				for(int i2 = 0; i2 < enemy.enemyCount; ++i2)
				{
					Enemy ene = enemy.getEnemy(i2);
					if (ene == null || !ene.isActive || !elem.isExistEnemy(i2)) { continue; }
					hitEnemies.up(i2);
				}
			}

		}
	}

	public void playEffect(EFF eff)
	{
		// Without an effect set, all three effect calls do nothing.
		if (_effects == null) { return; }
		_effects.playEffect((int)eff);
	}
	public void playEffect(EFF eff, Vector3 pos)
	{
		if (_effects == null) { return; }
		_effects.playEffect((int)eff, pos);
	}
	public void stopEffect(EFF eff)
	{
		if (_effects == null) { return; }
		_effects.stopEffect((int)eff);
	}

	//
	// accessor
	//
	public ActionLog getActionLog() { return _actionLog; }
	public bool isInvincible() { return _status.isInvincible(); }

	public void sentOff()
	{
		// Only clears the participation flag; the state machine is not touched here.
		_isParticipatingGame = false;
	}

	//
	// State : STATE.PLAY
	//
	private void entryPlay(FsmSystem fsm)
	{
		// The first special idle waits waitTimeToSpIdle; later repeats use waitTimeIntervalSpIdle.
		PlayerDefData def = DefineManager.getInstance().playerDef;
		_tmpTimer = def.waitTimeToSpIdle;
	}

	private FsmSystem.ACTION execPlay(FsmSystem fsm)
	{
		_tmpTimer -= TimeAdapter.getInstance().deltaTime;

		// プレイヤー操作が来たら、初めにアイドルを遅らせておく
		if (_cmd.isExists())
		{
			PlayerDefData def = DefineManager.getInstance().playerDef;
			_tmpTimer = def.waitTimeIntervalSpIdle;

			if (_charaModel != null)
			{
				_charaModel.resetAnimTrigger(ANIM.TRIG_START_SP_IDLE);
			}

			stopSe(ref _spIdleSeId, 0.5f);
		}
		else if(_tmpTimer <= 0)
		{
			if (_charaModel != null)
			{
				_charaModel.setAnimTrigger(ANIM.TRIG_START_SP_IDLE);
			}
			playVoice(VOICE_TYPE.IDLE);

			// The returned id is kept so a later command can stop this sound through stopSe.
			_spIdleSeId = playSeRandom(_voice.spIdleSe);

			PlayerDefData def = DefineManager.getInstance().playerDef;
			_tmpTimer = def.waitTimeIntervalSpIdle;
		}

		// The update chain runs in a fixed order every frame, even if updateActionCmd has just
		// changed the state through fsm.
		updateForceMove();
		updateActionCmd(fsm);
		updateMoveDiffCmd(fsm);
		updateMovePosCmd();
		updateDirCmd();
		updateByMap(fsm);
		return FsmSystem.ACTION.END;
	}


	//
	// State : STATE.PUNCH
	//
	private void entryPunch(FsmSystem fsm)
	{
		if (_charaModel != null)
		{
			_charaModel.setAnimTrigger(ANIM.TRIG_START_PUNCH);
		}

		PlayerDefData def = DefineManager.getInstance().playerDef;
		_tmpTimer = def.punchWait;
	}

	/// <summary>
	/// Movement helpers keep running during the wind-up. When the timer expires, the punch
	/// direction is snapped from the model's forward vector.
	/// </summary>
	private FsmSystem.ACTION execPunch(FsmSystem fsm)
	{
		_tmpTimer -= TimeAdapter.getInstance().deltaTime;
		if (_tmpTimer <= 0)
		{
			IntVector3 dir = IntVector3.fixVec(_model.transform.forward);

			//パンチ可能な爆弾探査
			Bomb punchBomb = findBomb(_curIndex, dir, 2, true);

			//殴る爆弾がなければ音とパンチスキルなしで終了
			if (_bomb != null && punchBomb != null)
			{
				// The punch request carries the special skill type. The miss sound plays when
				// either the bomb system or a bomb within the search range of 2 is missing.
				_bomb.punchBombRequest(punchBomb, dir, this, specialSkillType);

				//パンチ音を鳴らします
				playSe("SE_btl_cmn_08");
			}
			else
			{
				//パンチ失敗音を鳴らします
				playSe("SE_btl_cmn_07");
			}

            setLookAt(dir);

			// Whether the punch hit or missed, the player faces the punch direction and enters
			// POST_PUNCH.
			fsm.setState(STATE.POST_PUNCH);
		}
		updateForceMove();
		updateMovePosCmd();
		updateByMap(fsm);
		return FsmSystem.ACTION.END;
	}


	//
	// State : STATE.POST_PUNCH
	//
	private void entryPostPunch(FsmSystem fsm)
	{
		PlayerDefData def = DefineManager.getInstance().playerDef;
		_tmpTimer = def.postPunchWait;
	}

	/// <summary>
	/// Recovery only: position correction and map update run, with no force move or new commands
	/// until PLAY resumes.
	/// </summary>
	private FsmSystem.ACTION execPostPunch(FsmSystem fsm)
	{
		_tmpTimer -= TimeAdapter.getInstance().deltaTime;
		if (_tmpTimer <= 0)
		{
			fsm.setState(STATE.PLAY);
		}
		updateMovePosCmd();
		updateByMap(fsm);
		return FsmSystem.ACTION.END;
	}


	//
	// State : STATE.PRELIFT
	//
	private void entryPreLift(FsmSystem fsm)
	{
		// The has-bomb animation flag is raised before the lift is confirmed. It is lowered again
		// if the lift request fails.
		if (_charaModel != null) { _charaModel.setAnimBool(ANIM.BOOL_HAS_BOMB, true); }

		// アイテムを持つ待機時間
		PlayerDefData def = DefineManager.getInstance().playerDef;
		_tmpTimer = def.liftWait;
		// Clearing _permitThrow makes execLift keep carrying until throwing is permitted again.
		_permitThrow = false;
	}

	/// <summary>
	/// The timer check also requires _charaModel, because the lift attaches the bomb to its lift
	/// node.
	/// </summary>
	private FsmSystem.ACTION execPreLift(FsmSystem fsm)
	{
		_tmpTimer -= TimeAdapter.getInstance().deltaTime;

		// アイテムを持つ動作
		if (_tmpTimer <= 0 && _charaModel != null)
		{

			// 持ち上げる爆弾の探査
			Bomb liftBomb = getCurIndexBomb(true);
			// A refused lift returns to PLAY straight away. With no bomb system, the request is
			// skipped and the state still moves to LIFT, where execLift drops back to PLAY while
			// _liftBomb is null.
			if (_bomb != null &&
				!_bomb.liftBombRequest(liftBomb, _charaModel.bombLiftNode, this, specialSkillType))
			{
				//覚悟完了フラグをオフ
				_charaModel.setAnimBool(ANIM.BOOL_HAS_BOMB, false);
				fsm.setState(STATE.PLAY);
				return FsmSystem.ACTION.END;
			}

			fsm.setState(STATE.LIFT);
		}

		updateForceMove();
		updateMovePosCmd();
		updateDirCmd();
		updateByMap(fsm);
		return FsmSystem.ACTION.END;
	}

	//
	// State : STATE.LIFT
	// State : STATE.POST_LIFT
	//
	private FsmSystem.ACTION execLift(FsmSystem fsm)
	{

		// Shared by LIFT and POST_LIFT. Both switching branches return CONTINUE, while the
		// carrying branch returns END.
		if (_liftBomb == null)
		{

			// 置いたなり消えたなりで失っていた場合、
			// 普通にアイドルに戻る
			if (_charaModel != null) { _charaModel.setAnimBool(ANIM.BOOL_HAS_BOMB, false); }
			fsm.setState(STATE.PLAY);
			return FsmSystem.ACTION.CONTINUE;
		}

		//投げ可能モードへ移行したら投げ状態へ
		if (_permitThrow)
		{
			// Throwing is checked before any movement, so the frame that grants permission does
			// not also move the player.
			fsm.setState(STATE.THROW);
            return FsmSystem.ACTION.CONTINUE;
		}

		//それ以外は持ち続ける
		updateForceMove();
		updateMoveDiffCmd(fsm);
		updateMovePosCmd();
		updateDirCmd();
		updateByMap(fsm);
		return FsmSystem.ACTION.END;
	}

	//
	// State : STATE.THROW
	//
	private void entryThrow(FsmSystem fsm)
	{
		if (_charaModel != null)
		{
			_charaModel.setAnimTrigger(ANIM.TRIG_START_THROW);
			// The has-bomb flag drops at the start of the throw animation, not when the bomb
			// actually leaves.
			_charaModel.setAnimBool(ANIM.BOOL_HAS_BOMB, false);
		}

		PlayerDefData def = DefineManager.getInstance().playerDef;
		_tmpTimer = def.throwWait;
	}

	private FsmSystem.ACTION execThrow(FsmSystem fsm)
	{
		_tmpTimer -= TimeAdapter.getInstance().deltaTime;
		if (_tmpTimer <= 0)
		{
			// The sound and voice play only when throwLiftBomb reports a throw, but POST_THROW
			// follows either way.
			if (throwLiftBomb())
			{
				// 投げる音
				playSe("SE_btl_cmn_10");
				playVoice(VOICE_TYPE.BOMB_THROW);
			}
			fsm.setState(STATE.POST_THROW);
		}
		updateForceMove();
		updateMovePosCmd();
		updateByMap(fsm);
		return FsmSystem.ACTION.END;
	}


	//
	// State : STATE.POST_THROW
	//

	private void entryPostThrow(FsmSystem fsm)
	{
		if (_charaModel != null)
		{
			// Clearing the throw trigger stops the throw animation from replaying if it was not
			// consumed.
			_charaModel.resetAnimTrigger(ANIM.TRIG_START_THROW);
		}

		PlayerDefData def = DefineManager.getInstance().playerDef;
		_tmpTimer = def.postThrowWait;
	}

	private FsmSystem.ACTION execPostThrow(FsmSystem fsm)
	{
		_tmpTimer -= TimeAdapter.getInstance().deltaTime;
		if (_tmpTimer <= 0)
		{
			fsm.setState(STATE.PLAY);
		}
		updateForceMove();
		updateMovePosCmd();
		updateByMap(fsm);
		return FsmSystem.ACTION.END;
	}


	//
	// State : STATE.SLIP
	//
	private void entrySlip(FsmSystem fsm)
	{
		playSe("SE_btl_slp_00");
		playVoice(VOICE_TYPE.KNOCK_BACK);

		if (_charaModel != null)
		{
			// Stale stun and slip triggers are cleared before the slip starts, so a stun ending
			// during the slip cannot fire a leftover trigger.
			_charaModel.resetAnimTrigger(ANIM.TRIG_START_STUN);
			_charaModel.resetAnimTrigger(ANIM.TRIG_END_STUN);
			_charaModel.resetAnimTrigger(ANIM.TRIG_END_SLIP);
			_charaModel.setAnimTrigger(ANIM.TRIG_START_SLIP);
		}

		// Commands queued before the slip are dropped so they do not apply when control returns.
		_cmd.resetDir();
		_cmd.resetMov();
	}

	private FsmSystem.ACTION execSlip(FsmSystem fsm)
	{
		// The slip cell direction becomes a world vector scaled by speed and frame time; with
		// speed 4 and a delta of 0.02 the step is 0.08 units. A blocked slip goes to BREAK, and
		// leaving slippery ground hands over to POST_SLIP.
		Vector3 slipDir = MapUtility.indexToPos(_slipDir);
		if (!slipMove(slipDir * _status.getSpeed() * TimeAdapter.getInstance().deltaTime))
		{
			fsm.setState(STATE.BREAK);
		}
		else if(getGroundEffectType() != Block.EFFECT_TYPE.SLIP)
		{
			fsm.setState(STATE.POST_SLIP);
		}

		updateMovePosCmd();
		updateByMap(fsm);
		return FsmSystem.ACTION.END;
	}

	private void exitSlip(FsmSystem fsm)
	{
		if (_charaModel != null)
		{
			_charaModel.setAnimTrigger(ANIM.TRIG_END_SLIP);
		}

		// Commands are cleared again so input given during the slip is ignored afterwards.
		_cmd.resetDir();
		_cmd.resetMov();
		// 氷から歩ける床の行くと移動スピードが変わるから、移動バッファを現在位置に合わせます
		resetPosBufferWithCurrentPos();
	}


	//
	// State : STATE.POST_SLIP
	//

	private FsmSystem.ACTION execPostSlip(FsmSystem fsm)
	{

		// ※これは複数プレイヤーのZ軸が同じ場合に、正しく座標を補完するための処置
		// ブロック１マスの大きさで現在座標を表し、
		Vector3 idxPos = MapUtility.indexToPos(idx);

		// プレイヤーの向いている方向のベクトルを獲得
		// （フレーム内の移動量算出時にZ軸のベクトルは消失する）
		Vector3 dirVec = MapUtility.indexToPos(fixForward);

		// 怖い時は明示的に代入してから処理
		Vector3 moveVec = dirVec * _status.getSpeed() * TimeAdapter.getInstance().deltaTime;

		// 移動後の位置を算出（計算誤差込み）
		Vector3 nextPosition = pos + moveVec;

		//
		// 移動後の位置が、カーソルの向けられている方向を超えているのか判定
		// オーバーしていた場合、Z軸だけTapMoveの目印と同じ位置に補正をかける。
		//
		bool overFlg = false;
		// Each axis is clamped independently to the centre of the current cell once the step would
		// pass it. For example, with a centre x of 2, a position x of 1.95 and a step x of 0.1,
		// the next x of 2.05 is clamped to 2 and overFlg is set.
		if((nextPosition.z >  idxPos.z && moveVec.z > 0.0f) ||
		   (nextPosition.z <  idxPos.z && moveVec.z < 0.0f) )
		{
			nextPosition.z = idxPos.z;
			overFlg = true;
		}
		if((nextPosition.x >  idxPos.x && moveVec.x > 0.0f) ||
		   (nextPosition.x <  idxPos.x && moveVec.x < 0.0f) )
		{
			nextPosition.x = idxPos.x;
			overFlg = true;
		}

		// The player faces the target before the model is moved, and height is fixed for the cell
		// of the new position.
		setLookAt(nextPosition);

		// 移動処理
		_model.transform.position = nextPosition;

		IntVector3 fixedIdx = posToIndex(nextPosition);
		fixHeightMove(nextPosition, fixedIdx);

		// プレイヤーの移動位置の補正
		updateMovePosCmd();

		// 床の踏破状態の更新
		if (updateByMap(fsm))
		{
			// 床の踏破状態に合わせて、ポストスライドをキャンセルする。
			return FsmSystem.ACTION.END;
		}

		// オーバーしていたら、ポストスライドキャンセルが食らわないうちにBreakステートに移行
		if (overFlg)
		{
			// BREAK is reached only when updateByMap did not already end the frame and the centre
			// was reached on some axis.
			fsm.setState(STATE.BREAK);
		}

		return FsmSystem.ACTION.END;
	}

	private void exitPostSlip(FsmSystem fsm)
	{
		// Clears commands and resyncs the position buffer, the same as exitSlip, since POST_SLIP
		// can also be left for other states.
		_cmd.resetDir();
		_cmd.resetMov();
		// 氷から歩ける床の行くと移動スピードが変わるから、移動バッファを現在位置に合わせます
		resetPosBufferWithCurrentPos();
	}


	//
	// State : STATE.BREAK
	//
	private FsmSystem.ACTION execBreak(FsmSystem fsm)
	{
		// BREAK is a one-frame junction that resets animation and then routes to LIFT when
		// carrying, or to PLAY otherwise.
		resetMoveAnimSpeed();

		if (_charaModel != null)
		{
			_charaModel.setAnimTrigger(ANIM.TRIG_RESET);
		}

		if (isLift) { _fsm.setState(STATE.LIFT); }
		else { _fsm.setState(STATE.PLAY); }
		return FsmSystem.ACTION.CONTINUE;
	}


	//
	// State : STATE.STUN
	//
	private void entryStun(FsmSystem fsm)
	{
		playEffect(EFF.STUN);
		if (_charaModel != null)
		{
			_charaModel.resetAnimTrigger(ANIM.TRIG_START_SLIP);
			_charaModel.resetAnimTrigger(ANIM.TRIG_END_SLIP);
			_charaModel.resetAnimTrigger(ANIM.TRIG_END_STUN);
			_charaModel.setAnimTrigger(ANIM.TRIG_START_STUN);
			_charaModel.setAnimBool(ANIM.BOOL_HAS_BOMB, false);
		}
		// A held bomb is thrown and carried items are put in the current cell before skills are
		// cancelled and the stun timer starts.
		throwLiftBomb();
		putMyItemByStun(_curIndex);	// 現在地にアイテムを置かせる

		_status.cancelSkills();	//スタンしたのでスキル使用をキャンセルします

		// スタン時間
		PlayerDefData def = DefineManager.getInstance().playerDef;
		_tmpTimer = def.stunWait;
		playSe("SE_btl_cmn_16");
		playVoice(VOICE_TYPE.STUN);
	}

	private FsmSystem.ACTION execStun(FsmSystem fsm)
	{
		// Stunned players get position correction and map updates only, with no command handling.
		_tmpTimer -= TimeAdapter.getInstance().deltaTime;
		if (_tmpTimer <= 0)
		{
			fsm.setState(STATE.PLAY);
		}
		updateMovePosCmd();
		updateByMap(fsm);
		return FsmSystem.ACTION.END;
	}

	private void exitStun(FsmSystem fsm)
	{
		if (_charaModel != null)
		{
			_charaModel.setAnimTrigger(ANIM.TRIG_END_STUN);
		}
		// Stops the stun effect that entryStun started.
		stopEffect(EFF.STUN);
		return;
	}


	//
	// State : STATE.ENTRUST
	//
	private void entryEntrust(FsmSystem fsm)
	{
		// While entrusted, the player is registered in no map cell. exitEntrust re-registers it at
		// the model's current position and resyncs the position buffer; with a null model it stays
		// off the map.
		exitMap();
		resetMoveAnimSpeed();
	}

	private void exitEntrust(FsmSystem fsm)
	{
		if (_model == null) { return; }
		Vector3 pos = _model.transform.position;
		IntVector3 idx = posToIndex(pos);
		entryMap(idx);
		resetPosBufferWithCurrentPos();
	}

	private FsmSystem.ACTION execPostFall(FsmSystem fsm)
	{
		// An invincible landing skips the stun request and goes through BREAK. Otherwise the stun
		// is requested under the player's own index.
		playEffect(EFF.LANDING, pos);

		if (isInvincible())
		{
			// 攻撃が当たらないのでスタンしない
			fsm.setState(STATE.BREAK);
		}
		else
		{
			stunRequestByPlayer(_playerIndex);
			updateByMap(fsm);
		}

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Order matters here. The held bomb and items are released while the player is still on the
	/// map, and only then is the player removed and _prevIndex invalidated. After that, the death
	/// animation replaces all pending triggers.
	/// </summary>
	private void entryPreDying(FsmSystem fsm)
	{
		// アイテムを持っていたらキャンセル
		dropLiftBomb();

		//死亡時にアイテムをばら撒く
		if (_playerItemDrop != null)
		{
			AbstractPlayerItemDrop itemDrop = _playerItemDrop.getPlayerItemDrop(_playerIndex);
			if (itemDrop != null)
			{
				itemDrop.spreadItems(this);
			}
		}
		//死亡したので、死亡原因特有のエフェクトを打ち切る
		_status.endCurStatusEffect();
		//死亡したので、発動中のスキルを打ち切る
		_status.cancelSkills();

		// 現在地（と追従しているやつ）のマップからの除去
		exitMap();
		_prevIndex = MapDef.INVALID_INDEX;

		// エフェクトを死因エフェクトに差し替える
		if (_charaModel != null)
		{
			_charaModel.resetAnimTriggers();
			_charaModel.setAnimTrigger(_causeOfDeath.animTrg);
		}
	}

	private FsmSystem.ACTION execPreDying(FsmSystem fsm)
	{

		// Cause of death picks the dying state; any cause other than leap, press or fall uses
		// LAND_DYING.
		switch(_causeOfDeath.cause)
		{
			case COD.LEAP:				{ fsm.setState(STATE.LEAP_DYING); break; }
			case COD.PRESS_FROM_OTHER:	{ fsm.setState(STATE.PRESS_DYING); break; }
			case COD.FALL:				{ fsm.setState(STATE.FALL_DYING); break; }
			default: 					{ fsm.setState(STATE.LAND_DYING); break; }
		}

		// resetSkills runs here after cancelSkills ran on entry. Listeners then receive the cause,
		// killer index and death cell.
		_status.resetSkills();

		// 生きているプレイヤーに、あなたは倒しましたとイベントを送る
		if (_aListeners != null)
		{
			for(int i = 0; i < _aListeners.Length; ++i)
			{
				IActionListener listener = _aListeners[i];
				if (listener == null) { continue; }
				listener.onPreDyingPlayer(_playerIndex, _causeOfDeath.cause, _causeOfDeath.killerIndex, _causeOfDeath.deadPointIndex);
			}
		}

		return FsmSystem.ACTION.CONTINUE;
	}

	//
	// State : STATE.LAND_DYING
	//
	private void entryLandDying(FsmSystem fsm)
	{
		PlayerDefData def = DefineManager.getInstance().playerDef;
		// Countdown until DEAD; only position correction runs meanwhile, with no map update.
		_tmpTimer = def.dyingTime;

		playSe("SE_btl_cmn_05");
		playVoice(VOICE_TYPE.DEAD);
	}

	private FsmSystem.ACTION execLandDying(FsmSystem fsm)
	{
		_tmpTimer -= TimeAdapter.getInstance().deltaTime;
		if (_tmpTimer <= 0)
		{
			fsm.setState(STATE.DEAD);
		}
		updateMovePosCmd();
		return FsmSystem.ACTION.END;
	}

	//
	// State : STATE.LEAP_DYING
	//
	private void entryLeapDying(FsmSystem fsm)
	{
		if (_model != null)
		{
			// The model is turned to face along the death direction before flying off.
			_model.transform.LookAt(_model.transform.position + _causeOfDeath.dir, Vector3.up);
		}

		// 移動量
		_tmpTimer = 0.0f;
		playEffect(EFF.LEAP_SMOKE);
		playSe("SE_btl_cmn_06");
		playVoice(VOICE_TYPE.EXPLOSIVE_DEATH);
	}

	private FsmSystem.ACTION execLeapDying(FsmSystem fsm)
	{
		DefineManager def = DefineManager.getInstance();

		_tmpTimer += TimeAdapter.getInstance().deltaTime;


		// 移動量計算
		Vector3 move = _causeOfDeath.iv + (_tmpTimer * def.playerDef.leapDeadG);

		//使用しているプレハブを吹っ飛ばす
		if (_model != null)
		{
			Vector3 nextPos = _model.transform.position + move;
			_model.transform.position = nextPos;
		}

		//タイマー計測で次ステートに移行
		if (_tmpTimer >= def.playerDef.dyingTime)
		{
			fsm.setState(STATE.DEAD);
		}
		return FsmSystem.ACTION.END;
	}

	//
	// State : STATE.LEAP_DYING
	//
	private void exitLeapDying(FsmSystem fsm)
	{
		stopEffect(EFF.LEAP_SMOKE);
	}


	//
	// State : STATE.PRESS_DYING
	//
	private void entryPressDying(FsmSystem fsm)
	{
		playSe("SE_btl_cmn_21");
		playVoice(VOICE_TYPE.PRESSURE_DEATH);

		// ゲーム終了までいられる時間
		PlayerDefData def = DefineManager.getInstance().playerDef;
		// Same countdown as landing death: DEAD follows after dyingTime.
		_tmpTimer = def.dyingTime;
	}


	private FsmSystem.ACTION execPressDying(FsmSystem fsm)
	{
		_tmpTimer -= TimeAdapter.getInstance().deltaTime;

		if (_tmpTimer <= 0)
		{
			fsm.setState(STATE.DEAD);
		}
		updateMovePosCmd();

		return FsmSystem.ACTION.END;
	}


	//
	// State : STATE.FALL_DYING
	//
	private void entryFallDying(FsmSystem fsm)
	{
		// 移動量
		_tmpTimer = 0.0f;
		playSe("SE_btl_cmn_29");
		playVoice(VOICE_TYPE.EXPLOSIVE_DEATH);
		playEffect(EFF.VANISH, pos);
	}

	private FsmSystem.ACTION execFallDying(FsmSystem fsm)
	{
		DefineManager df = DefineManager.getInstance();

		_tmpTimer += TimeAdapter.getInstance().deltaTime;

		// 移動量計算
		//使用しているプレハブを下に落とす
		if (_model != null)
		{
			// Unlike the leap, this is velocity times the frame delta, where velocity is iv plus
			// gravity times elapsed time. With iv zero, gravity (0,-10,0), t = 0.5 and a delta of
			// 0.02, the step is (0,-0.1,0).
			Vector3 move = (_causeOfDeath.iv + (df.battleDef.gravity * _tmpTimer) ) * TimeAdapter.getInstance().deltaTime;
			Vector3 nextPos = _model.transform.position + move;
			_model.transform.position = nextPos;
		}
		if (_tmpTimer >= df.playerDef.dyingTime)
		{
			fsm.setState(STATE.DEAD);
		}
		return FsmSystem.ACTION.END;
	}

	//
	// State : STATE.DEAD
	//
	private void entryDead(FsmSystem fsm)
	{
		IntVector3 idx = posToIndex(pos);
		// The vanish effect plays only when the position still maps to a valid cell, so a body
		// that has left the map gets none.
		if (_map.isValidIndex(idx))
		{
			playEffect(EFF.VANISH, pos);
		}

		if (_charaModel != null)
		{
			_charaModel.setAnimBool(ANIM.BOOL_END, true);
			// The model is hidden by scale rather than destroyed, and then listeners are told of
			// the death.
			_charaModel.setVisibleByScale(false);
		}

		if (_aListeners != null)
		{
			for(int i = 0; i < _aListeners.Length; ++i)
			{
				IActionListener listener = _aListeners[i];
				if (listener == null) { continue; }
				listener.onDeadPlayer(_playerIndex, _causeOfDeath.cause, _causeOfDeath.killerIndex, _causeOfDeath.deadPointIndex);
			}
		}
	}

	private void stopAllEffect()
	{
		if (_effects == null) { return; }
		// Unlike stopEffect, this stops every effect at once.
		_effects.stopAll();
	}

	private	void putBomb(Bomb.TYPE bombType, Bomb.TYPE dispBombType, float time, bool isNormalCount,
                         bool isPosDelay, bool isNormalBomb )
	{
		//合計所持数を超えて設置不能なら設置しない
		if (!_status.puttableBomb(isNormalCount))
		{
			return;
		}

		Vector3 pos = this.pos;
		if (isPosDelay)
		{
			// With isPosDelay, the bomb goes at the position recorded putBombDelay entries back in
			// the buffer, not at the current position.
			pos = _posBuffer.get(-_settings.putBombDelay);
		}

		IntVector3 index = posToIndex(pos);
		// _tmpBombInfo is a single reused member, overwritten on every placement.
		_tmpBombInfo.type = bombType;
		_tmpBombInfo.dispType = dispBombType;
		_tmpBombInfo.ownerId = _playerIndex;
		_tmpBombInfo.skillType = specialSkillType;
		_tmpBombInfo.idx = index;
		_tmpBombInfo.dir = fixForward;
		_tmpBombInfo.time = time;
		_tmpBombInfo.firepower = _status.getPutBombFirepower();

		// The event receiver follows the count kind, so the bomb is charged against the matching
		// stock.
		Bomb.IInvoker invoker = isNormalCount ?
			_normalCountBombEventReciever : _specialCountBombEventReciever;
		
		Bomb.OnPutBombCallParam param = new Bomb.OnPutBombCallParam();
		param.isNormalCount = isNormalCount;
		param.isNormalBomb = isNormalBomb;
		_bomb.putBombRequest(_tmpBombInfo, invoker, param);

		//爆弾の総置き数をカウント
		SingletonBaseWithGameObject<TrophyManager>.getInstance().FuncBombCountUp(this, bombType);
	}

	//設置位置を指定して設置する
	private void putBombByPutIdx(Bomb.TYPE bombType, Bomb.TYPE dispBombType, float time,
		bool isNormalCount, bool isNormalBomb, IntVector3 putIdx, Bomb.IInvoker invoker)
	{
		//合計所持数を超えて設置不能なら設置しない
		if (!_status.puttableBomb(isNormalCount))
		{
			return;
		}

		// Same as putBomb, except the caller supplies both the cell and the invoker, and no
		// position delay applies.
		_tmpBombInfo.type = bombType;
		_tmpBombInfo.dispType = dispBombType;
		_tmpBombInfo.ownerId = _playerIndex;
		_tmpBombInfo.skillType = specialSkillType;
		_tmpBombInfo.idx = putIdx;
		_tmpBombInfo.dir = fixForward;
		_tmpBombInfo.time = time;
		_tmpBombInfo.firepower = _status.getPutBombFirepower();
		Bomb.OnPutBombCallParam param = new Bomb.OnPutBombCallParam();
		param.isNormalCount = isNormalCount;
		param.isNormalBomb = isNormalBomb;
		_bomb.putBombRequest(_tmpBombInfo, invoker, param);

		//爆弾の総置き数をカウント
		SingletonBaseWithGameObject<TrophyManager>.getInstance().FuncBombCountUp(this, bombType);
	}

	private void moveDiff(Vector3 diff, bool isPosDelay )
	{
		// 滑るタイルの処理で、足元のエレメント情報に落とし穴で落下したアトにスリップしてくるので
		// 落下後にタイルに乗っからないよう、移動できないブロックに乗っていたら移動不可能とする
		// （普通にそんなことが起こる処理にしたい人はここ削除でokです。）
		IntVector3 underIndex = getUnderIndex(_curIndex, 0);
		Map.MapElement underElem = _map.getMapElement(underIndex);
		// Movement is refused unless a block lies under the current cell, so a player that just
		// dropped through cannot be slid along.
		if (underElem == null || !underElem.isExistBlock) { return; }

		while(!moveDiff(ref diff, isPosDelay));
	}

	// return:終了:true/再試行:false
	private bool moveDiff(ref Vector3 diff, bool isPosDelay )
	{
		// 動く必要がない場合は終了
		if (diff.sqrMagnitude < float.Epsilon)
		{
			// A zero-length move ends the retry loop immediately.
			return true;
		}

		PlayerDefData def = SingletonBase<DefineManager>.getInstance().playerDef;

		// The normalized direction is split into x and z components so that diagonal input can
		// kick along either axis.
		Vector3 dir = diff.normalized;
		
		//斜め移動する場合もあるため、分けて扱う
		//前後
		float xDirDot = Vector3.Dot(dir, Vector3.right);
		
		//左右
		float zDirDot = Vector3.Dot(dir, Vector3.forward);

		Vector3 nowDiffPos = pos;
		IntVector3 nowDiffIdx = posToIndex(nowDiffPos);

		// 方向を変えた直後はピタ張り処理で段差の間に詰まることがあるので
		// 現在位置を変えない（移動先は可能）
		if ( isPosDelay && (_oldMoveCmdDir.sqrMagnitude > 0.0f) )
		{
			// If the new direction's dot with the previous one is at or below turnDirDot, the
			// buffered position moveDiffDelay entries back may be used instead. This happens only
			// if the cell under it holds a ridable block in the direction from the current
			// under-cell. Then buffer offsets -(delay-1) through 0 are overwritten with it; for
			// example, a delay of 3 rewrites offsets -2, -1 and 0.
			float d = Vector3.Dot(_oldMoveCmdDir,dir);
			// 向かっていた方向に近い値だったら後ろの座標で昇降しているか判定
			if (d <= def.turnDirDot)
			{
				// バッファは「上がったら一瞬下の値、その後上の値」とか一瞬の値がプレイヤーの座標の後ろにくっつくので、移動開始時は追いつくまで判定できないことがあり、
				// 向かっていた方向に近い値の場合、本来の座標ともう一個後ろの座標で、
				// 後ろの方が正しいかもしれないのであれば、移動開始時に後ろにいたことにして移動する
				Vector3 prevPos = _posBuffer.get(-_settings.moveDiffDelay);
				IntVector3 prevIdx = posToIndex(prevPos);

				// まず、現在位置の下が段差かをMapElementで判定
				IntVector3 underCurIdx = nowDiffIdx - IntVector3.AXIS_Y;
				IntVector3 underPrevdx = prevIdx - IntVector3.AXIS_Y;

				MapDef.DIR underDir = MapDef.getDir(underPrevdx - underCurIdx);
				// 通過方向が同じ階段だったら座標も後ろのにしちゃいます
				if (isExistsRidableBlock(underPrevdx, underDir, 0))
				{
					nowDiffPos = prevPos;
					nowDiffIdx = posToIndex(nowDiffPos);
					// 移動先座標をリセット
					for(int i = _settings.moveDiffDelay - 1; i >= 0; --i)
					{
						_posBuffer.set(prevPos, -i);
					}
				}
			}
		}

		// Stored for the turn check on the next call.
		_oldMoveCmdDir = dir;



		// 本座標の近くにある他のブロックにピタっと移動させようと作ったのだけど
		// 気持ち悪くなったようなないような
		Vector3 nowDiffIdxPos = MapUtility.indexToPos(nowDiffIdx);
		Vector3 dstPos = nowDiffPos + diff;

		IntVector3 hitIdx;
		// Probes all four horizontal neighbours of the starting cell for collision kinds.
		COH hitZPlus  = isHit(nowDiffIdx, MapDef.DIR.AXIS_Z_PLUS , out hitIdx);
		COH hitZMinus = isHit(nowDiffIdx, MapDef.DIR.AXIS_Z_MINUS, out hitIdx);
		COH hitXPlus  = isHit(nowDiffIdx, MapDef.DIR.AXIS_X_PLUS , out hitIdx);
		COH hitXMinus = isHit(nowDiffIdx, MapDef.DIR.AXIS_X_MINUS, out hitIdx);


		// calcHitVec gives a non-zero x or z component when the move is blocked on that axis.
		IntVector3 hiddenHitIdx = calcHitVec(hitZPlus, hitZMinus, hitXPlus, hitXMinus, dstPos, nowDiffIdxPos, diff);
		bool hiddenXHit = (hiddenHitIdx.x != 0);
		bool hiddenZHit = (hiddenHitIdx.z != 0);

		//--爆弾に衝突したとき--
		//Z方向に爆弾があり、かつ衝突方向に移動している
		if (hiddenZHit && (hitZPlus & COH.BOMB) != 0 && zDirDot >  def.kickDirDot	|| 
		    hiddenZHit && (hitZMinus & COH.BOMB) != 0 && zDirDot < -def.kickDirDot	)
		{
			//蹴れるなら、蹴る　蹴ったら移動不可
			if (tryKickBomb(nowDiffIdx, IntVector3.AXIS_Z * hiddenHitIdx.z))
			{
				// A kick needs a blocking bomb on that axis and an axis component beyond
				// kickDirDot toward it. A successful kick turns the player and ends without
				// moving, while a failed kick falls through to normal collision.
				setLookAt(nowDiffPos + dir);
				return true;
			}
		}
		
		//X方向に爆弾があり、かつ衝突方向に移動している
		if (hiddenXHit && (hitXPlus & COH.BOMB) != 0 && xDirDot >  def.kickDirDot	|| 
		    hiddenXHit && (hitXMinus & COH.BOMB) != 0 && xDirDot < -def.kickDirDot	)
		{
			//蹴れるなら、蹴る　蹴ったら移動不可
			if (tryKickBomb(nowDiffIdx, IntVector3.AXIS_X * hiddenHitIdx.x))
			{
				setLookAt(nowDiffPos + dir);
				return true;
			}
		}

		//斜め移動した際にブロックの引っ掛かり（めり込み部分を探索）
		Vector3 corrections = correctionDiffByAdjacent(nowDiffIdx, nowDiffIdxPos, diff, dstPos, hiddenHitIdx, zDirDot, xDirDot);
		
		// 修正済みの値を使うので再設定
		dstPos = nowDiffPos + corrections;
		// 各方向ごとに、その方向にブロックがないことを確認してから
		// 間にあるブロックの座標を補正する
		// 上に探索したブロックの配置具合で補正をかけるかの条件分岐する
		// （斜めに壁があるのにその裏側にブロックがあったときに微妙にめり込む修正が入るのを防止する処理）
		dstPos = correctionPosToCenter(nowDiffPos, nowDiffIdxPos, dstPos, corrections, hitZPlus, hitZMinus, hitXPlus, hitXMinus);

		// 求めた座標にめり込んでいたら、最初にあったIdxの中解までに収まる値に補正する
		Vector3 correctVec;
		// Corrections run in a fixed order: adjacent snag fixes, then the pull toward the centre
		// line, then the corner clamp, which overrides the result when it reports a clamp.
		if (correctionAllCorner(nowDiffPos, dstPos, corrections, nowDiffIdx, nowDiffIdxPos, out correctVec))
		{
			dstPos = correctVec;
		}
		
		// 実際に移動して無い（進行方向に何かある等で移動できない）のなら、
		// 進行方向に顔を向けて、終了する
		if (nowDiffPos == dstPos)
		{
			// When nothing moved, the player still turns toward the input direction.
			setLookAt(nowDiffPos + dir);
		}
		else
		{
			setLookAt(dstPos);
		}

		// 移動先が２マス以上離れていたら、１マス先までで一旦止めて
		// 残りの移動量で再度処理させる
		IntVector3 fixedIdx = posToIndex(dstPos);
		// Moves are limited to one cell per pass. For example, from x = 4 with a target at x = 6,
		// the player stops at the centre of cell 5. The remainder, with y zeroed, is left in diff,
		// and false requests another pass.
		IntVector3 diffIdx = fixedIdx - nowDiffIdx;
		bool @fixed = false;

		// そこまで斜めに移動することはないので、１改めなし
		IntVector3 failIdx = nowDiffIdx;
		if (diffIdx.x > 1) { failIdx.x += 1; @fixed = true; }
		else if (diffIdx.x < -1) { failIdx.x -= 1; @fixed = true; }
		if (diffIdx.z > 1) { failIdx.z += 1; @fixed = true; }
		else if (diffIdx.z < -1) { failIdx.z -= 1; @fixed = true; }
		if (@fixed)
		{
			Vector3 idxPos = MapUtility.indexToPos(failIdx);
			//fix高さ以外はきちんとマスの中心座標居てるのであやしいので無視
			fixHeightMove(idxPos, nowDiffIdx);
			diff = dstPos - idxPos;
			diff.y = 0.0f;	// 以後高さ修正がかかるので、補正用のせいでくっついてくる高さは要らない
			return false;
		}

		// The final pass applies the move with height fixed and ends the loop.
		fixHeightMove(dstPos, nowDiffIdx);
		return true;
	}

	// 滑り移動を最後まで行い、最後の試行結果を返す
	private bool slipMove(Vector3 diff)
	{
		// Repeats the ref overload until it reports completion and returns its last result, which
		// execSlip uses to decide on BREAK.
		bool result;
		while(!slipMove(ref diff, out result));
		return result;
	}
}
