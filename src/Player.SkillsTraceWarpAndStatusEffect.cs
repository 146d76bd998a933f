/// <summary>
/// プレイヤークラス
/// </summary>
public partial class Player : IEnemyTarget, ITrackTarget, Fire.IInvoker, Bomb.IBombOperator, FallState.IFallable, AbstractBattleUIBase.IUILink
{
	//======================================================================
	// スキル
	//----------------------------------------------------------------------

	/// <summary>
	/// 特殊スキル： トレース
	/// </summary>
	private class SkillTrace : ISkill, ISkillState, ISKillInfo
	{
		//================================================================================
		// クラス定義
		//--------------------------------------------------------------------------------

		//================================================================================
		// 定数
		//--------------------------------------------------------------------------------

		//================================================================================
		// クラス変数
		//--------------------------------------------------------------------------------

		//================================================================================
		// 内部データ
		//--------------------------------------------------------------------------------

		private Player				_player;				// プレイヤ
		/// <summary>
		/// Bomb type from before the first trace, restored by reset().
		/// </summary>
		private Bomb.TYPE			_bombType;				// 模倣ボムタイプ (逃がし用)
		private ISkill				_tracedSkill;			// 模倣スキル
		private ISkillState			_tracedSkillState;		// 模倣走行
		private bool				_isParamTraced;			// ステ情報模倣中か
		/// <summary>
		/// Set by begin() and consumed by postUpdate(). This makes the trace happen in a later
		/// update pass, not inside begin().
		/// </summary>
		private bool				_beginTrace;			// スキルの模倣を開始するか (フレームをまたいで模倣させるためのリクエスト情報)

		private PlayerSkillTraceAssets _asset;				// アセット
		private StatusParamData		_statusParamData = default(StatusParamData);	// 元のステータス情報 (逃がし用)
		private CharacterDataManager.PlayerSkillID	_currentSkillId 				// スキルID (特殊スキル情報の模倣用で使用)
												= default(CharacterDataManager.PlayerSkillID);
		/// <summary>
		/// Indexed directly by (int)SKILL_TYPE. Every slot must stay inside this length, and
		/// out-of-range types are skipped by the isValidIndex checks rather than failing. Empty
		/// slots stay null.
		/// </summary>
		private ISkill[]			_skillTable	= new ISkill[21];				// スキル一時保管テーブル

		//================================================================================
		// プロパティ
		//--------------------------------------------------------------------------------

		/// <summary>
		/// スキルタイプ
		/// </summary>
		public SKILL_TYPE			skillType		{ get { return _currentSkillId.skillType; } }

		/// <summary>
		/// チャージ可能か
		/// </summary>
		public bool					chargeable		{ get { return (_tracedSkill == null)? (false): (_tracedSkill.chargeable); } }

		/// <summary>
		/// チャージ率
		/// </summary>
		public float				chargeRate		{ get { return (_tracedSkill == null)? (0f): (_tracedSkill.chargeRate); } }

		/// <summary>
		/// ボムタイプ
		/// </summary>
		public Bomb.TYPE			bombType		{ get { return (_tracedSkill == null)? ((Bomb.TYPE)(-1)): (_tracedSkill.bombType); } }

		/// <summary>
		/// 基底状態から移動可能か
		/// </summary>
		public bool					entrustEnable	{ get { return (_tracedSkillState == null)? (true): (_tracedSkillState.entrustEnable); } }

		/// <summary>
		/// ブロックを破壊するか
		/// </summary>
		public bool					isInfluenceTheFloor	{ get { return (_tracedSkillState == null)? (true): (_tracedSkillState.isInfluenceTheFloor); } }

		/// <summary>
		/// スキルのアセット
		/// </summary>
		public AbstractPlayerSkillAssets	skillAssets	{ get { return (_tracedSkill == null)? (_asset): _tracedSkill.skillAssets; } }

		//================================================================================
		// 定数
		//--------------------------------------------------------------------------------

		/// <summary>
		/// SE名
		/// </summary>
		private struct SE
		{
			public const string TRACE		= "SE_btl_trace_21";
		}

		//================================================================================
		// フィールド
		//--------------------------------------------------------------------------------

		//================================================================================
		// 関数
		//--------------------------------------------------------------------------------

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="assetsKey"></param>
		/// <param name="player"></param>
		public SkillTrace(string assetsKey, int stateIndex, Player player, UnityEngine.Transform root)
		{
			// The owning player must be set before the skill table is filled below, because
			// reset() at the end reads this field only when stats were traced, and destroy()
			// clears it again.
			this._player = player;

			// アセット確保
			this._asset = SingletonBaseWithGameObject<ContentManager>.getInstance().lendPlayerSkillAssets(assetsKey, player._model.transform) as PlayerSkillTraceAssets;

			// 有効なキャラのスキルは一通り生成
			CharacterDataManager.PlayerSkillID[] currentSkillIDs = SingletonBase<CharacterDataManager>.getInstance().getPlayerSkillIds();
			// One instance of every other character's skill is built up front, so tracing only
			// switches references and never loads assets at trace time. A null id list leaves the
			// table empty, and every later trace then finds a null skill.
			if(currentSkillIDs != null){
				for(int i = 0; i < currentSkillIDs.Length; ++i){
					CharacterDataManager.PlayerSkillID skillID = currentSkillIDs[i];
					SKILL_TYPE skillType = skillID.skillType;
					// NONE and MAX are not real skills. TRACE is skipped so a traced skill can
					// never be this same class again.
					if(	(skillType == SKILL_TYPE.NONE) ||
						(skillType == SKILL_TYPE.TRACE) ||
						(skillType == SKILL_TYPE.MAX)
					){
						continue;
					}
					int skillIdx = (int)skillType;
					// A duplicate skill type in the id list keeps the first instance only, so each
					// slot is created at most once.
					if( !this._skillTable.isValidIndex(skillIdx) ||
						(this._skillTable[skillIdx] != null)
					){
						continue;
					}
					this._skillTable[skillIdx] = player.createSkill(skillID.skillType, skillID.assetsKey, stateIndex, root);
				}
			}

			// 初期化
			this.reset();
		}

		/// <summary>
		/// 破棄する
		/// </summary>
		public void destroy()
		{
			// This object owns every skill created into the table, so all of them are destroyed
			// here, including the one currently traced.
			for(int i = 0; i < this._skillTable.Length; ++i){
				ISkill skill = this._skillTable[i];
				if(skill == null){
					continue;
				}
				skill.destroy();
			}

			this._player = null;

			// アセットをリリース
			ContentManager contentMgr = SingletonBaseWithGameObject<ContentManager>.getInstance();
			if(contentMgr != null){
				contentMgr.returnPlayerSkillAssets(this._asset);
			}
			this._asset = null;
		}

		/// <summary>
		/// 状態初期化
		/// </summary>
		public void reset()
		{
			// Clears a pending trace request so a reset between begin() and postUpdate() does not
			// trace on the next frame.
			this._beginTrace = false;

			// 模倣スキルはnullにしておく
			if(this._tracedSkill != null){
				this._tracedSkill.reset();
				this._tracedSkill = null;
			}

			// 描画用のスキルIDは空にしておく
			this._currentSkillId = new CharacterDataManager.PlayerSkillID() {
				skillType	= SKILL_TYPE.TRACE,
				assetsKey	= (this._asset != null)? (this._asset.playerSkillAssetsKey): (null),
			};

			// ステータスは元に戻す
			if(this._isParamTraced){
				Status status = this._player._status;
				if(status != null){
					status.copyFrom(this._statusParamData);
					status.setBombType(this._bombType);
				}
				this._isParamTraced = false;
			}

			// 模倣走行はnullにしておく
			this._tracedSkillState = null;
		}

		/// <summary>
		/// スキル中断
		/// </summary>
		public void cancel()
		{
			// 模倣中のスキルに委譲
			if(this._tracedSkill == null){
				// With nothing traced there is nothing to interrupt. The same null check guards
				// every forwarding method below.
				return;
			}
			this._tracedSkill.cancel();
		}

		/// <summary>
		/// 更新
		/// </summary>
		public void update()
		{
			// アセットの更新
			if(this._asset != null){
				this._asset.effects.updateActive();
			}

			// 模倣中のスキルに委譲
			if(this._tracedSkill == null){
				return;
			}
			this._tracedSkill.update();
		}

		/// <summary>
		/// 最終更新
		/// </summary>
		public void postUpdate()
		{
			// 模倣中のスキルの更新
			if(this._tracedSkill != null){
				// Once a skill is traced, postUpdate only forwards to it, and no new target is
				// picked until reset() clears the traced skill.
				this._tracedSkill.postUpdate();
				return;
			}

			// スキルの模倣を開始していないので処理終了
			if(!this._beginTrace){
				return;
			}
			// The request is consumed before any failure exit, so a failed attempt is not retried
			// on the next frame.
			this._beginTrace = false;

			// プレイヤがいない場合は外部から帰ってこないので処理終了
			if(this._player == null){
				return;
			}

			// プレイヤビットの取得に失敗しているので模倣対象はいないものとして処理終了
			Bit32 maskPlayerBits = new Bit32();
			// The target is picked from the players flagged in the current index bits. If none are
			// set, the skill counts as a failed invocation.
			if( !this._player.getCurIndexPlayerBits(ref maskPlayerBits) ||
				!maskPlayerBits.isUpAnyBit()
			){
				this._player.onFailedToInvokeSpecialSkill();
				return;
			}

			// プレイヤコントローラがいないため模倣対象は見つからなかったものとして処理終了
			PlayerController playerCtrl = this._player._playerCtrl;
			if(playerCtrl == null){
				this._player.onFailedToInvokeSpecialSkill();
				return;
			}

			// 模倣対象をランダムに抽出 (死んでいる人はウツシにしない)
			int maskCount = 0;
			for(int i = 0; i < 8; ++i){
				if( (i == this._player._playerIndex) ||
					!maskPlayerBits.isUp(i)
				){
					continue;
				}
				Player player = playerCtrl.getPlayer(i);
				if(player == null || player.isDead){
					continue;
				}
				++maskCount;
			}
			// When nobody is eligible, the second loop matches no one, maskPlayer stays null and
			// the failure branch below runs.
			int maskIdx = SingletonBase<RandomManager>.getInstance().range(0, maskCount);
			Player maskPlayer = null;
			maskCount = 0;
			for(int i = 0; i < 8; ++i){
				if( (i == this._player._playerIndex) ||
					!maskPlayerBits.isUp(i)
				){
					continue;
				}
				Player player = playerCtrl.getPlayer(i);
				if(player == null || player.isDead){
					continue;
				}
				if(maskCount == maskIdx){
					maskPlayer = player;
					break;
				}
				++maskCount;
			}

			// 模倣対象が見つからなかったので処理終了
			if(maskPlayer == null){
				this._player.onFailedToInvokeSpecialSkill();
				return;
			}

			// ステータスが取れないので模倣できず処理終了
			Status maskStatus = maskPlayer._status;
			if(maskStatus == null){
				this._player.onFailedToInvokeSpecialSkill();
				return;
			}

			// 模倣対象のスキルIDを取得して模倣スキルを確保
			ISKillInfo maskSkillInfo = maskStatus.specialSkillInfo;
			// A target with no skill info sets the id to NONE. After that, begin() returns early
			// without tracing until reset() restores the TRACE id.
			if(maskSkillInfo == null){
				// 情報が取れなかったのでウツシ状態を解除
				this._currentSkillId = CharacterDataManager.PlayerSkillID.NONE;
			}else{
				// 取れたのでウツシへ
				this._currentSkillId.skillType = maskSkillInfo.skillType;
				AbstractPlayerSkillAssets skillAssets = maskSkillInfo.skillAssets;
				this._currentSkillId.assetsKey = (skillAssets != null)? (skillAssets.playerSkillAssetsKey): (null);
				int skillIdx = (int)this._currentSkillId.skillType;
				// If the target's skill type has no slot or no prebuilt instance, only the stats
				// below are copied, and the skill stays untraced.
				if(this._skillTable.isValidIndex(skillIdx)){
					// 模倣スキルの切り替え
					this._tracedSkill = this._skillTable[skillIdx];
					this._tracedSkillState = this._skillTable[skillIdx] as ISkillState;
					if(this._tracedSkill != null){
						// The shared instance may still hold state from an earlier trace, so it is
						// reset before use.
						this._tracedSkill.reset();

						// キャラクターのスキルアニメも変更
						CharacterModel charaModel = this._player._charaModel;
						if(charaModel != null){
							charaModel.setSkillAnim(this._tracedSkill.skillAssets);
						}
					}
				}
			}

			// 残処理
			Status	status = this._player._status;
			if(status != null){
				// パラメータ書き換え (元の情報は保持しておく)
				if(!this._isParamTraced){
					status.copyTo(out this._statusParamData);
					this._bombType = status.normalSkillBombType;
					this._isParamTraced = true;
				}
				StatusParamData maskData;
				maskStatus.copyTo(out maskData);
				// The target's stats and normal bomb type are copied over this player's.
				status.copyFrom(maskData);
				status.setBombType(maskStatus.normalSkillBombType);
			}

			// ウツシのエフェクト
			if(this._asset != null){
				this._asset.effects.playEffect(0);
			}

			// ウツシは足音がなくなるのでその代わりの音を鳴らす
			this._player.playSe(SE.TRACE);
		}

		/// <summary>
		/// 開始
		/// </summary>
		/// <param name="player"></param>
		/// <param name="isDelay"></param>
		/// <returns></returns>
		public bool begin(Player player, bool isDelay)
		{
			// スキルを持たない状態では模倣開始は行わない
			if(this._currentSkillId.skillType == SKILL_TYPE.NONE){
				// Returns true without doing anything, so a skill-less trace is not reported as a
				// failed begin.
				return true;
			}

			// 模倣中のスキルには委譲
			if(this._tracedSkill != null){
				return this._tracedSkill.begin(player, isDelay);
			}

			// 模倣の継続
			this._beginTrace = true;
			return true;
		}

		/// <summary>
		/// 終了
		/// </summary>
		/// <param name="player"></param>
		/// <param name="isDelay"></param>
		public void end(Player player, bool isDelay)
		{
			// 模倣中のスキルには委譲
			if(this._tracedSkill == null){
				return;
			}
			this._tracedSkill.end(player, isDelay);
		}
		/// <summary>
		/// ポーズ時の処理
		/// </summary>
		public void onPause()
		{
			// 模倣中のスキルには委譲
			if(this._tracedSkill == null){
				return;
			}
			this._tracedSkill.onPause();
		}

		/// <summary>
		/// ポーズ解除時の処理
		/// </summary>
		public void onResume()
		{
			// 模倣中のスキルには委譲
			if(this._tracedSkill == null){
				return;
			}
			this._tracedSkill.onResume();
		}

		/// <summary>
		/// 走行委託開始時に呼ばれる
		/// </summary>
		/// <param name="requestSkillReset"></param>
		public void onStartEntrust(bool requestSkillReset)
		{
			// 模倣中のスキルには委譲
			if(this._tracedSkill == null){
				return;
			}
			this._tracedSkill.onStartEntrust(requestSkillReset);
		}

		/// <summary>
		/// 走行委託終了時に呼ばれる
		/// </summary>
		public void onEndEntrust()
		{
			// 模倣中のスキルには委譲
			if(this._tracedSkill == null){
				return;
			}
			this._tracedSkill.onEndEntrust();
		}

		/// <summary>
		/// ボムタイプの設定
		/// </summary>
		/// <param name="bombType"></param>
		/// <returns></returns>
		public bool setBombType(Bomb.TYPE bombType)
		{
			// 模倣中のスキルには委譲
			if(this._tracedSkill == null){
				// Returns false while nothing is traced, so the caller sees the bomb type as not
				// handled by this skill.
				return false;
			}

			return this._tracedSkill.setBombType(bombType);
		}

		/// <summary>
		/// 速度パラメータの取得
		/// </summary>
		/// <returns></returns>
		public SpeedParam getSpeedParam()
		{
			// 模倣中のスキルには委譲
			if(this._tracedSkill == null){
				return SpeedParam.INVALID;
			}
			return this._tracedSkill.getSpeedParam();
		}

		public void entry(FsmSystem fsm)
		{
			// 模倣中の走行には委譲
			if(this._tracedSkillState == null){
				return;
			}
			this._tracedSkillState.entry(fsm);
		}

		public FsmSystem.ACTION execute(FsmSystem fsm)
		{
			// 模倣中の走行には委譲
			if(this._tracedSkillState == null){
				// With no traced state, the skill state ends at once instead of stalling the state
				// machine.
				return FsmSystem.ACTION.END;
			}
			return this._tracedSkillState.execute(fsm);
		}

		public void exit(FsmSystem fsm)
		{
			// 模倣中の走行には委譲
			if(this._tracedSkillState == null){
				return;
			}
			this._tracedSkillState.exit(fsm);
		}
	}

	/// <summary>
	/// 特殊スキル： フィールド洗脳
	/// </summary>
	private partial class SkillTemptationField : AbstractSkillState, ISkill, ISKillInfo
	{
		//================================================================================
		// クラス定義
		//--------------------------------------------------------------------------------

		//================================================================================
		// 定数
		//--------------------------------------------------------------------------------

		/// <summary>
		/// SE名
		/// </summary>
		private struct SE
		{
			public static readonly string	INVOKE	= "SE_btl_tokimeki_24";
		}

		/// <summary>
		/// 状態
		/// </summary>
		// SkillTemptationField.State stands again in Player.SkillsShieldToTemptationField.cs; that copy is built.
#if DUPLICATE_DEFINITION
		private struct State
		{
			/// <summary>
			/// Each field holds the index returned by the state machine's add(), not a fixed
			/// constant.
			/// </summary>
			public int		INIT;
			public int		PREPARE;
			public int		TEMPTATION;
			public int		POST_WAIT;
			public int		END;
		}
#endif

		//================================================================================
		// クラス変数
		//--------------------------------------------------------------------------------

		/// <summary>
		/// 洗脳範囲の開始インデックスのオフセット
		/// </summary>
		private static readonly IntVector3		RANGE_START_OFFSET = new IntVector3(-1, 0, -1);

		//================================================================================
		// 内部データ
		//--------------------------------------------------------------------------------

		//================================================================================
		// プロパティ
		//--------------------------------------------------------------------------------

		//================================================================================
		// フィールド
		//--------------------------------------------------------------------------------

		//================================================================================
		// 関数
		//--------------------------------------------------------------------------------

		/// <summary>
		/// 終了処理
		/// </summary>
		/// <param name="fsm"></param>
		private void entryEnd(FsmSystem fsm)
		{
			Player player = this.getPlayerInstance();
			if(player != null){
				player.setState(player.STATE.PLAY, isSendEvent:false);
			}
		}

		/// <summary>
		/// 洗脳の影響を与える
		/// </summary>
		private void temptationPlayersAndEnemies(
			Map map, 
			PlayerController playerCtrl, 
			EnemyController enemyCtrl, 
			int			invokerPlayerIndex, 
			SKILL_TYPE	invokerSpecialSkillType, 
			StatusEffectOption statusEffectOp, 
			IntVector3	baseIdx, 
			int			rangeV, 
			int			rangeH, 
			IntVector3	rangeStartOffset)
		{
			if(map == null){
				return;
			}
			// Each cell of the rangeV by rangeH by rangeH block is visited once. z resets for
			// every h row, and x advances after each row.
			IntVector3	start = baseIdx + rangeStartOffset;
			IntVector3	idx = start;
			for(int v = 0; v < rangeV; ++v){
				idx.x = start.x;
				for(int h = 0; h < rangeH; ++h){
					idx.z = start.z;
					for(int i = 0; i < rangeH; ++i, ++idx.z){
						// エリアの取得
						Map.MapElement element = map.getMapElement(idx);
						// Cells outside the map have no element and are skipped.
						if(element == null){
							continue;
						}

						// プレイヤの洗脳化通知
						if( playerCtrl != null && 
							element.isExistPlayer
						){
							for(int j = 0; j < playerCtrl.playerMax; ++j){
								// The invoker and any player whose special skill has the same type
								// as the invoker's are left unaffected, as are dead or invincible
								// players.
								if( (j == invokerPlayerIndex) ||
									!element.isExist(j)
								){
									continue;
								}
								Player player = playerCtrl.getPlayer(j);
								if( player == null ||
									player.isDead ||
									player.isInvincible() || 
									(player.specialSkillType == invokerSpecialSkillType)
								){
									continue;
								}

								// 洗脳状態の付与を行う
								player.breakRequestByPlayer(invokerPlayerIndex);
								player.statusEffectRequestByPlayer(
									invokerPlayerIndex, 
									StatusEffect.TYPE.TEMPTATION, 
									statusEffectOp);
							}
						}

						// エネミーの洗脳化通知
						if( enemyCtrl != null && 
							element.isExistEnemies
						){
							// c counts the enemies found in this cell, so the loop stops as soon
							// as every enemy set in the cell's bits has been seen, not after every
							// enemy slot.
							int count = element.enemyBits.count;
							for(int j = 0, c = 0; (j < enemyCtrl.enemyCount) && (c < count); ++j){
								// エネミーを自身が持っていない
								if(!element.isExistEnemy(j)){
									continue;
								}
								++c;

								// エネミーの取得
								Enemy enemy = enemyCtrl.getEnemy(j);
								if(	enemy == null ||
									enemy.isInvincible() ||
									enemy.isDead()
								){
									continue;
								}

								// エネミーを混乱状態にする
								enemy.stun();
							}
						}
					}
					++idx.x;
				}
				++idx.y;
			}
		}
	}

	/// <summary>
	/// 特殊スキル：ワープ
	/// </summary>
	private class SkillWarp : AbstractSkillWarp
	{
		//================================================================================
		// クラス定義
		//--------------------------------------------------------------------------------

		//================================================================================
		// 定数
		//--------------------------------------------------------------------------------

		/// <summary>
		/// SE名
		/// </summary>
		private struct SE
		{
			public const string	START_WARP	= "SE_btl_zero_shift_a_01_22";
			public const string END_WARP	= "SE_btl_zero_shift_a_02_22";
		}

		/// <summary>
		/// 状態
		/// </summary>
		private struct State
		{
			public int		INIT;
			public int		START;
			public int		PRE_WARP;
			public int		WARP;
			public int		END;
		}

		//================================================================================
		// クラス変数
		//--------------------------------------------------------------------------------

		//================================================================================
		// 内部データ
		//--------------------------------------------------------------------------------

		private readonly State			STATE;				// 状態

		private PlayerSkillWarpAssets	_asset;			// アセット
		private FsmSystem				_fsm			= new FsmSystem();	// 有限ステートマシン
		private WarpPointInfo			_warpTarget		= WarpPointInfo.create();	// ワープ対象

		//================================================================================
		// プロパティ
		//--------------------------------------------------------------------------------

		/// <summary>
		/// スキルタイプ
		/// </summary>
		public override SKILL_TYPE	skillType	{ get { return SKILL_TYPE.WARP; } }

		/// <summary>
		/// スキルのアセット
		/// </summary>
		public override AbstractPlayerSkillAssets	skillAssets	{ get { return this._asset; } }

		//================================================================================
		// フィールド
		//--------------------------------------------------------------------------------

		//================================================================================
		// 関数
		//--------------------------------------------------------------------------------

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="assetsKey"></param>
		/// <param name="player"></param>
		public SkillWarp(string assetsKey, int stateIndex, Player player, UnityEngine.Transform root) : base(stateIndex, player)
		{
			// アセット確保
			this._asset = SingletonBaseWithGameObject<ContentManager>.getInstance().lendPlayerSkillAssets(assetsKey, root) as PlayerSkillWarpAssets;

			// PRE WARPステートの設定
			PlayerSkillWarpDefData playerSkillWarpDef = SingletonBase<DefineManager>.getInstance().playerSkillWarpDef;
			// Without definition data the pre-warp state keeps whatever parameters it already had.
			if(playerSkillWarpDef != null){
				this.preWarpState.setParam(new PreWarpState.Params() {
					prepareTime		= playerSkillWarpDef.prepareTime,
					vanishingTime	= playerSkillWarpDef.vanishingTime,
					warpableRange	= playerSkillWarpDef.warpableRange,
				});
			}

			// 有限ステートマシンの設定
			this._fsm.init(5);
			this.STATE.INIT		= this._fsm.add(new FsmState("init",		null,						null,						null));
			this.STATE.START	= this._fsm.add(new FsmState("start",		this.entryStart,			this.execImmediateNext,		null));
			this.STATE.PRE_WARP	= this._fsm.add(this.preWarpState);
			this.STATE.WARP		= this._fsm.add(new FsmState("warp",		this.entryWarp,				this.execImmediateNext,		null));
			this.STATE.END		= this._fsm.add(new FsmState("end",			this.entryEnd,				null,						null));
			// One pass is run right away so the machine settles in its first state before any
			// entry() call.
			this._fsm.execute();
		}

		/// <summary>
		/// 破棄する
		/// </summary>
		public override void destroy()
		{
			// reset() only clears the warp target, so it runs before the assets are returned.
			this.reset();

			// アセットをリリース
			ContentManager contentMgr = SingletonBaseWithGameObject<ContentManager>.getInstance();
			if(contentMgr != null){
				contentMgr.returnPlayerSkillAssets(this._asset);
			}
			this._asset = null;

			// 基底
			base.destroy();
		}

		/// <summary>
		/// 状態初期化
		/// </summary>
		public override void reset()
		{
			// Only the target is cleared. Cooldown and the player's state are left unchanged.
			this._warpTarget.reset();
		}

		/// <summary>
		/// スキル中断
		/// </summary>
		public override void cancel()
		{
			this.reset();
		}

		/// <summary>
		/// 更新
		/// </summary>
		public override void update()
		{
			// アセットの更新
			if(this._asset != null){
				this._asset.effects.updateActive();
			}
		}

		/// <summary>
		/// ポーズ時の処理
		/// </summary>
		public override void onPause()
		{
			if(this._asset != null){
				this._asset.effects.pauseAll();
			}
		}

		/// <summary>
		/// ポーズ解除時の処理
		/// </summary>
		public override void onResume()
		{
			if(this._asset != null){
				this._asset.effects.resumeAll();
			}
		}

		public override void entry(FsmSystem fsm)
		{
			// 基底
			base.entry(fsm);

			// 内部ステートマシンを設定
			this._fsm.setState(this.STATE.START);
		}

		public override FsmSystem.ACTION execute(FsmSystem fsm)
		{
			Player player = this.getPlayerInstance();
			if(player != null){
				// 移動要求があったのでプレイに戻る
				if(player.updateMovePosCmd()){
					fsm.setState(player.STATE.PLAY);
					return FsmSystem.ACTION.END;
				}

				// 強制移動の更新処理
				player.updateForceMove();

				// マップ制限の更新
				if(player.updateByMap(fsm)){
					return FsmSystem.ACTION.END;
				}
			}

			// 有限ステートマシンの更新
			this._fsm.execute();

			return FsmSystem.ACTION.END;
		}

		public override void exit(FsmSystem fsm)
		{
			// 基底
			base.exit(fsm);

			// 内部ステートマシンを解除
			this._fsm.setState(this.STATE.INIT);
			this._fsm.execute();
			this._fsm.execute();

			// 状態初期化
			this.reset();
		}

		/// <summary>
		/// 開始処理
		/// </summary>
		/// <param name="fsm"></param>
		private void entryStart(FsmSystem fsm)
		{
			Player player = this.getPlayerInstance();
			if(player == null){
				return;
			}

			// エフェクトの開始
			if(this._asset != null){
				_asset.effects.playEffect(0, player.pos);
			}

			// SEの再生
			player.playSe(SE.START_WARP);

			// キャラの向きを禁止マスの向きに変える
			IntVector3 forward = player.fixForward;
			player.setLookAt(forward);
		}

		/// <summary>
		/// ワープ処理
		/// </summary>
		/// <param name="fsm"></param>
		private void entryWarp(FsmSystem fsm)
		{
			Player player = this.getPlayerInstance();
			if(player == null){
				return;
			}

			// SEの再生
			player.playSe(SE.END_WARP);

			// クールタイムの要求
			PlayerSkillWarpDefData playerSkillWarpDef = SingletonBase<DefineManager>.getInstance().playerSkillWarpDef;
			if(playerSkillWarpDef != null){
				// The cooldown is requested whether or not a target was found, so a warp that
				// misses still costs its cooldown.
				this.requestCoolDown(playerSkillWarpDef.coolTime);
			}

			// ワープ先が無かったので処理終了
			if(!this._warpTarget.isTargetting){
				if(this._asset != null){
					_asset.effects.playEffect(1, player.pos, player.rot);
				}
			}else{
				// ワープ先インデックスを取得
				UnityEngine.Vector3 warpPos	= UnityEngine.Vector3.zero;
				IntVector3 warpPosIdx	= IntVector3.ZERO;
				this.calcWarpPosAndIndex(this._warpTarget, out warpPos, out warpPosIdx);

				// ワープ先インデックスの影響を受けるか判定
				player.setPos(warpPos, calcIndexEnable : true);

				// 影響を受けるかの判定が走ると移動位置が変わるので
				// 描画用の座標を強制的に配置先の座標に合わせる
				player.resetPosBufferWithCurrentPos();

				// ワープのエフェクト
				if(this._asset != null){
					_asset.effects.playEffect(1, player.pos, player.rot);
				}
			}
		}




		/// <summary>
		/// 即時次の処理に遷移させるための関数
		/// </summary>
		/// <param name="fsm"></param>
		/// <returns></returns>
		private FsmSystem.ACTION execImmediateNext(FsmSystem fsm)
		{
			// Moves to the next state and returns CONTINUE, so START and WARP each pass on within
			// the same execute() call.
			fsm.next();
			return FsmSystem.ACTION.CONTINUE;
		}

		/// <summary>
		/// 終了処理
		/// </summary>
		/// <param name="fsm"></param>
		private void entryEnd(FsmSystem fsm)
		{
			// 状態初期化
			this.reset();

			Player player = this.getPlayerInstance();
			if(player != null){
				player.setState(player.STATE.PLAY, isSendEvent:false);
			}
		}

		protected override void onFoundWarpableTarget(WarpPointInfo warpSrc, Player warpableTarget)
		{
			if(warpableTarget == null){
				return;
			}
			// Only the last target found is kept, because each call overwrites _warpTarget.
			this.createWarpTargetInfo(warpableTarget.pos, ref this._warpTarget);
		}
	}

	//======================================================================
	// 状態
	//----------------------------------------------------------------------

	/// <summary>
	/// ステータス効果
	/// </summary>
	public partial class StatusEffect : IStatusEffect, IActionListener
	{
		//================================================================================
		// クラス定義
		//--------------------------------------------------------------------------------

		//================================================================================
		// 内部データ
		//--------------------------------------------------------------------------------

		private IChangeParamsListener[]			_pListeners;		// パラメータに変更があった場合のリスナ
		private int								_playerIndex = -1;	// プレイヤー番号

		//--------------------------------------------------------------------------------

		private IEffect							_curEffect		= null;			// 現在の効果
		private IStatusEffectListener			_curEffectListener = null;		// 現在の効果のリスナ
		private BuffKiller						_killerEffect	= new BuffKiller();				// キラー効果
		private BuffFireTolerance				_fireToleranceEffect = new BuffFireTolerance();	// 炎無効効果
		private DebuffSick						_sickEffect		= new DebuffSick();				// 病気効果
		private DebuffSkull						_skullEffect	= new DebuffSkull();			// 卍状態効果
		private DebuffTemptation				_temptationEffect = new DebuffTemptation();		// 洗脳状態効果
		/// <summary>
		/// Only one effect is active at a time. Starting any effect ends the current one.
		/// </summary>
		private TYPE							_curEffectType	= TYPE.NONE;		// 現在の効果のタイプ

		//================================================================================
		// プロパティ
		//--------------------------------------------------------------------------------

		/// <summary>
		/// 現在の効果のオプション
		/// </summary>
		public StatusEffectOption				option			{ get { return (this._curEffect == null)? (StatusEffectOption.INVALID): (this._curEffect.option); } }

		//================================================================================
		// フィールド
		//--------------------------------------------------------------------------------

		//================================================================================
		// 関数
		//--------------------------------------------------------------------------------

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="player"></param>
		/// <param name="paramsListeners"></param>
		public void init(Player player, IChangeParamsListener[] paramsListeners)
		{
			this._killerEffect.init(player);
			this._fireToleranceEffect.init(player);
			this._sickEffect.init(player);
			this._skullEffect.init(player);
			this._temptationEffect.init(player);

			// -1 is the index used for a missing player, and it is passed to the listeners as is.
			this._playerIndex	= (player != null)? (player.playerIndex): (-1);
			this._pListeners	= paramsListeners;
		}

		/// <summary>
		/// 開始
		/// </summary>
		/// <param name="type"></param>
		/// <param name="option"></param>
		/// <param name="seListener"></param>
		/// <returns></returns>
		public bool start(TYPE type, StatusEffectOption option, IStatusEffectListener seListener)
		{
			// 現在の効果を終了
			this.end(this._curEffectType);

			// 効果を開始
			IEffect nextEffect = this.getEffect(type);
			// Types without an effect object still become the current type, with a null effect, so
			// every query falls back to its default.
			if(nextEffect != null){
				// A sick effect refuses to restart with the type it already has, and this method
				// then returns false.
				if(!nextEffect.start(option)){
					return false;
				}
			}

			// 現在の効果を差し替え
			this._curEffect = nextEffect;
			this._curEffectType = type;
			this._curEffectListener = seListener;

			// パラメータ変更通知
			if(this._pListeners != null){
				for(int i = 0; i < this._pListeners.Length; ++i){
					IChangeParamsListener listener = this._pListeners[i];
					if(listener == null){
						continue;
					}

					// The listeners are called after the swap, so option already reports the new
					// effect.
					listener.onStartPlayerStatusEffect(this._playerIndex, this._curEffectType, this.option);
				}
			}

			return true;
		}

		/// <summary>
		/// 終了
		/// </summary>
		public void end(TYPE type)
		{
			// 特定タイプの効果でなければ処理終了
			if(this._curEffectType != type){
				return;
			}

			// パラメータ変更通知
			if(this._pListeners != null){
				for(int i = 0; i < this._pListeners.Length; ++i){
					IChangeParamsListener listener = this._pListeners[i];
					if(listener == null){
						continue;
					}

					listener.onEndPlayerStatusEffect(this._playerIndex, this._curEffectType, this.option);
				}
			}

			// 現在の効果を終わらせる
			this._curEffectType = TYPE.NONE;
			if(this._curEffectListener != null){
				// The status listener is told the effect was cancelled and is then dropped, so it
				// hears this only once.
				this._curEffectListener.onCancelStatusEffect();
				this._curEffectListener = null;
			}
			if(this._curEffect != null){
				this._curEffect.end();
				this._curEffect = null;
			}
		}

		/// <summary>
		/// 現在設定されている状態を終了する
		/// </summary>
		public void endCurEffect()
		{
			this.end(this._curEffectType);
		}

		/// <summary>
		/// 状態初期化
		/// </summary>
		public void reset()
		{
			// Unlike end(), reset notifies no listeners and does not call the status listener.
			if(this._curEffect != null){
				this._curEffect.reset();
				this._curEffect = null;
			}

			this._curEffectType = TYPE.NONE;
		}

		/// <summary>
		/// 更新
		/// </summary>
		/// <param name="player"></param>
		public void update(Player player)
		{
			// 現在の効果を更新
			if(this._curEffect != null){
				this._curEffect.update(player);

				// いずれかの理由で効果が終わったらステータス無しに戻す
				if(this._curEffect.isEnd){
					this.end(this._curEffectType);
				}
			}
		}

		/// <summary>
		/// 最終更新
		/// </summary>
		public void postUpdate()
		{
			// 現在の効果を更新
			if(this._curEffect != null){
				this._curEffect.postUpdate();
			}
		}

		/// <summary>
		/// 通常スキル実行可能か
		/// </summary>
		/// <returns></returns>
		public bool isUsableNormalSkill()
		{
			if(this._curEffect == null){
				return true;
			}
			return this._curEffect.isUsableNormalSkill();
		}

		/// <summary>
		/// 特殊スキル実行可能か
		/// </summary>
		/// <returns></returns>
		public bool isUsableSpecialSkill()
		{
			if(this._curEffect == null){
				return true;
			}
			return this._curEffect.isUsableSpecialSkill();
		}

		/// <summary>
		/// 動けるか
		/// </summary>
		/// <returns></returns>
		public bool isMovable()
		{
			if(this._curEffect == null){
				return true;
			}
			return this._curEffect.isMovable();
		}

		/// <summary>
		/// 向きを変えられるか
		/// </summary>
		/// <returns></returns>
		public bool isDirectionChangeable()
		{
			if(this._curEffect == null){
				return true;
			}
			return this._curEffect.isDirectionChangeable();
		}

		/// <summary>
		/// パンチを返せるか
		/// </summary>
		/// <returns></returns>
		public bool isPunchable()
		{
			if(this._curEffect == null){
				return true;
			}
			return this._curEffect.isPunchable();
		}

		/// <summary>
		/// キック止められるか
		/// </summary>
		/// <returns></returns>
		public bool isKickStopable()
		{
			if(this._curEffect == null){
				return true;
			}
			return this._curEffect.isKickStopable();
		}

		/// <summary>
		/// ステータス効果との判定
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public bool isStatusEffect(TYPE type)
		{
			return (this._curEffectType == type);
		}

		/// <summary>
		/// 通常爆弾設置状態の爆発時間を取得する
		/// </summary>
		/// <returns></returns>
		public float getNormalBombExplosionTime()
		{
			// 条件を満たした場合は特殊な爆発時間を返す
			if(this._curEffect != null){
				// Any active effect decides the fuse time, even one that does not change it. The
				// sick effect returns the standard time for most of its types.
				return this._curEffect.getNormalBombExplosionTime();
			}

			// 標準の爆弾情報を返す
			BombDefData bombDef = SingletonBase<DefineManager>.getInstance().bombDef;
			return bombDef.putExplosionTime;
		}

		/// <summary>
		/// 速度パラメータの取得
		/// </summary>
		/// <returns></returns>
		public SpeedParam getSpeedParam()
		{
			if(this._curEffect == null){
				return SpeedParam.INVALID;
			}
			return this._curEffect.getSpeedParam();
		}

		/// <summary>
		/// エネミー無敵判定
		/// </summary>
		/// <returns></returns>
		public bool isInvincibleToEnemy()
		{
			if(this._curEffect == null){
				return false;
			}
			return this._curEffect.isInvincibleToEnemy();
		}

		/// <summary>
		/// 炎無敵判定
		/// </summary>
		/// <returns></returns>
		public bool isInvincibleToFire()
		{
			if(this._curEffect == null){
				return false;
			}
			return this._curEffect.isInvincibleToFire();
		}

		//~IActionListener
		//--------------------------------------------------------------------------------

		/// <summary>
		/// プレイヤ開始通知
		/// </summary>
		/// <param name="playerIndex"></param>
		public void onStartPlayer(int playerIndex)
		{
		}

		/// <summary>
		/// アイテム獲得通知
		/// </summary>
		/// <param name="playerIndex"></param>
		/// <param name="itemType"></param>
		/// <param name="isPosi"></param>
		public void onGetItem(int playerIndex, ItemTypedef.TYPE itemType, bool isPosi)
		{
			if(this._curEffect != null){
				this._curEffect.onPlayerGetItem(itemType, isPosi);
			}
		}

		/// <summary>
		/// アイテム喪失通知
		/// </summary>
		/// <param name="playerIndex"></param>
		/// <param name="itemType"></param>
		public void onDropItem(int playerIndex, ItemTypedef.TYPE itemType)
		{
			if(this._curEffect != null){
				this._curEffect.onPlayerLostItem(itemType);
			}
		}
		
		/// <summary>
		/// ボム設置通知
		/// </summary>
		/// <param name="playerIndex"></param>
		public void onPutBomb(int playerIndex)
		{
		}
		
		/// <summary>
		/// ボム設置通知
		/// </summary>
		/// <param name="playerIndex"></param>
		public void onPutSpecialBomb(int playerIndex)
		{
		}
		
		/// <summary>
		/// 特殊スキル発動失敗通知
		/// </summary>
		/// <param name="playerIndex"></param>
		public void onFailedToInvokeSpecialSkill(int playerIndex)
		{
		}

		/// <summary>
		/// ボムをキックした
		/// </summary>
		/// <param name="playerIndex"></param>
		public void onKickBomb(int playerIndex)
		{
		}

		/// <summary>
		/// ボムをパンチした
		/// </summary>
		/// <param name="playerIndex"></param>
		public void onPunchBomb(int playerIndex)
		{
		}

		/// <summary>
		/// 設置ボムを持ち上げた
		/// </summary>
		/// <param name="playerIndex"></param>
		public void onLiftBomb(int playerIndex)
		{
		}

		/// <summary>
		/// ボムを投げた
		/// </summary>
		/// <param name="playerIndex"></param>
		public void onThrowBomb(int playerIndex)
		{
		}
		
		/// <summary>
		/// 炎に触れた通知
		/// </summary>
		/// <param name="playerIndex"></param>
		public void onHitFire(int playerIndex, int fireInvokerIndex)
		{
		}

		/// <summary>
		/// 死亡危機通知
		/// </summary>
		/// <param name="playerIndex"></param>
		/// <param name="cause"></param>
		public void onPreDyingPlayer(int playerIndex, COD cause, int killerIndex, IntVector3 deadPointIndex)
		{
		}
		
		/// <summary>
		/// 死亡通知
		/// </summary>
		/// <param name="playerIndex"></param>
		/// <param name="cause"></param>
		public void onDeadPlayer(int playerIndex, COD cause, int killerIndex, IntVector3 deadPointIndex)
		{
		}

		//--------------------------------------------------------------------------------

		/// <summary>
		/// 状態の取得
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		private IEffect getEffect(TYPE type)
		{
			switch(type){
			case TYPE.KILLER:			return this._killerEffect;
			case TYPE.FIRE_TOLERANCE:	return this._fireToleranceEffect;
			case TYPE.SICK:				return this._sickEffect;
			case TYPE.SKULL:			return this._skullEffect;
			case TYPE.TEMPTATION:		return this._temptationEffect;
			}
			return null;
		}

		//================================================================================
		// デバフ系
		//--------------------------------------------------------------------------------

		/// <summary>
		/// デバフ系の病気
		/// </summary>
		public abstract partial class AbstractDebuffSick : IEffect, IRequestStatusEffectListener
		{
			//================================================================================
			// クラス定義
			//--------------------------------------------------------------------------------

			//================================================================================
			// クラス変数
			//--------------------------------------------------------------------------------

			//================================================================================
			// 内部データ
			//--------------------------------------------------------------------------------

			protected Player		_player;				// プレイヤ

			/// <summary>
			/// The order must match the sick TYPE values, with six entries for the random range(0,
			/// 6) draw in start(). Only index 2 has its own behaviour object; the other types act
			/// only through the checks in this class.
			/// </summary>
			private ISickEffect[]	_sickEffects = new ISickEffect[] {
					null,
					null,
					new SickAutoPutBomb(),
					null,
					null,
					null,
				};

			/// <summary>
			/// 現在の病気のオプション
			/// </summary>
			private SickOption		_curOption		= default(SickOption);

			/// <summary>
			/// 現在の病気エフェクト
			/// </summary>
			private ISickEffect		_curSickEffect	= null;

			/// <summary>
			/// Every index from 0 to 7 except this player's own is set.
			/// </summary>
			private Bit32							_otherPlayerBits = new Bit32();
			/// <summary>
			/// Stays true while a handover request is waiting for its result callback. It blocks
			/// new requests and is cleared by reset() or by the callback.
			/// </summary>
			private bool							_grantRequesting;

			//================================================================================
			// プロパティ
			//--------------------------------------------------------------------------------

			/// <summary>
			/// 病気のオプション
			/// </summary>
			public StatusEffectOption				option			{ get {
					StatusEffectOption statusEffectOp = new StatusEffectOption() {
						enable		= true,
						sickOption	= this._curOption,
					};
					return statusEffectOp;
				} }

			/// <summary>
			/// 終了したか
			/// </summary>
			public bool								isEnd			{ get { return (this._curOption.type == TYPE.INVALID); } }

			/// <summary>
			/// 受け渡し要求中か
			/// </summary>
			protected bool							grantRequesting	{ get { return this._grantRequesting; } }

			/// <summary>
			/// エフェクトの種類
			/// </summary>
			public abstract EFF						eff				{ get; }

			//================================================================================
			// フィールド
			//--------------------------------------------------------------------------------

			//================================================================================
			// 関数
			//--------------------------------------------------------------------------------

			/// <summary>
			/// 初期化
			/// </summary>
			/// <param name="player"></param>
			public void init(Player player)
			{
				this._player = player;

				// 自分以外のプレイヤーのフラグを立てておく
				if(this._player != null){
					int myPlayerIndex = this._player._playerIndex;
					for(int i = 0; i < 8; ++i){
						if(myPlayerIndex == i){
							continue;
						}
						this._otherPlayerBits.up(i);
					}
				}

				this._curOption.reset();
			}

			/// <summary>
			/// 開始
			/// </summary>
			/// <param name="option"></param>
			/// <returns></returns>
			public bool start(StatusEffectOption option)
			{
				TYPE type = TYPE.INVALID;
				// Without an option, the start frame is the current frame. A handed-over sickness
				// keeps the start frame it came with, so the same-frame check in postUpdate still
				// applies to it.
				int startFrame = UnityEngine.Time.frameCount;
				if(option.enable){
					type = option.sickOption.type;
					startFrame = option.sickOption.startFrame;
				}

				// 指定がなければランダムに選ぶ
				if(type == TYPE.INVALID){
					type = (TYPE)(SingletonBase<RandomManager>.getInstance().range(0, 6));
				}
				int idx = (int)type;
				// An out-of-range type makes start fail without changing anything.
				if(!this._sickEffects.isValidIndex(idx)){
					return false;
				}
				
				// 現在と同じ状態なので処理終了
				if(this._curOption.type == type){
					return false;
				}

				// 状態設定
				this._curOption.setParam(type, startFrame);
				// May be null for types handled only by the checks in this class.
				this._curSickEffect = this._sickEffects[idx];

				// 効果適用
				if(this._curSickEffect != null){
					this._curSickEffect.start();
				}

				// エフェクト
				this._player.playEffect(this.eff);

				// 音声
				this._player.playVoice(VOICE_TYPE.GET_SKULL_ITEM);

				// 始まった
				return true;
			}

			/// <summary>
			/// 終了
			/// </summary>
			public virtual void end()
			{
				// 効果解除
				if(this._curSickEffect != null){
					this._curSickEffect.end();
				}

				// 状態初期化
				this.reset();
			}

			/// <summary>
			/// 状態初期化
			/// </summary>
			public void reset()
			{
				// エフェクト停止
				this._player.stopEffect(this.eff);

				// 効果初期化
				if(this._curSickEffect != null){
					this._curSickEffect.reset();
				}

				// 情報初期化
				this._curOption.reset();
				this._curSickEffect = null;
				this._grantRequesting = false;
			}

			/// <summary>
			/// 更新
			/// </summary>
			/// <param name="player"></param>
			public void update(Player player)
			{
				// 効果の更新
				if(this._curSickEffect != null){
					this._curSickEffect.update(player);
				}
			}

			/// <summary>
			/// 最終更新
			/// </summary>
			public void postUpdate()
			{
				// 受け渡し要求中は判定できない
				if(this._grantRequesting){
					return;
				}

				// 当たりの判定
				if(this._player == null){
					return;
				}

				Bit8 maskPlayerBits;
				Bit32 maskEnemyBits;
				this._player.findHitUnitBits(out maskPlayerBits, out maskEnemyBits);

				int maskCount = 0;
				PlayerController playerCtrl = this._player.player;
				if(playerCtrl != null && maskPlayerBits.isUpAnyBit()){
					// In the frame where a sickness was given, the cell checks below are skipped,
					// so contact at once (for example after a trace) still counts.
					bool isInSameStartFrame = (this._curOption.startFrame == UnityEngine.Time.frameCount);
					for(int i = 0; i < playerCtrl.playerMax; ++i){
						if(!maskPlayerBits.isUp(i)){
							continue;
						}
						Player contactPlayer = playerCtrl.getPlayer(i);
						if(contactPlayer == null || !contactPlayer.canReceiveSick()){
							continue;
						}

						// 受け渡しの際にインデックスフラグ判定を緩和する
						// 移動した瞬間はインデックスフラグを無くしたいが
						// ウツシなどの性質上フラグの継続をしたい
						if(isInSameStartFrame == false){
							// NOTE: 特定の場合のみ継続したいので偏った条件になっている

							if(this._player.isStraddleIndex && contactPlayer.isStraddleIndex){
								if(this._player.idx == contactPlayer.idx){
									continue;
								}
							}

							if(!this._player.isStraddleIndex && (this._player.idx != contactPlayer.idx)){
								continue;
							}

							if(!this._player.isStraddleIndex && !contactPlayer.isStraddleIndex){
								continue;
							}
						}

						// The static buffer is shared by every instance. Its capacity must cover
						// playerMax.
						AbstractDebuffSick._tmpTargetPlayerIndices[maskCount] = i;
						++maskCount;
					}
				}
				if(maskCount <= 0){
					return;
				}

				// 病気の受け渡し先を探す
				int playerIndex = AbstractDebuffSick._tmpTargetPlayerIndices[SingletonBase<RandomManager>.getInstance().range(0, maskCount)];
				Player toPlayer = playerCtrl.getPlayer(playerIndex);
				if(toPlayer == null){
					return;
				}
				
				if(toPlayer.isDead || !toPlayer.canReceiveSick()){
					return;
				}

				// 病気の受け渡し要求
				this._grantRequesting = true;
				if(this.infectToOtherPlayer(this._player.playerIndex, toPlayer, this)){
					return;
				}
				this._grantRequesting = false;
			}

			/// <summary>
			/// 病気を受け渡しの開始要求術前処理を通知
			/// </summary>
			/// <param name="result"></param>
			/// <param name="targetPlayer"></param>
			/// <param name="type"></param>
			/// <param name="option"></param>
			public virtual void onRequestStartStatusEffectCalc(bool result, Player targetPlayer, StatusEffect.TYPE type, StatusEffectOption option)
			{
				// 受け渡しに失敗したので処理しない
				if(!this._grantRequesting){
					return;
				}
				// A callback that arrives when no request is waiting is ignored.
				this._grantRequesting = false;

				// 受け渡しに失敗したので処理しない
				if(!result){
					return;
				}

				// 受け渡しが完了なので自分を終了させる
				this.end();
			}

			/// <summary>
			/// 通常スキル実行可能か
			/// </summary>
			/// <returns></returns>
			public bool isUsableNormalSkill()
			{
				TYPE type = this._curOption.type;
				switch(type){
				// The CANT_PUT_BOMB sickness blocks the normal skill. AUTO_PUT_BOMB and
				// CANT_PUT_BOMB block the special skill.
				case TYPE.CANT_PUT_BOMB:		return false;
				}
				return true;
			}

			/// <summary>
			/// 特殊スキル実行可能か
			/// </summary>
			/// <returns></returns>
			public bool isUsableSpecialSkill()
			{
				TYPE type = this._curOption.type;
				switch(type){
				case TYPE.CANT_PUT_BOMB:		return false;
				case TYPE.AUTO_PUT_BOMB:		return false;
				}
				return true;
			}


			/// <summary>
			/// 動けるか
			/// </summary>
			/// <returns></returns>
			public bool isMovable()
			{
				return true;
			}

			/// <summary>
			/// 向きを変えられるか
			/// </summary>
			/// <returns></returns>
			public bool isDirectionChangeable()
			{
				return true;
			}

			/// <summary>
			/// パンチを返せるか
			/// </summary>
			/// <returns></returns>
			public bool isPunchable()
			{
				return true;
			}

			/// <summary>
			/// キック止められるか
			/// </summary>
			/// <returns></returns>
			public bool isKickStopable()
			{
				return true;
			}

			/// <summary>
			/// 特殊状態の爆発タイプを取得する
			/// </summary>
			/// <returns></returns>
			public float getNormalBombExplosionTime()
			{
				DefineManager defMgr = SingletonBase<DefineManager>.getInstance();

				// スキル・アイテムによって決められた爆発時間を割り込ませる
				switch(this._curOption.type){
				case TYPE.IMPATIENT_EXPLOSION:	return defMgr.debuffDef.impatientExplosionTime;
				case TYPE.LEISURELY_EXPLOSION:	return defMgr.debuffDef.leisurelyExplosionTime;
				}

				// ボムの標準の爆発タイプ
				return defMgr.bombDef.putExplosionTime;
			}

			/// <summary>
			/// 速度パラメータの取得
			/// </summary>
			/// <returns></returns>
			public SpeedParam getSpeedParam()
			{
				DebuffDefData debuffDef = SingletonBase<DefineManager>.getInstance().debuffDef;
				switch(this._curOption.type){
				// OVERRIDE replaces the speed with the debuff definition's value. Other types
				// return INVALID, meaning no speed change.
				case TYPE.FAST_SPEED:
					return new SpeedParam() {
						type	= SpeedParam.TYPE.OVERRIDE,
						spd		= debuffDef.fastSpeed,
					};
				case TYPE.SLOW_SPEED:
					return new SpeedParam() {
						type	= SpeedParam.TYPE.OVERRIDE,
						spd		= debuffDef.slowSpeed,
					};
				}
				return SpeedParam.INVALID;
			}

			/// <summary>
			/// エネミー無敵判定
			/// </summary>
			/// <returns></returns>
			public bool isInvincibleToEnemy()
			{
				return false;
			}

			/// <summary>
			/// 炎無敵判定
			/// </summary>
			/// <returns></returns>
			public bool isInvincibleToFire()
			{
				return false;
			}

			/// <summary>
			/// 別プレイヤに対し病気を受け渡す (ランダムで選択)
			/// </summary>
			/// <param name="myPlayerIndex"></param>
			/// <param name="targetPlayer"></param>
			/// <param name="listener"></param>
			/// <returns></returns>
			protected abstract bool infectToOtherPlayer(int myPlayerIndex, Player targetPlayer, IRequestStatusEffectListener listener);

			//--------------------------------------------------------------------------------

			/// <summary>
			/// プレイヤに対する通知
			/// </summary>
			/// <param name="itemType"></param>
			public abstract void onPlayerGetItem(ItemTypedef.TYPE itemType, bool isPosi);
			
			/// <summary>
			/// プレイヤに対する通知
			/// </summary>
			/// <param name="itemType"></param>
			public abstract void onPlayerLostItem(ItemTypedef.TYPE itemType);
		}
	}
}
