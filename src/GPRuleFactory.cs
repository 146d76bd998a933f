/*
 * Builds the battle rule object for a GP map by looking up the map's rule type in a static table
 * of builder methods. Callers register listeners on a factory instance and then call createRule.
 * Each call copies the current listener lists into arrays and hands them, with the caller's
 * parameters, to the chosen builder. A builder loads its rule data from MapDataManager,
 * initializes the new rule, and registers it as a player action listener when a battle info
 * adapter is supplied. Null is returned when the map info is missing, when the rule type has no
 * builder, or when no rule data is found.
 */
using System.Collections.Generic;

// GPルールファクトリ.
public class GPRuleFactory {
	// 生成パラメータ.
	public struct CreateRuleParam {
		public GPMapInfoDataTable.GPMapInfoData gpMapInfo; // GPマップ情報.
		public MoveSceneParam.GPTeamParam.TEAM_TYPE[] playerTeamTypes;		// プレイヤーのチームタイプ(順番はゲーム番号).
		public GPBattleInfoAdapter gpBattleInfoAdapter; // GPバトル情報アダプター.
		public Controllers controllers; // プレイヤー情報.
		/// <summary>
		/// Passed unchanged as setCount to both rule types' init.
		/// </summary>
		public int						setCount;
	}

	// コントローラー情報.
	public struct Controllers {
		public BlockController block; // ブロックコントローラー.
		public ItemController item; // アイテムコントローラー.
		public BombController bomb; // 爆弾コントローラー.
		public FireController fire; // 炎コントローラー.
		public PlayerController player; // プレイヤーコントローラー.
	}

	// 生成委譲.
	private delegate AbstractGPRule CreateRule( CreateRuleParamInner createRuleParam );

	// 生成中の中で使用するデータ.
	private struct CreateRuleParamInner {
		public CreateRuleParam createRuleParam; // 作成パラメータ.
		public AbstractGPRule.IMemberInfoListenerBase[] memberInfoListeners; // メンバー情報リスナー配列.
		public AbstractGPRule.ITeamInfoListenerBase[] teamInfoListeners; // チーム情報リスナー配列.
		public AbstractGPRule.IRuleInfoListenerBase[] ruleInfoListeners; // ルール情報リスナー配列.
	}

	// 委譲文生成辞書.
	private static Dictionary<GPMapInfoTypedef.RULE_TYPE, CreateRule> CREATE_RULES;

	// 静的コンストラクタ.
	static GPRuleFactory() {
		// Only CRYSTAL and CLASSIC get builders, so createRule returns null for any other rule
		// type. Dictionary.Add throws on a repeated key, so each rule type can be mapped only
		// once.
		var dictionary = new Dictionary<GPMapInfoTypedef.RULE_TYPE, CreateRule>();
		dictionary.Add( GPMapInfoTypedef.RULE_TYPE.CRYSTAL, createGpRuleCrystal );
		dictionary.Add( GPMapInfoTypedef.RULE_TYPE.CLASSIC, createGpRuleClassic);
		CREATE_RULES = dictionary;
	}

	// メンバー情報リスナー配列.
	private List<AbstractGPRule.IMemberInfoListenerBase> _memberInfoListeners = new List<AbstractGPRule.IMemberInfoListenerBase>();

	// チーム情報リスナー配列.
	private List<AbstractGPRule.ITeamInfoListenerBase> _teamInfoListeners = new List<AbstractGPRule.ITeamInfoListenerBase>();

	// ルール情報リスナー配列.
	private List<AbstractGPRule.IRuleInfoListenerBase> _ruleInfoListeners = new List<AbstractGPRule.IRuleInfoListenerBase>();

	// コンストラクタ.
	public GPRuleFactory() {
	}

	// ルールの生成.
	public AbstractGPRule createRule( CreateRuleParam createRuleParam ) {
		// パラメータチェック.
		var gpMapInfo = createRuleParam.gpMapInfo;
		// A missing map info yields null rather than an exception.
		if( gpMapInfo == null ){
			return null;
		}

		// 委譲文生成.
		CreateRule createRule = null;
		// Looked up by gpMapInfo.ruleType. The builder then receives ToArray copies of the
		// listener lists, so a listener added after this call does not reach a rule that has
		// already been built.
		if( CREATE_RULES.TryGetValue( gpMapInfo.ruleType, out createRule ) == false ){
			// 存在しない場合生成できない.
			return null;
		}

		// GPルールの生成.
		return createRule( new CreateRuleParamInner(){
			createRuleParam = createRuleParam,
			memberInfoListeners = this._memberInfoListeners.ToArray(),
			teamInfoListeners = this._teamInfoListeners.ToArray(),
			ruleInfoListeners = this._ruleInfoListeners.ToArray(),
		} );
	}

	// メンバー情報リスナーの登録.
	public void addMemberInfoListener( params AbstractGPRule.IMemberInfoListenerBase[] memberInfoListeners ) {
		// パラメータチェック.
		if( memberInfoListeners == null ){
			// A null array, such as an explicit null passed to the params argument, is ignored.
			return;
		}

		// 追加.
		for( int i = 0; i < memberInfoListeners.Length; i++ ){
			var listener = memberInfoListeners[i];
			// Null entries are skipped one by one and the rest are still added. Duplicates are not
			// checked, so a listener registered twice is passed to the rule twice.
			if( listener == null ){
				continue;
			}
			this._memberInfoListeners.Add( listener );
		}
	}

	// チーム情報リスナーの登録.
	public void addTeamInfoListener( params AbstractGPRule.ITeamInfoListenerBase[] teamInfoListeners ) {
		// パラメータチェック.
		if( teamInfoListeners == null ){
			return;
		}

		// 追加.
		for( int i = 0; i < teamInfoListeners.Length; i++ ){
			var listener = teamInfoListeners[i];
			// Same null handling as the member listener registration.
			if( listener == null ){
				continue;
			}
			this._teamInfoListeners.Add( listener );
		}
	}

	// ルール情報リスナーの登録.
	public void addRuleInfoListener( params AbstractGPRule.IRuleInfoListenerBase[] ruleInfoListeners ) {
		// パラメータチェック.
		if( ruleInfoListeners == null ){
			return;
		}

		// 追加.
		for( var i = 0; i < ruleInfoListeners.Length; i++ ){
			var listener = ruleInfoListeners[i];
			// Same null handling as the member listener registration.
			if( listener == null ){
				continue;
			}
			this._ruleInfoListeners.Add( listener );
		}
	}

	// ゲームルールの生成(クリスタルルール).
	private static AbstractGPRule createGpRuleCrystal( CreateRuleParamInner createRuleParam ) {
		// パラメータチェック.
		var gpMapInfo = createRuleParam.createRuleParam.gpMapInfo;
		// Checked again here even though createRule has already returned for a null map info.
		if( gpMapInfo == null ){
            return null;
        }

		// ルール情報の取得
		var mapDataManager = SingletonBase<MapDataManager>.getInstance();
		var battleRuleCrystal = mapDataManager.findGpBattleRuleCrystalInfo( gpMapInfo );
		// Without crystal rule data, no GPRuleCrystal is constructed.
		if( battleRuleCrystal == null ){
			return null;
		}

		// ルールの生成と初期化.
		var gpRuleCrystal = new GPRuleCrystal();
		// The crystal rule receives the rule info listeners and the item controller but not the
		// adapter. The classic rule takes the adapter and the player controller instead, and no
		// rule info listeners.
		gpRuleCrystal.init( new GPRuleCrystal.InitInfo(){
			playerTeamTypes     = createRuleParam.createRuleParam.playerTeamTypes,
			tiListeners         = createRuleParam.teamInfoListeners,
			miListeners         = createRuleParam.memberInfoListeners,
			riListeners         = createRuleParam.ruleInfoListeners,
			itemCtrl            = createRuleParam.createRuleParam.controllers.item,
			setCount            = createRuleParam.createRuleParam.setCount,
			ruleInfo            = battleRuleCrystal,
		});

		var gpBattleInfoAdapter = createRuleParam.createRuleParam.gpBattleInfoAdapter;
		if( gpBattleInfoAdapter != null ){
			// Registration happens after init, so the rule is initialized before it is listed as a
			// listener.
			gpBattleInfoAdapter.registerPlayerActionListener( gpRuleCrystal );
		}

		return gpRuleCrystal;
	}

	// ゲームルールの生成(クラシックルール).
	private static AbstractGPRule createGpRuleClassic( CreateRuleParamInner createRuleParam ) {
		// パラメータチェック.
		var gpMapInfo = createRuleParam.createRuleParam.gpMapInfo;
		if( gpMapInfo == null ){
            return null;
        }

		// ルール情報の取得
		var mapDataManager = SingletonBase<MapDataManager>.getInstance();
		var battleRuleClassic = mapDataManager.findGpBattleRuleClassicInfo( gpMapInfo );
		// Without classic rule data, no GPRuleClassic is constructed.
		if( battleRuleClassic == null ){
			return null;
		}

		// ルールの生成と初期化.
		var gpRuleClassic = new GPRuleClassic();
		// The adapter goes both into init here and into the listener registration below.
		gpRuleClassic.init( new GPRuleClassic.InitInfo(){
			playerTeamTypes     = createRuleParam.createRuleParam.playerTeamTypes,
			tiListeners         = createRuleParam.teamInfoListeners,
			miListeners         = createRuleParam.memberInfoListeners,
			gpBattleInfoAdapter = createRuleParam.createRuleParam.gpBattleInfoAdapter,
			playerCtrl          = createRuleParam.createRuleParam.controllers.player,
			setCount            = createRuleParam.createRuleParam.setCount,
			ruleInfo            = battleRuleClassic,
		});

		var gpBattleInfoAdapter = createRuleParam.createRuleParam.gpBattleInfoAdapter;
		if( gpBattleInfoAdapter != null ){
			gpBattleInfoAdapter.registerPlayerActionListener( gpRuleClassic );
		}

		return gpRuleClassic;
	}
}
