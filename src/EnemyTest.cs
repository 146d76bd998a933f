/*
 * Test harness that loads an enemy chosen from a button list and exposes buttons that drive its
 * Animator. A coroutine loads the manifest, the sound settings and the common battle pack, then
 * builds the EnemyDataTable. It then creates a Load object run from Update and a GUI object run
 * from OnGUI, each with its own FsmSystem. Picking an enemy makes Load unload the previous enemy's
 * packs and start new loads, while the GUI clears its menus. When loading finishes, Load hands the
 * prefab to onLoadedEnemy, which replaces the spawned Enemy, adds menus for the parameters its
 * Animator has, and switches the GUI to its main view.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 
/// 【EnemyTest】
/// 敵のテスト
/// ・敵のインターフェース用なので、出来次第クリエイター向けに現場に配置する想定
/// 
/// </summary>
public partial class EnemyTest : MonoBehaviour {
	//============================================================
	//	定数
	//============================================================
	private struct ANIM_PARAM {
		// 共通
		public const string SPEED = "Speed";
		/// <summary>
		/// Each string must equal an Animator parameter name exactly, since isExistParam compares
		/// names with ==.
		/// </summary>
		public const string DEAD = "Dead";

		// 一部持っている
		public const string JUMP = "IsJump";
		/// <summary>
		/// Only some enemies have these parameters; their menus are added only when the parameter
		/// exists with the expected type.
		/// </summary>
		public const string EXPLOSION = "IsExplosion";
		public const string RUSH = "IsRush";
		public const string EAT = "Eat";
		public const string INVINCIBLE = "Invincible";
		public const string SPLIT = "Split";
		public const string WARP = "IsWarp";
		public const string ATTACK = "Attack";
	}

	//============================================================
	//	変数
	//============================================================
	[SerializeField]
	private EnemyAIData _dummyAiData = null;

	// リソースハンドル
	private IHandle _cmnBtlResHdl = null;

	// 敵データテーブル
	private EnemyDataTable _enemyDataTable = null;
	/// <summary>
	/// Private accessor read by the nested Load and GUI classes, which C# lets reach the outer
	/// class's private members.
	/// </summary>
	private EnemyDataTable enemyDataTable { get { return _enemyDataTable; } }

	// 検証用敵キャラクター
	private Enemy _enemy = null;

	// クラス分け
	private Load _main = null;
	/// <summary>
	/// _main and _gui stay null until init finishes, which keeps Update and OnGUI idle during
	/// loading.
	/// </summary>
	private GUI _gui = null;

	//============================================================
	//	MonoBehaviourコールバック
	//============================================================
	void Start() {
		StartCoroutine(init());
	}

	void OnDestroy() {
		if(_enemyDataTable != null) {
			// The table is released before the pack it was read from is unloaded.
			_enemyDataTable.destroyTable();
			_enemyDataTable = null;
		}

		ResourceManager resMgr = ResourceManager.getInstance();
		if(resMgr != null && _cmnBtlResHdl != null) {
			resMgr.unload(_cmnBtlResHdl);
			_cmnBtlResHdl = null;
		}

		if(_main != null) {
			_main.destroy();
			_main = null;
		}
		if(_gui != null) {
			_gui.destroy();
			_gui = null;
		}
	}

	void Update() {
		if(_main == null) {
			return;
		}

		_main.exec();
	}

	void OnGUI() {
		if(_gui == null) {
			return;
		}

		_gui.exec();
	}

	private IEnumerator init() {
		ResourceManager resMgr = ResourceManager.getInstance();
		// With no ResourceManager, init stops with _main and _gui null, so the scene stays blank.
		if(resMgr == null) {
			yield break;
		}
		resMgr.init(Application.streamingAssetsPath + "/InAppAssets/", new string[]{});
		resMgr.loadManifest("InAppAssets");

		while(!resMgr.isLoadedManifest()) {
			yield return null;
		}

		SoundManager sndMgr = SoundManager.getInstance();
		sndMgr.loadSettings("sound/snd_settings_pack");

		// The common pack load starts before the wait so that it overlaps with the sound settings
		// load; one loop then waits for both.
		_cmnBtlResHdl = resMgr.load("common_battle_pack");

		while(!sndMgr.isLoadedSettings() ||
			  !resMgr.isLoaded(_cmnBtlResHdl)) {
			yield return null;
		}

		// 敵のデータを取得しておく
		_enemyDataTable = resMgr.getAsset<EnemyDataTable>(_cmnBtlResHdl, "EnemyDataTable_normal");
		// A missing table still lets Load and GUI be created; Load.load then returns early and the
		// GUI draws no enemy buttons.
		if(_enemyDataTable != null) {
			_enemyDataTable.initTable();
		}

		// クラスの初期化
		_main = new Load(this);
		_gui = new GUI(this);
	}

	//============================================================
	//	敵を選択
	//============================================================
	private void onSelectEnemy(string enemyName) {
		// Selection is ignored before init completes and for an empty name.
		if(_main == null ||
		   _gui == null || 
		   string.IsNullOrEmpty(enemyName)) {
			return;
		}
		// Load starts the load, and the GUI goes to its INIT state, which draws nothing, until
		// onLoadedEnemy switches it back.
		_main.load(enemyName);
		_gui.startLoadEnemy();
	}

	//============================================================
	//	敵のロードが完了したら
	//============================================================
	private void onLoadedEnemy(EnemyDataTable.EnemyData enemyData, GameObject prefab) {
		if(_gui == null) {
			return;
		}
		// A missing prefab keeps the previous enemy and returns the GUI to its main view, with its
		// menus already cleared by startLoadEnemy.
		if(prefab == null) {
			_gui.onLoadedEnemy();
			return;
		}

		// 古いのは削除
		if(_enemy != null) {
			// Only one enemy exists at a time; the old one is destroyed before the new one is
			// created.
			_enemy.destroy();
			_enemy = null;
		}

		// Every enemy gets the same serialized _dummyAiData as its AI data.
		EnemyController.EnemyInfo info = new EnemyController.EnemyInfo {
			data = enemyData,
			prefab = prefab,
			aiData = _dummyAiData,
		};
		_enemy = new Enemy();
		_enemy.create(transform, info, IntVector3.ZERO, IntVector3.AXIS_Z);

		Animator anim = _enemy.anim;
		if(anim == null) {
			_gui.onLoadedEnemy();
			return;
		}

		// アニメーションのパラメータと対となる変数を持ってくる
		AnimatorControllerParameter[] animParams = anim.parameters;
		// With no Animator or no parameter array, the GUI gets no menus at all, not even Reset.
		if(animParams == null) {
			_gui.onLoadedEnemy();
			return;
		}

		// リセットメニューを有効化しておく
		_gui.addMenu(new AnimMenu(anim, new AnimMenuCommandReset()));

		// 各アニメーションメニューを有効化する
		// しない敵も有るため、コマンド設定用のパラメーターの存在チェックをする
		// ・Dead
		addMenu(animParams, AnimatorControllerParameterType.Trigger, ANIM_PARAM.DEAD,
				new AnimMenu(anim, new AnimMenuCommandTrigger("Dead", ANIM_PARAM.DEAD))
		);
		// ・移動
		addMenu(animParams, AnimatorControllerParameterType.Float, ANIM_PARAM.SPEED, 
				new AnimMenu(anim, new AnimMenuCommandFloat("Idle", ANIM_PARAM.SPEED, 0.0f)),
				new AnimMenu(anim, new AnimMenuCommandFloat("Walk", ANIM_PARAM.SPEED, 1.0f))
		);
		// ・ジャンプ
		addMenu(animParams, AnimatorControllerParameterType.Bool, ANIM_PARAM.JUMP, 
				new AnimMenu(anim, new AnimMenuCommandBool("Jump", ANIM_PARAM.JUMP, false))
		);
		// ・爆発
		addMenu(animParams, AnimatorControllerParameterType.Bool, ANIM_PARAM.EXPLOSION, 
				new AnimMenu(anim, new AnimMenuCommandBool("Explosion", ANIM_PARAM.EXPLOSION, false))
		);
		// ・吹っ飛ばし
		addMenu(animParams, AnimatorControllerParameterType.Bool, ANIM_PARAM.RUSH, 
				new AnimMenu(anim, new AnimMenuCommandBool("Rush", ANIM_PARAM.RUSH, false))
		);
		// ・食事
		addMenu(animParams, AnimatorControllerParameterType.Trigger, ANIM_PARAM.EAT, 
				new AnimMenu(anim, new AnimMenuCommandTrigger("Eat", ANIM_PARAM.EAT))
		);
		// ・無敵
		addMenu(animParams, AnimatorControllerParameterType.Bool, ANIM_PARAM.INVINCIBLE, 
				new AnimMenu(anim, new AnimMenuCommandBool("Invincible", ANIM_PARAM.INVINCIBLE, false))
		);
		// ・分裂
		addMenu(animParams, AnimatorControllerParameterType.Trigger, ANIM_PARAM.SPLIT, 
				new AnimMenu(anim, new AnimMenuCommandTrigger("Split", ANIM_PARAM.SPLIT))
		);
		// ・ワープ
		addMenu(animParams, AnimatorControllerParameterType.Bool, ANIM_PARAM.WARP, 
				new AnimMenu(anim, new AnimMenuCommandBool("Warp", ANIM_PARAM.WARP, false))
		);
		// ・攻撃
		addMenu(animParams, AnimatorControllerParameterType.Bool, ANIM_PARAM.ATTACK, 
				new AnimMenu(anim, new AnimMenuCommandBool("Attack", ANIM_PARAM.ATTACK, false))
		);
		// Switches the GUI back to the main view. The early returns above also call this, so the
		// GUI does not stay in INIT.
		_gui.onLoadedEnemy();
	}

	//============================================================
	//	指定したアニメーションパラメーター名が存在するか
	//============================================================
	private bool isExistParam(AnimatorControllerParameter[] animParams, AnimatorControllerParameterType type, string name) {
		// A parameter counts only when both type and name match, so a Trigger named "Attack" would
		// not enable the Bool-typed Attack menu.
		if(animParams == null) {
			return false;
		}

		// 型とパラメーター名が合う要素があるかどうか
		return System.Array.Exists(
				animParams,
				p => { 
					return (p.type == type) &&
						   (p.name == name);
				}
		);
	}

	//============================================================
	//	アニメーションオブジェクトメニュー追加
	//============================================================
	private void addMenu(AnimatorControllerParameter[] animParams, AnimatorControllerParameterType type, string valName, params AnimMenu[] menus) {
		// params gathers the trailing menus, so menus is null only when a caller passes null
		// explicitly. A missing parameter skips the whole group: Speed adds both Idle and Walk, or
		// neither.
		if(menus == null ||
		   !isExistParam(animParams, type, valName)) {
			return;
		}

		foreach(AnimMenu menu in menus) {
			if(menu == null) {
				continue;
			}

			_gui.addMenu(menu);
		}
	}

	//============================================================
	//	処理メインクラス
	//============================================================
	private class Load {
		/// <summary>
		/// State names registered with this class's FsmSystem. WAIT has no handlers, and LOAD_ENEMY
		/// polls the pending loads.
		/// </summary>
		private struct STATE {
			public const string WAIT = "wait";
			public const string LOAD_ENEMY = "loadEnemy";
		}

		private EnemyTest _enemyTest = null;
		/// <summary>
		/// Data of the enemy being loaded, read by exitLoadEnemy to find the prefab asset.
		/// </summary>
		private EnemyDataTable.EnemyData _enemyData = null;
		// リソースハンドル
		private IHandle _enemyResHdl = null;
		private FsmSystem _fsm = new FsmSystem();	// ステートマシン

		// セットしたSE　解放のためにパックを保持しておく
		private string _seResPackName = string.Empty;

		//============================================================
		//	初期化
		//============================================================
		public Load(EnemyTest enemyTest) {
			// exitLoadEnemy is passed as LOAD_ENEMY's last callback, and it is what hands the
			// loaded prefab back to EnemyTest.
			_enemyTest = enemyTest;

			// ステートマシン初期化
			_fsm.init(new IFsmState[]{
				new FsmState(STATE.WAIT, null, null, null),
				new FsmState(STATE.LOAD_ENEMY, null, 
							 execLoadEnemy, 
							 exitLoadEnemy)
			});
		}

		//============================================================
		//	破棄
		//============================================================
		public void destroy() {
			// Each field is cleared after unloading, so a second call finds nothing to release.
			ResourceManager resMgr = ResourceManager.getInstance();
			if(resMgr != null && _enemyResHdl != null) {
				resMgr.unload(_enemyResHdl);
				_enemyResHdl = null;
			}

			SoundManager sndMgr = SoundManager.getInstance();
			if(sndMgr != null && !string.IsNullOrEmpty(_seResPackName)) {
				sndMgr.unloadPacks(new string[]{_seResPackName});
				_seResPackName = string.Empty;
			}
		}

		//============================================================
		//	更新
		//============================================================
		public void exec() {
			_fsm.execute();
		}

		//============================================================
		//	敵の読み込み
		//============================================================
		public void load(string enemyName) {
			if(_enemyTest == null || _enemyTest.enemyDataTable == null) {
				return;
			}

			ResourceManager resMgr = ResourceManager.getInstance();
			SoundManager sndMgr = SoundManager.getInstance();

			// 一つ前にロードしたものが有れば破棄して次行く
			if(_enemyResHdl != null) {
				// The previous packs are unloaded before the name is looked up, so an unknown name
				// leaves no enemy packs loaded.
				resMgr.unload(_enemyResHdl);
				_enemyResHdl = null;
			}
			if(!string.IsNullOrEmpty(_seResPackName)) {
				sndMgr.unloadPacks(new string[]{_seResPackName});
				_seResPackName = string.Empty;
			}

			// 敵のデータを取得
			_enemyData = _enemyTest.enemyDataTable.findByName(enemyName);
			// An unknown name returns here without entering LOAD_ENEMY.
			if(_enemyData == null) {
				return;
			}

			// resourcesの読み込み開始
			_enemyResHdl = resMgr.load(_enemyData.modelPackName);
			_seResPackName = _enemyData.sePackName;
			sndMgr.loadPacks(new string[]{_seResPackName});

			_fsm.setState(STATE.LOAD_ENEMY);
		}

		//============================================================
		//	敵のロードを実行
		//============================================================
		private FsmSystem.ACTION execLoadEnemy(FsmSystem fsm) {
			ResourceManager resMgr = ResourceManager.getInstance();

			// リソースの読み込み完了を待つ
			if(!resMgr.isLoaded(_enemyResHdl)) {
				return FsmSystem.ACTION.END;
			}
			SoundManager sndMgr = SoundManager.getInstance();
			if(!sndMgr.isLoadedPack(new string[]{ _seResPackName })) {
				return FsmSystem.ACTION.END;
			}

			// 読み込みが完了したら待機へ
			fsm.setState(STATE.WAIT);

			return FsmSystem.ACTION.CONTINUE;
		}

		private void exitLoadEnemy(FsmSystem fsm) {
			// Both outcomes call onLoadedEnemy; a null prefab tells EnemyTest to skip spawning but
			// still restore the GUI.
			if(_enemyTest == null || 
			   _enemyData == null) {
				return;
			}

			// 指定した敵のプレハブを取得
			ResourceManager resMgr = ResourceManager.getInstance();
			// modelFileName names the asset inside the pack that was loaded from modelPackName.
			GameObject prefab = resMgr.getAsset<GameObject>(_enemyResHdl, _enemyData.modelFileName);
			if(prefab == null) {
				_enemyTest.onLoadedEnemy(_enemyData, null);
				return;
			}

			// 読み込み完了したら、メインクラスでの処理を実行
			_enemyTest.onLoadedEnemy(_enemyData, prefab);
		}
	}

	//============================================================
	//	GUI専用クラス
	//============================================================
	private class GUI {
		/// <summary>
		/// INIT draws nothing, SELECT_ENEMY draws only the enemy list, and MAIN draws the list plus
		/// the animation buttons.
		/// </summary>
		private struct STATE {
			public const string INIT = "init";
			public const string SELECT_ENEMY = "selectEnemy";
			public const string MAIN = "main";
		}

		private EnemyTest _enemyTest = null;
		private FsmSystem _fsm = new FsmSystem();
		/// <summary>
		/// Holds menus for the current enemy only; the list is cleared whenever a new load starts.
		/// </summary>
		private List<AnimMenu> _menus = new List<AnimMenu>();
		/// <summary>
		/// Scroll positions persist across frames because each ScrollViewScope pass writes back the
		/// updated position.
		/// </summary>
		private Vector2 _enemyListScroll = Vector2.zero;
		private Vector2 _animListScroll = Vector2.zero;

		//============================================================
		//	初期化
		//============================================================
		public GUI(EnemyTest enemyTest) {
			_enemyTest = enemyTest;

			// ステートマシン初期化
			_fsm.init(new IFsmState[]{
				new FsmState(STATE.INIT, null, null, null),
				new FsmState(STATE.SELECT_ENEMY, null, execSelectEnemy, null),
				new FsmState(STATE.MAIN, null, execMain, null),
			});
			// Starts with only the enemy list, before any enemy is loaded.
			_fsm.setState(STATE.SELECT_ENEMY);
		}

		//============================================================
		//	破棄
		//============================================================
		public void destroy() {
			_menus.Clear();
		}

		//============================================================
		//	更新
		//============================================================
		public void exec() {
			_fsm.execute();
		}

		//============================================================
		//	敵の読み込みを開始
		//============================================================
		public void startLoadEnemy() {
			// GUI中の敵のメニュー削除
			_menus.Clear();
			// INIT has no handlers, so the GUI draws nothing while an enemy loads.
			_fsm.setState(STATE.INIT);
			_fsm.execute();
		}

		//============================================================
		//	敵の読み込みが完了したら
		//============================================================
		public void onLoadedEnemy() {
			_fsm.setState(STATE.MAIN);
		}

		//============================================================
		//	アニメーションメニューの追加
		//============================================================
		public void addMenu(AnimMenu menu) {
			_menus.Add(menu);
		}

		//============================================================
		//	敵を選ぶ
		//============================================================
		private FsmSystem.ACTION execSelectEnemy(FsmSystem fsm) {
			// The column is 10% of the screen wide and 80% high; on a 1920x1080 screen that is 192
			// by 864 pixels.
			using(new GUILayout.VerticalScope(
					GUILayout.Width(Screen.width * 0.1f), 
					GUILayout.Height(Screen.height * 0.8f)
				)) {
				using(GUILayout.ScrollViewScope scroll = new GUILayout.ScrollViewScope(_enemyListScroll)) {
					_enemyListScroll = scroll.scrollPosition;

					onGuiSelectEnemy();
				}
			}

			return FsmSystem.ACTION.END;
		}

		//============================================================
		//	メイン
		//============================================================
		private FsmSystem.ACTION execMain(FsmSystem fsm) {
			using(new GUILayout.HorizontalScope()) {
				using(new GUILayout.VerticalScope(
						GUILayout.Width(Screen.width * 0.1f), 
						GUILayout.Height(Screen.height * 0.8f)
					)) {
					using(GUILayout.ScrollViewScope scroll = new GUILayout.ScrollViewScope(_enemyListScroll)) {
						_enemyListScroll = scroll.scrollPosition;

						// Returning from inside the using blocks still disposes each scope, which
						// closes its layout group. The animation column is skipped because the
						// selection has just cleared its menus.
						if(onGuiSelectEnemy()) {
							return FsmSystem.ACTION.END;
						}

					}
				}
				using(new GUILayout.VerticalScope(
						GUILayout.Width(Screen.width * 0.1f), 
						GUILayout.Height(Screen.height * 0.8f)
					)) {
					using(GUILayout.ScrollViewScope scroll = new GUILayout.ScrollViewScope(_animListScroll)) {
						_animListScroll = scroll.scrollPosition;

						if(_menus != null) {
							foreach(AnimMenu menu in _menus) {
								if(menu == null) {
									continue;
								}
								menu.onGui();
							}
						}
					}
				}
			}

			return FsmSystem.ACTION.END;
		}

		//============================================================
		//	敵を選ぶGUIの表示
		//============================================================
		private bool onGuiSelectEnemy() {
			if(_enemyTest == null || 
			   _enemyTest.enemyDataTable == null) {
				return false;
			}

			EnemyDataTable table = _enemyTest.enemyDataTable;

			string selectedEnemyName = string.Empty;
			// Every button is drawn even after a click, so the layout stays the same between
			// passes. If more than one button reports a click, the last one wins.
			for(int i = 0; i < table.enemyDataCount; ++ i) {
				EnemyDataTable.EnemyData data = table.getEnemyData(i);
				if(data == null) {
					continue;
				}

				if(!GUILayout.Button(data.name)) {
					continue;
				}

				selectedEnemyName = data.name;
			}

			// Returns true only when a button was clicked, after its load has been started.
			if(string.IsNullOrEmpty(selectedEnemyName)) {
				return false;
			}
			_enemyTest.onSelectEnemy(selectedEnemyName);
			return true;
		}
	}

	//============================================================
	//	アニメーター操作用のメニュー
	//============================================================
	private interface IAnimMenuCommand { 
		/// <summary>
		/// label is read on every GUI pass, so a command can show live state in its button text.
		/// </summary>
		string label { get; } 
		void exec(Animator anim); 
	}
	private class AnimMenuCommandReset : IAnimMenuCommand {
		//============================================================
		//	変数
		//============================================================
		public string label { get { return "Reset"; } }

		//============================================================
		//	実行
		//============================================================
		public void exec(Animator anim) {
			if(anim == null) {
				return;
			}

			// Plays the state named "idle" on layer 0 directly without touching any parameter, so
			// Bool menus keep the values they toggled.
			anim.Play("idle", 0);
		}
	}
	private class AnimMenuCommandFloat : IAnimMenuCommand {
		//============================================================
		//	変数
		//============================================================
		private float _val = 0.0f;
		private string _label = string.Empty;
		private string _valName = string.Empty;
		public string label { get { return _label; } }

		//============================================================
		//	初期化
		//============================================================
		public AnimMenuCommandFloat(string label, string valName, float val) {
			_label = label;
			_valName = valName;

			_val = val;
		}

		//============================================================
		//	実行
		//============================================================
		public void exec(Animator anim) {
			if(anim == null) {
				return;
			}

			// Writes the same fixed value on every click; Idle and Walk differ only in _val.
			anim.SetFloat(_valName, _val);
		}
	}
	private class AnimMenuCommandTrigger : IAnimMenuCommand {
		//============================================================
		//	変数
		//============================================================
		private string _label = string.Empty;
		private string _trigger = string.Empty;
		public string label { get { return _label; } }

		//============================================================
		//	初期化
		//============================================================
		public AnimMenuCommandTrigger(string label, string trigger) {
			_label = label;
			_trigger = trigger;
		}

		//============================================================
		//	実行
		//============================================================
		public void exec(Animator anim) {
			if(anim == null) {
				return;
			}

			anim.SetTrigger(_trigger);
		}

	}
	public class AnimMenuCommandBool : IAnimMenuCommand {
		//============================================================
		//	変数
		//============================================================
		private bool _curVal= false;
		private string _label = string.Empty;
		private string _valName = string.Empty;
		/// <summary>
		/// Shows the value last sent, which starts at defVal. The Animator's own value is never
		/// read, so after Reset or another change to the Animator the two can differ.
		/// </summary>
		public string label { get { return _label + " : " + _curVal; } }

		//============================================================
		//	初期化
		//============================================================
		public AnimMenuCommandBool(string label, string valName, bool defVal = false) {
			_label = label;
			_valName = valName;

			_curVal = defVal;
		}

		//============================================================
		//	実行
		//============================================================
		public void exec(Animator anim) {
			if(anim == null) {
				return;
			}

			// Each click flips the value and sends it: from false, one click sets true and the
			// label reads "Jump : True".
			_curVal = !_curVal;
			anim.SetBool(_valName, _curVal);
		}
	}

	//============================================================
	//	アニメーションオブジェクトを操作するメニュー
	//============================================================
	private class AnimMenu {
		private Animator _anim = null;
		private IAnimMenuCommand _command = null;

		//============================================================
		//	初期化
		//============================================================
		public AnimMenu(Animator anim, IAnimMenuCommand command) {
			_anim = anim;
			_command = command;
		}

		//============================================================
		//	gui
		//============================================================
		public void onGui() {
			// The button is drawn on every GUI pass, and the command runs only on the pass that
			// reports the click.
			if(_anim == null || _command == null) {
				return;
			}

			if(!GUILayout.Button(_command.label)) {
				return;
			}

			_command.exec(_anim);
		}
	}
}
