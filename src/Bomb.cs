/*
 * Runs one bomb on the grid battle map as a state machine. init registers sixteen states: hidden,
 * explosion, unexploded, noise vanish, placed, lift, slide-determinate, slide, three shake
 * variants, fall, post-fall, fly, post-fly and entrust. create builds the root GameObject, and put
 * or directLift activates the bomb with a model and effect handed in by the controller. update
 * steps the machine and then counts the fuse down by the TimeAdapter delta, exploding once the
 * fuse is spent over a block. The bomb occupies HEIGHT stacked map cells at _idx, kept in sync
 * through put/remove, and actions such as kick, punch, lift, attract and slide pass an
 * action-priority table before they can override the current motion.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ボムクラス
/// </summary>
public class Bomb : FallState.IFallable, AbstractFlyState.IFlyable, IEnemyTarget
{
	/// <summary>
	/// ボムモデルクラス
	/// </summary>
	public class BombModel
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="type">種類</param>
		/// <param name="id">生成ID</param>
		/// <param name="go">モデル</param>
		public BombModel(TYPE type, int id, GameObject go)
		{
			_type = type;
			_id = id;
			_go = go;
			// Without a model there is nothing to animate, so _anim stays null and every animation
			// setter below silently does nothing.
			if (_go == null)
			{
				return;
			}

			_anim = go.GetComponent<Animator>();
			if (_anim == null)
			{
				return;
			}

			// Holding speed at 0 stops the Animator from advancing on Unity's own clock; update
			// raises it to 1 only around a manual Update(dt), so the animation follows the game's
			// TimeAdapter delta instead.
			_anim.speed = 0f;
		}

		/// <summary>
		/// 種類取得
		/// </summary>
		/// <returns>種類</returns>
		public TYPE type { get { return _type; } }

		/// <summary>
		/// 生成ID取得
		/// </summary>
		/// <returns>生成ID</returns>
		public int id { get { return _id; } }

		/// <summary>
		/// 削除
		/// </summary>
		public void destroy()
		{
			// Type and id are invalidated before the GameObject is released, and dropping _anim
			// turns later animation calls on this instance into no-ops.
			_type = TYPE.INVALID;
			_id = INVALID_ID;

			if (_go != null)
			{
				UnityEngine.Object.Destroy(_go);
				_go = null;
			}

			_anim = null;
		}

		/// <summary>
		/// 更新
		/// </summary>
		/// <param name="dt">Δ秒数</param>
		public void update(float dt)
		{
			if (_anim == null ||
				!_anim.isActiveAndEnabled)
			{
				return;
			}

			// Speed is 1 only for the length of this manual step and goes back to 0 right after,
			// so nothing moves between update calls.
			_anim.speed = 1f;
			_anim.Update(dt);
			_anim.speed = 0f;
		}

		/// <summary>
		/// 親子付け
		/// </summary>
		/// <param name="parent">親</param>
		public void setParent(Transform parent)
		{
			if (_go == null)
			{
				return;
			}

			// worldPositionStays is false, so the model keeps its local offset and ends up at the
			// parent's origin plus that offset.
			_go.transform.SetParent(parent, false);
		}

		/// <summary>
		/// アクティブ設定
		/// </summary>
		/// <param name="isActive">表示ならtrue</param>
		public void setActive(bool isActive)
		{
			if (_go == null)
			{
				return;
			}

			_go.SetActive(isActive);
		}

		/// <summary>
		/// アニメーション速度設定
		/// </summary>
		/// <param name="speed">速度</param>
		public void setAnimSpeed(float speed)
		{
			if (_anim == null ||
				!_anim.isActiveAndEnabled)
			{
				return;
			}

			_anim.speed = speed;
		}

		/// <summary>
		/// アニメーション用ブール値のセット
		/// </summary>
		/// <param name="nameHash">パラメタ名ハッシュ</param>
		/// <param name="val">値</param>
		public void setAnimBool(int nameHash, bool val)
		{
			if (_anim == null ||
				!_anim.isActiveAndEnabled)
			{
				return;
			}

			_anim.SetBool(nameHash, val);
		}

		/// <summary>
		/// アニメーション用トリガをセットする
		/// </summary>
		/// <param name="nameHash">パラメタ名ハッシュ</param>
		public void setAnimTrigger(int nameHash)
		{
			if (_anim == null ||
				!_anim.isActiveAndEnabled)
			{
				return;
			}

			_anim.SetTrigger(nameHash);
		}

		/* ----- private ----- */

		/// <summary>
		/// 生成ID
		/// </summary>
		int _id;

		/// <summary>
		/// モデル
		/// </summary>
		GameObject _go;

		/// <summary>
		/// アニメーター
		/// </summary>
		Animator _anim;

		/// <summary>
		/// 種類
		/// </summary>
		TYPE _type = TYPE.INVALID;
	}

	/// <summary>
	/// ボム固有演出クラス
	/// </summary>
	public class UniqueEffect
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="type">ボム種別</param>
		/// <param name="id">生成ID</param>
		/// <param name="eff">エフェクト</param>
		/// <param name="isTrackingToBomb">ボムを追従するかどうか</param>
		public UniqueEffect(TYPE type, int id, Effect eff, bool isTrackingToBomb)
		{
			// The tracking flag splits effects into two kinds: tracking effects are parented to
			// the bomb by setParent and ignore setPos, while non-tracking effects are never
			// parented and are placed in world space by setPos.
			_type = type;
			_id = id;
			_eff = eff;
			_isTrackingToBomb = isTrackingToBomb;
		}

		/// <summary>
		/// 種類取得
		/// </summary>
		/// <returns>種類</returns>
		public TYPE type { get { return _type; } }

		/// <summary>
		/// 生成ID取得
		/// </summary>
		/// <returns>生成ID</returns>
		public int id { get { return _id; } }

		/// <summary>
		/// 削除
		/// </summary>
		public void destroy()
		{
			_type = TYPE.INVALID;
			_id = INVALID_ID;

			if (_eff != null)
			{
				// The whole effect GameObject is destroyed, not just the Effect component.
				UnityEngine.Object.Destroy(_eff.gameObject);
				_eff = null;
			}
		}

		/// <summary>
		/// 親子付け
		/// </summary>
		/// <param name="parent">親</param>
		public void setParent(Transform parent)
		{
			// ボムに対して追従しないタイプは親設定しない
			if (_eff == null ||
				!_isTrackingToBomb)
			{
				return;
			}

			// Local values are kept, so a tracking effect sits at the bomb root plus its own
			// prefab offset and moves with the bomb from now on.
			_eff.transform.SetParent(parent, false);
		}

		/// <summary>
		/// アクティブ設定
		/// </summary>
		/// <param name="isActive">有効ならtrue</param>
		public void setActive(bool isActive)
		{
			if (_eff == null)
			{
				return;
			}

			_eff.gameObject.SetActive(isActive);
		}

		/// <summary>
		/// 位置設定
		/// </summary>
		/// <param name="pos">位置</param>
		public void setPos(Vector3 pos)
		{
			// ボムに対して追従する場合は位置設定しない
			if (_eff == null ||
				_isTrackingToBomb)
			{
				return;
			}

			// Only non-tracking effects get here; they stay where this puts them even if the bomb
			// moves afterwards.
			_eff.transform.position = pos;
		}

		/// <summary>
		/// 再生
		/// </summary>
		public void play()
		{
			if (_eff == null)
			{
				return;
			}

			_eff.play();
		}

		/// <summary>
		/// 停止
		/// </summary>
		public void stop()
		{
			if (_eff == null)
			{
				return;
			}

			_eff.stop();
		}

		/// <summary>
		/// 一時停止
		/// </summary>
		public void pause()
		{
			if (_eff == null)
			{
				return;
			}

			_eff.pause();
		}

		/// <summary>
		/// 再開
		/// </summary>
		public void resume()
		{
			if (_eff == null)
			{
				return;
			}

			_eff.resume();
		}

		/// <summary>
		/// 再生中かどうかを取得する
		/// </summary>
		/// <returns>再生中ならtrue</returns>
		public bool isPlaying()
		{
			if (_eff == null)
			{
				// A missing effect counts as not playing.
				return false;
			}

			return _eff.isPlaying();
		}

		/* ----- private ----- */

		/// <summary>
		/// 生成ID
		/// </summary>
		int _id;

		/// <summary>
		/// エフェクト
		/// </summary>
		Effect _eff;

		/// <summary>
		/// ボムを追従するかどうか
		/// </summary>
		bool _isTrackingToBomb;

		/// <summary>
		/// 種類
		/// </summary>
		TYPE _type = TYPE.INVALID;
	}
	
	/// <summary>
	/// 生成情報
	/// </summary>
	public struct CreateInfo
	{
		public Prefabs[] prefabs;
		/// <summary>
		/// Instantiated once per bomb in create, kept stopped, and played when the bomb enters the
		/// unexploded state.
		/// </summary>
		public GameObject unexplodedEffectPrefab;

		public struct Prefabs
		{
			public GameObject modelPrefab;
			public GameObject effPrefab;
			public bool isTrackingEff;
		}
	}

	/// <summary>
	/// 生成したボムへの操作系インターフェース
	/// </summary>
	public interface IInvoker
	{
		/// <summary>
		/// ボムを置いたプレイヤーインデックス
		/// </summary>
		int playerIndex { get; }

		/// <summary>
		/// ボムを置いた時コール
		/// </summary>
		/// <param name="id">ボムID</param>
		/// <param name="onPutBombCallParam">エフェクト再生情報が入った構造体</param>
		void onPutBomb(int id, OnPutBombCallParam onPutBombCallParam);

		/// <summary>
		/// 直接持った時コール
		/// </summary>
		/// <param name="id">ボムID</param>
		void onDirectLiftBomb(int id);

		/// <summary>
		/// ボムが消える時コール
		/// </summary>
		/// <param name="id">ボムID</param>
		void onVanishBomb(int id);
	}

	/// <summary>
	/// ボムをプレイヤーが操作する時のインターフェース
	/// </summary>
	public interface IBombOperator
	{
		/// <summary>
		/// プレイヤーのインデックス
		/// </summary>
		int playerIndex { get; }

		/// <summary>
		/// ボムを蹴飛ばした時コール
		/// </summary>
		void onKickBomb();

		/// <summary>
		/// ボムを持ち上げた時
		/// </summary>
		/// <param name="bomb">ボム</param>
		void onLiftBomb(Bomb bomb);

		/// <summary>
		/// ボムをパンチした時コール
		/// </summary>
		void onPunchBomb();

		/// <summary>
		/// ボムを引き寄せに成功した時コール
		/// </summary>
		void onAttractBomb();
	}

	/// <summary>
	/// 生成情報
	/// </summary>
	public struct ActivateInfo
	{
		/// <summary>
		/// 種類
		/// </summary>
		public TYPE type;

		/// <summary>
		/// 表示種類
		/// </summary>
		public TYPE dispType;

		/// <summary>
		/// ボムを置いたプレイヤーのインデックス
		/// </summary>
		public int ownerId;

		/// <summary>
		/// ボムを置いたプレイヤーのスペシャルスキル
		/// </summary>
		public Player.SKILL_TYPE skillType;

		/// <summary>
		/// インデックス
		/// </summary>
		public IntVector3 idx;

		/// <summary>
		/// ボムのスロープで跳ねる方向
		/// </summary>
		public IntVector3 dir;

		/// <summary>
		/// 起動時間
		/// </summary>
		public float time;

		/// <summary>
		/// 火力
		/// </summary>
		public int firepower;
	}

	/// <summary>
	/// 置いた時の演出情報
	/// </summary>
	public struct OnPutBombCallParam
	{
		/// <summary>
		/// 通常カウント音かどうか
		/// </summary>
		public bool isNormalCount;

		/// <summary>
		/// 通常ボムかどうか
		/// </summary>
		public bool isNormalBomb;
	}

	/// <summary>
	/// スライド要求情報
	/// </summary>
	public struct SlideRequestParam
	{
		/// <summary>
		/// スライド要求側の種別
		/// </summary>
		public INVOKER_TYPE invokerType;

		/// <summary>
		/// 方向
		/// </summary>
		public IntVector3 dir;

		/// <summary>
		/// 速さ
		/// 0fは指定しなかったということ
		/// </summary>
		public float speed;

		/// <summary>
		/// 停止ブロック数指定
		/// -1は指定しなかったということ
		/// </summary>
		public int slideRequestDistance;

		/// <summary>
		/// キック要求かどうか
		/// </summary>
		public bool isKicked;

		/// <summary>
		/// スライド要求側の種類
		/// </summary>
		public enum INVOKER_TYPE
		{
			INVALID = 0,

			PLAYER,
			BLOCK,
		}
	}

	/// <summary>
	/// 引き寄せ要求情報
	/// </summary>
	public struct AttractRequestParam
	{
		/// <summary>
		/// 引き寄せ要求側の種別
		/// </summary>
		public INVOKER_TYPE invokerType;

		/// <summary>
		/// 方向
		/// </summary>
		public IntVector3 dir;

		/// <summary>
		/// 速さ
		/// 0fは指定しなかったということ
		/// </summary>
		public float speed;

		/// <summary>
		/// 停止ブロック数指定
		/// -1は指定しなかったということ
		/// </summary>
		public int slideRequestDistance;

		/// <summary>
		/// 存在チェックプレイヤーBit
		/// </summary>
		public Bit32 existCheckPlayers;

		/// <summary>
		/// 引き寄せ要求側の種類
		/// </summary>
		public enum INVOKER_TYPE
		{
			INVALID = 0,

			PLAYER,
			BLOCK,
		}
	}

	/// <summary>
	/// 種類
	/// </summary>
	public enum TYPE
	{
		/// <summary>
		/// INVALID below zero and MAX after the last kind let isValidBombType test validity with a
		/// single range check on the enum values.
		/// </summary>
		INVALID = -1,	// 不正な種類
		NORMAL = 0,		// ノーマル
		REMOTE,			// リモート
		PENETRATION,	// 貫通
		ELASTICITY,		// 伸縮
		MAGNET,			// マグネット
		GOLEM,			// ゴーレム
		PHANTOM,		// ファントム
		SEXY,			// セクシー
		PLASMA,			// プラズマ

		MAX
	}

	/// <summary>
	/// アクション優先度
	/// 数値が大きい方が優先度が高い
	/// 符号変更を行った際にはBombクラスのisExecutablePriorityメソッドに記載されている
	/// 条件分岐の変更も行ってください
	/// </summary>
	public enum ACT_PRIORITY
	{
		/// <summary>
		/// Each value is also an index into ACT_PRIORITY_COMP_PROCS, which has one comparer per
		/// value from NONE to ATTRACT_FROM_PLAYER. Aliases share a value, so LIFT is judged as
		/// PUNCH and ATTRACT and SLIP as KICK; MAX, one past ATTRACT_FROM_PLAYER, lies outside the
		/// table and is never executable.
		/// </summary>
		NONE = 0,

		SLIDE			= 1,
		PUNCH			= 2, LIFT = PUNCH,
		KICK			= 3, ATTRACT = KICK, SLIP = KICK,
		STOP_TO_ATTRACT	= 4,
		SLIDE_FROM_PLAYER = 5,
		ATTRACT_FROM_PLAYER = 6,

		MAX
	}

	/*-----定数-----*/

	/// <summary>
	/// 無効なID
	/// </summary>
	public const int INVALID_ID = -1;

	/// <summary>
	/// 不発生成音させるまでの待機時間
	/// </summary>
	public const float WAIT_UNEXPLODED_TIME = 0.5f;

	/// <summary>
	/// ノイズ消滅の待機時間
	/// </summary>
	public const float WAIT_NOISE_VANISH_TIME = 0.5f;

	/// <summary>
	/// スライド要求停止ブロック数無効
	/// </summary>
	public const int INVALID_SLIDE_REQUEST_DISTANCE = -1;

	/// <summary>
	/// スライド速度無効
	/// </summary>
	public const float INVALID_SLIDE_SPEED = 0f;

	/// <summary>
	/// 爆発音小の火力上限
	/// </summary>
	private const int FIREPOWER_SMALL = 4;

	/// <summary>
	/// 爆発音中の火力上限
	/// </summary>
	private const int FIREPOWER_MIDDLE = 6;

	/// <summary>
	/// パンチ失敗時の揺れ時間
	/// </summary>
	private const float SHAKE_TIME_WHEN_FAILED_PUNCH = 0.25f;

	/// <summary>
	/// 引き寄せ失敗時の揺れ時間
	/// </summary>
	private const float SHAKE_TIME_WHEN_FAILED_ATTRACT = 0.25f;

	/// <summary>
	/// 伸縮ボムの跳ね回数の最小値
	/// </summary>
	private const int ELASTICITY_BOUNCE_RAND_COUNT_MIN = 1;

	/// <summary>
	/// 伸縮ボムの跳ね回数の最大値
	/// </summary>
	private const int ELASTICITY_BOUNCE_RAND_COUNT_MAX = 4;

	/// <summary>
	/// 伸縮ボムの跳ね方向の重み(前)
	/// </summary>
	private const float ELASTICITY_BOUNCE_RAND_WEIGHT_FRONT = 0.2f;

	/// <summary>
	/// 伸縮ボムの跳ね方向の重み(左)
	/// </summary>
	private const float ELASTICITY_BOUNCE_RAND_WEIGHT_LEFT = 0.35f;

	/// <summary>
	/// 伸縮ボムの跳ね方向の重み(右)
	/// </summary>
	private const float ELASTICITY_BOUNCE_RAND_WEIGHT_RIGHT = 0.35f;

	/// <summary>
	/// 伸縮ボムの跳ね方向の重み(後)
	/// </summary>
	private const float ELASTICITY_BOUNCE_RAND_WEIGHT_BACK = 0.1f;

	/// <summary>
	/// ボムの高さ[インデックス]
	/// </summary>
	public const int HEIGHT = 2;

	/*-----公開-----*/

	/// <summary>
	/// スライド中かどうか
	/// </summary>
	public bool isSlide { get { return _isSlide; } }

	/// <summary>
	/// ボムが有効かどうか
	/// </summary>
	public bool isActive;

	/// <summary>
	/// ID取得
	/// </summary>
	public int id { get { return _id; } }

	/// <summary>
	/// 位置取得
	/// </summary>
	/// <returns>位置</returns>
	public Vector3 pos { get { return (_rootGo == null) ? Vector3.zero : _rootGo.transform.position; } }

	/// <summary>
	/// 落下要求フラグ取得
	/// </summary>
	/// <returns>落下状態ならtrue</returns>
	public bool fallRequestFlg { get { return _fallRequestFlg; } }

	/// <summary>
	/// インデックス取得
	/// </summary>
	public IntVector3 idx { get { return _idx; } }

	/// <summary>
	/// ロープで跳ねる方向取得
	/// </summary>
	/// <returns>ロープで跳ねる方向</returns>
	public IntVector3 dir { get { return _dir; } }

	/// <summary>
	/// 高さ取得
	/// </summary>
	/// <returns>高さ[インデックス]</returns>
	public int height { get { return HEIGHT; } }

	/// <summary>
	/// 火力取得
	/// </summary>
	public int firepower { get { return _firepower; } }
	
	/// <summary>
	/// ボムを置いたプレイヤー番号を取得
	/// </summary>
	/// <returns></returns>
	public int ownerId { get { return _ownerId; } }

	/// <summary>
	/// 残り秒数
	/// </summary>
	public float time { get { return _time; } }

	/// <summary>
	/// 飛翔状態かどうか
	/// </summary>
	public bool isAir { get { return _fsm.isState("fly"); } }

	/// <summary>
	/// マップに配置されているボムかどうかを取得する
	/// </summary>
	public bool isExistInMap { get { return isActive && (_fsm.isState(4) || _fsm.isState(7) || _fsm.isState(6)); } }

	/// <summary>
	/// 貫通かどうかを取得する
	/// </summary>
	public bool isPenetration { get { return isPenetrationBombType(_type); } }

	/// <summary>
	/// ファントムかどうか
	/// </summary>
	public bool isPhantom { get { return _type == TYPE.PHANTOM;  } }

	/*-----静的メソッド-----*/

	/// <summary>
	/// 一時的な値を初期化する
	/// </summary>
	public static void initTmp()
	{
		// The explosion-result buffer is sized by the maximum fire power; updateSexyEffect reads
		// at most this many results per direction even when simulateEmitXZ reports more.
		int arrayCnt = SingletonBase<DefineManager>.getInstance().playerDef.maxFirePower;
		// These arrays are static and shared by every bomb; until initTmp runs they are null, and
		// an elastic bounce, a magnet search or a sexy-bomb check would throw.
		_tmpExplosionResults = new FireController.ExplosionResult[arrayCnt];

		// Four slots, one each for the front, left, right and back candidates of initBounce's
		// weighted elastic hop.
		int weightDirLenth = 4;
		_tmpWeightDirs = new DirWeight[weightDirLenth];

		// Four slots for the front, left, right and back search directions of updateMagnetEffect.
		int vecMaxCnt = 4;
		_tmpVecs = new IntVector3[vecMaxCnt];
	}

	/// <summary>
	/// 一時的な値を破棄する
	/// </summary>
	public static void destroyTmp()
	{
		// After destroyTmp the same code paths fail again until initTmp is called.
		_tmpExplosionResults = null;
		_tmpWeightDirs = null;
		_tmpVecs = null;
	}

	/// <summary>
	/// 有効なボムの種類かどうか調べる
	/// </summary>
	/// <param name="type">ボムの種類</param>
	/// <returns>有効ならtrue</returns>
	public static bool isValidBombType(TYPE type) 
	{
		// Example: NORMAL (0) through PLASMA (8) pass, while INVALID (-1) and MAX (9) fail. A
		// hidden bomb has _type INVALID, which is how update, explosion and unexploded recognise
		// it.
		return type > TYPE.INVALID && type < TYPE.MAX; 
	}

	/// <summary>
	/// 貫通ボムかどうか
	/// </summary>
	/// <param name="type">タイプ</param>
	/// <returns>貫通タイプならtrue</returns>
	public static bool isPenetrationBombType(TYPE type)
	{
		return type == TYPE.PENETRATION;
	}

	/// <summary>
	/// 特殊なボムかどうか
	/// </summary>
	/// <param name="type">タイプ</param>
	/// <returns>特殊なボムならtrue</returns>
	public static bool isSpecialBombType(TYPE type)
	{
		// NORMAL, REMOTE, PENETRATION and ELASTICITY are the kinds that are not special.
		return type == TYPE.MAGNET    ||
			   type == TYPE.GOLEM     ||
			   type == TYPE.PHANTOM   ||
			   type == TYPE.SEXY      ||
			   type == TYPE.PLASMA;
	}

	/*-----公開メソッド-----*/

	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="id">生成ID</param>
	/// <param name="isClassic">旧仕様ならtrue</param>
	/// <param name="bombCtrl">ボムコントローラ</param>
	/// <param name="map">マップクラス</param>
	/// <param name="player">プレイヤーコントローラ</param>
	/// <param name="enemy">敵コントローラ</param>
	/// <param name="fire">炎コントローラ</param>
	/// <param name="instant">フィールドギミックコントローラ</param>
	/// <param name="battleCamera">バトルカメラ</param>
	/// <returns>初期化結果</returns>
	public void init(
		int id,
		bool isClassic,
		BombController bombCtrl,
		Map map,
		PlayerController player,
		EnemyController enemy,
		FireController fire,
		InstantController instant,
		BattleCameraController battleCamera)
	{
		// init only wires collaborators and builds the state machine; the root GameObject comes
		// from create, and the bomb becomes active only through put or directLift.
		_id = id;
		_bombCtrl = bombCtrl;
		_map = map;
		_player = player;
		_enemy = enemy;
		_fire = fire;
		_instant = instant;
		_battleCamera = battleCamera;

		/*シェイク生成*/
		BattleDefData battleDef = SingletonBase<DefineManager>.getInstance().battleDef;
		// When the battle definition exists, its shake parameters replace the default Shake built
		// in the field initializer.
		if (battleDef != null)
		{
			_shake = new Shake(
				battleDef.shakeAmptitude,
				battleDef.shakeHz,
				battleDef.shakeDecay);
		}
		else
		{
			/* デバッグ用 */
		}

		/* 落下ステート生成 */
		_fallState = new FallState();
		// If the fall state cannot initialise, init returns before the fly state and the state
		// machine are set up.
		if (!_fallState.init(this, _map))
		{
			/* 初期化失敗 */
			return;
		}

		/* 飛翔ステート生成 */
		_isClassic = isClassic;
		// The classic flag picks the fly-state implementation. A null result is still registered
		// below, and initFlyUp, initFlyDown and initBounce then report failure instead of flying.
		_flyState = BattleUtility.createFlyState(_isClassic);
		if (_flyState == null)
		{
			/* デバッグ用 */
		}
		else if (!_flyState.init(this, _map))
		{
			/* 初期化失敗 */
			return;
		}

		/* ステート登録 */
		_fsm.init(new IFsmState[]
		{
			/* 0 */	new FsmState(STATE.HIDE, entryHide),
			/* 1 */	new FsmState(STATE.EXPLOSION,
					entryExplosion,
					execExplosion,
					exitExplosion),
			/* 2 */ new FsmState(STATE.UNEXPLODED,
					entryUnexploded,
					executeUnexploded,
					exitUnexploded),
			/* 3 */ new FsmState(STATE.NOISE_VANISH,
					entryNoiseVanish,
					execNoiseVanish,
					exitNoiseVanish),
			/* 4 */	new FsmState(STATE.PLACED,
					entryPlaced,
					executePlaced,
					exitPlaced),
			/* 5 */	new FsmState(STATE.LIFT,
					entryLift,
					null,
					exitLift),
			/* 6 */ new FsmState(STATE.SLIDE_DETERMINATE,
			        entrySlideDeterminate,
			        executeSlideDeterminate),
			/* 7 */	new FsmState(STATE.SLIDE,
					entrySlide,
					executeSlide,
					exitSlide),
			/* 8 */	new FsmState(STATE.SHAKE,
					entryShake,
					executeShake,
					exitShake),
			/* 9 */ new FsmState(STATE.SHAKE_WHEN_FAILED_PUNCH,
					entryShakeWhenFailedPunch,
					executeShake,
					exitShake),
			/* 10 */ new FsmState(STATE.SHAKE_WHEN_FAILED_ATTRACT,
					entryShakeWhenFailedAttract,
					executeShake,
					exitShake),
			/* 11 */ _fallState,
			/* 12 */ new FsmState("postFall",
					null,
					execPostFall),
			/* 13 */ _flyState,
			/* 14 */ new FsmState("postFly",
					null,
					execPostFly),
			/* 15 */ new FsmState(STATE.ENTRUST,
					entryEntrust,
					null,
					exitEntrust)
		});

		_fsm.execute();
	}

	/// <summary>
	/// 生成
	/// </summary>
	/// <param name="info">生成情報</param>
	/// <param name="root">生成ルートTransform</param>
	public void create(CreateInfo info, Transform root)
	{
		// The root is an empty holder; activate positions and shows it, and the model and unique
		// effect handed in later are parented under it.
		_rootGo = new GameObject("Bomb");
		_rootGo.transform.SetParent(root);

		/* 不発モデル生成 */
		if (info.unexplodedEffectPrefab != null)
		{
			// The unexploded effect is created once and reused for every activation, starting out
			// stopped.
			GameObject go = GameObject.Instantiate(info.unexplodedEffectPrefab);
			go.transform.SetParent(_rootGo.transform);
			_unexplodedEffect = go.GetComponent<Effect>();
			if (_unexplodedEffect != null)
			{
				_unexplodedEffect.stop();
			}
		}
		else
		{
			/* デバッグ用 */
		}

		// A freshly created bomb stays hidden until activate shows it.
		setRootActive(false);
	}

	/// <summary>
	/// 削除
	/// </summary>
	public void destroy()
	{
		if (_rootGo == null)
		{
			return;
		}

		// Destroying the root also destroys its children, including the unexploded effect and any
		// model or effect still parented under it.
		UnityEngine.Object.Destroy(_rootGo);
		_rootGo = null;
		_unexplodedEffect = null;
	}

	/// <summary>
	/// ボスロボ戦用のセットアップを行う
	/// </summary>
	/// <param name="bossRobotDef">ボスロボ用定義クラスのインスタンス</param>
	public void setupBossRobotBattle(BossRobotDefData bossRobotDef)
	{
		// The flag keeps repeated calls from adding duplicate components; resetBossRobotBattle
		// clears it again.
		if (_isSetupBossRobotBattle)
		{
			return;
		}

		if (_rootGo == null)
		{
			return;
		}

		if (bossRobotDef == null)
		{
			return;
		}

		// The flag is set before the components are added, so even a partial setup is later undone
		// by resetBossRobotBattle, which removes whichever of the components exist.
		_isSetupBossRobotBattle = true;

		// ボムにコライダをつける
		BoxCollider boxCollider = _rootGo.AddComponent<BoxCollider>();
		if (boxCollider == null)
		{
			return;
		}

		boxCollider.isTrigger = true;
		boxCollider.center = bossRobotDef.bombColliderCenter;
		boxCollider.size = bossRobotDef.bombColliderSize;

		// ボムにRigidbodyをつける
		Rigidbody rigidbody = _rootGo.AddComponent<Rigidbody>();
		if (rigidbody == null)
		{
			return;
		}

		// Unity only raises trigger events when one of the two colliders has a Rigidbody; a
		// kinematic one without gravity lets the trigger fire without physics moving the bomb.
		rigidbody.isKinematic = true;
		rigidbody.useGravity = false;

		// 当たり判定用にCollisionEventReceiverをつける
		CollisionEventReceiver collEventReceiver = _rootGo.AddComponent<CollisionEventReceiver>();
		if (collEventReceiver == null)
		{
			return;
		}

		// Only the enter callback is registered; the second argument is null.
		collEventReceiver.registerCallback(onTriggerEnter, null);
	}

	/// <summary>
	/// ボスロボ戦用のリセットを行う
	/// </summary>
	public void resetBossRobotBattle()
	{
		if (!_isSetupBossRobotBattle || _rootGo == null)
		{
			return;
		}

		// Components are removed in the reverse order of setup, and GetComponent<Collider> finds
		// the BoxCollider added there. Unity's Destroy takes effect at the end of the frame.
		CollisionEventReceiver collEventReceiver = _rootGo.GetComponent<CollisionEventReceiver>();
		if (collEventReceiver != null)
		{
			GameObject.Destroy(collEventReceiver);
			collEventReceiver = null;
		}

		Rigidbody rigidbody = _rootGo.GetComponent<Rigidbody>();
		if (rigidbody != null)
		{
			GameObject.Destroy(rigidbody);
			rigidbody = null;
		}

		Collider collider = _rootGo.GetComponent<Collider>();
		if (null != collider)
		{
			GameObject.Destroy(collider);
			collider = null;
		}

		_isSetupBossRobotBattle = false;
	}

	/// <summary>
	/// ポーズ中の処理
	/// </summary>
	public void pause()
	{
		// Only the unique effect is paused here; the fuse is driven by the TimeAdapter delta in
		// update.
		if (!isActive)
		{
			return;
		}

		pauseUniqueEffect();
	}

	/// <summary>
	/// ポーズの解除
	/// </summary>
	public void resume()
	{
		if (!isActive)
		{
			return;
		}

		resumeUniqueEffect();
	}

	/// <summary>
	/// 更新
	/// </summary>
	public void update()
	{
		// The state machine runs before the fuse, so a state change made in this step, such as
		// leaving LIFT, which resumes the timer, is already reflected in the countdown checks
		// below.
		_fsm.execute();

		// カウントができないなら無理
		if (!isValidBombType(_type) || _isStopCountDown)
		{
			return;
		}

		// Returning before this point also freezes the model's animation while stopCountDown is in
		// effect or the bomb is hidden.
		float dt = SingletonBase<TimeAdapter>.getInstance().deltaTime;

		// ボムモデル更新
		if (_model != null)
		{
			_model.update(dt);
		}

		// カウントしないタイプなら無理
		if (!_isCountDown)
		{
			return;
		}

		// pauseTimer clears _isCountDown in lift, fly, fall, the fall-warning shake and entrust,
		// and put leaves it cleared for REMOTE bombs until a chain explosion restarts it. The fuse
		// therefore only burns while the bomb rests or slides. Example: a 3.0 s fuse at a 1/60 s
		// delta reaches zero after 180 updates.
		_time -= dt;
		// _time can go below zero and keep falling while isPossibleExplosion refuses, for example
		// when no block is directly beneath; the bomb then explodes on the first update in which
		// one is.
		if (!isPossibleExplosion())
		{
			// 爆発できない状態なら爆発更新もしない
			return;
		}

		// The explosion state is entered within this same update.
		explosion(true);
	}

	/// <summary>
	/// 親子付け
	/// </summary>
	/// <param name="parent">親</param>
	public void setParent(Transform parent)
	{
		// ルートモデルがない異常時
		if (_rootGo == null)
		{
			return;
		}

		// Unlike lift and directLift, the world position is kept here (worldPositionStays true).
		_rootGo.transform.SetParent(parent, true);
	}

	/// <summary>
	/// ボムを置く
	/// </summary>
	/// <param name="activateInfo">生成情報</param>
	/// <param name="invoker">生成したボムの操作系インターフェース</param>
	/// <param name="model">種類ごとに違うモデル</param>
	/// <param name="uniEff">固有演出</param>
	/// <returns>成功ならtrue</returns>
	public bool put(ActivateInfo activateInfo, IInvoker invoker, BombModel model, UniqueEffect uniEff)
	{
		// activate fills the bomb from activateInfo and shows the root; PLACED's entry registers
		// the bomb on the map when the machine executes below.
		bool result = activate(activateInfo, invoker, model, uniEff);
		if (!result)
		{
			// 生成失敗
			return false;
		}

		_fsm.setState(STATE.PLACED);

		// The display type, not the logical type, chooses the sound, so a phantom shown as a
		// normal bomb plays the fused placement sound.
		switch (_dispType)
		{
		case TYPE.GOLEM:
		case TYPE.SEXY:
		case TYPE.NORMAL:
			playSe(SE.PUT_EXIST_FUSE);
			break;
		default:
			playSe(SE.PUT_NOT_EXIST_FUSE);
			break;
		}

		// Players already standing on the cell when the bomb is placed are recorded, so the
		// phantom rule in PLACED does not react to them.
		Map.MapElement mapElement = getMapElement(_idx);
		if (mapElement != null)
		{
			_inTheSamePlacePlayers.clear();
			_inTheSamePlacePlayers.up(mapElement.playerBits);
		}

		// Runs PLACED's entry now, which registers both cells, shows the model and snaps the root
		// to the cell centre.
		_fsm.execute();

		// カウントしないタイプならタイマーはポーズ状態にしておく
		pauseTimer(!needCountDown(_type));

		return true;
	}
	
	/// <summary>
	/// 直接リフト状態にする
	/// </summary>
	/// <param name="activateInfo">起動情報</param>
	/// <param name="invoker">生成したボムの操作系インターフェース</param>
	/// <param name="model">ボムモデル</param>
	/// <param name="uniEff">固有演出</param>
	/// <param name="parent">親Transform</param>
	/// <returns>成功ならtrue</returns>
	public bool directLift(ActivateInfo activateInfo, IInvoker invoker, BombModel model, UniqueEffect uniEff, Transform parent)
	{
		// ルートモデルがない
		if (_rootGo == null)
		{
			return false;
		}

		bool result = activate(activateInfo, invoker, model, uniEff);
		if (!result)
		{
			// 生成失敗
			return false;
		}

		// The bomb skips PLACED entirely: it goes straight from activation to being carried, with
		// no placement sound and no map registration.
		setBombObjActive(true);

		// 親Transformに追随する
		_rootGo.transform.SetParent(parent, false);
		// Zero local position and rotation put the bomb exactly at the carrying parent's origin.
		_rootGo.transform.localPosition = Vector3.zero;
		_rootGo.transform.localRotation = Quaternion.identity;
		_fsm.setState(STATE.LIFT);
		_fsm.execute();

		return true;
	}

	/// <summary>
	/// 誘爆
	/// </summary>
	public void causingExplosion()
	{
		// Mathf.Min only ever shortens the fuse. Example: with causingExplosionTime 0.1, a bomb
		// with 2.5 s left drops to 0.1 s, while one with 0.05 s keeps 0.05 s. pauseTimer(false)
		// below turns the countdown on even for a REMOTE bomb, so chain reactions set remote bombs
		// off too.
		_time = Mathf.Min(_time, SingletonBase<DefineManager>.getInstance().bombDef.causingExplosionTime);

		// スライドまたはキック状態なら停止
		pauseTimer(false);
		requestStop(true);

		// 連爆判定としての誘爆フラグを立てておく
		_isCausingExplosion = true;

		// The chain counter is adopted only once, from the strongest fire on this cell, so this
		// bomb's explosion adds to the chain that reached it instead of starting a new one.
		if (_renbakuCounter == null)
		{
			Map.MapElement mapElement = getMapElement(idx);
			if (mapElement != null && mapElement.strongestFire != null)
			{
				_renbakuCounter = mapElement.strongestFire.renbaku;
			}
		}
	}

	/// <summary>
	/// 引き寄せ同時に停止要求をかける
	/// </summary>
	/// <param name="needStopImmediate">速さどうしますか(trueなら即オフセット値に戻す)</param>
	/// <param name="dir">引き寄せた方向</param>
	public void requestStopToAttract(bool needStopImmediate, MapDef.DIR dir)
	{
		// ボムが移動中なら移動した方向に移動した場合にのみ止まるようする
		if (!isExecutablePriority(ACT_PRIORITY.STOP_TO_ATTRACT, MapDef.getVector(dir)))
		{
			return;
		}

		// STOP_TO_ATTRACT uses the strict comparer, so it is accepted only while the current
		// priority is below it (none, block slide, punch/lift, kick/attract/slip) and refused
		// during a player-driven slide or attraction. It is not in PHANTOM_PERMIT_ACT_PRIORITY, so
		// a phantom that gets this far always explodes instead of stopping.
		if (_type == TYPE.PHANTOM)
		{
			if (!PHANTOM_PERMIT_ACT_PRIORITY.isUp((int)ACT_PRIORITY.STOP_TO_ATTRACT))
			{
				explosion(false);
				return;
			}
		}

		// The stop is carried out later by tryStopSlideRequested, at the index recorded now.
		requestStop(needStopImmediate);
	}

	/// <summary>
	/// 滑走中にキックされて停止要求をかける
	/// </summary>
	public void requestStopKicked()
	{
		// キックされているなら
		if (!_kickedInfo.isKicked)
		{
			return;
		}

		// A kicked bomb on a slip block is not stopped by this request and keeps sliding.
		if (getUnderBlockEffectType() == Block.EFFECT_TYPE.SLIP)
		{
			return;
		}

		// 要求をリセットして
		_kickedInfo.reset();

		// 即停止指示
		requestStop(true);
	}

	/// <summary>
	/// 落下要求
	/// </summary>
	/// <param name="shakeTime">シェイク時間</param>
	public void requestFall(float shakeTime)
	{
		// A pending fall request is not restarted, so a second caller cannot extend or reset the
		// shake.
		if (_fallRequestFlg)
		{
			return;
		}

		// A phantom never shakes and falls; it vanishes instead.
		if (_type == TYPE.PHANTOM)
		{
			explosion(false);
			return;
		}

		// The flag is only a request: executePlaced turns it into the SHAKE state, and both shake
		// times start equal so executeShake's progress begins at 0.
		_fallRequestFlg = true;
		_shakeTime = shakeTime;
		_shakeMaxTime = shakeTime;
	}

	/// <summary>
	/// ボムをリセットする
	/// </summary>
	public void reset()
	{
		// 待機状態を呼び出して消す
		_fsm.setState(STATE.HIDE);
		// The machine is executed twice after requesting HIDE, and forceEnd is then called on the
		// fall and fly states whichever state was current.
		_fsm.execute();
		_fsm.execute();

		if (_fallState != null)
		{
			_fallState.forceEnd();
		}

		if (_flyState != null)
		{
			_flyState.forceEnd();
		}
	}

	/// <summary>
	/// カウントダウンを停止する
	/// </summary>
	public void stopCountDown()
	{
		// This freezes both the fuse and the model animation in update, independently of the
		// state-driven _isCountDown; activate and the HIDE entry clear it again.
		_isStopCountDown = true;
	}

	/// <summary>
	/// カウントを再開する
	/// </summary>
	public void startCountDown()
	{
		_isStopCountDown = false;
	}

	/// <summary>
	/// 爆発させる
	/// </summary>
	/// <param name="changeStateImmediately">状態即時変更ならtrue</param>
	/// <returns>爆発要求をできたかどうか</returns>
	public bool explosion(bool changeStateImmediately)
	{
		// Refused for a hidden or invalid bomb and for a bomb already exploding, unexploded or
		// vanishing, so repeated triggers within one frame have no further effect and return
		// false.
		int curStateIdx = _fsm.curStateIndex;
		if (!isValidBombType(_type) || 
			curStateIdx == STATE.HIDE_INDEX ||
			curStateIdx == STATE.EXPLOSION_INDEX ||
			curStateIdx == STATE.UNEXPLODED_INDEX ||
			curStateIdx == STATE.NOISE_VANISH_INDEX)
		{
			return false;
		}

		// A phantom never emits fire; it goes to the noise-vanish state instead.
		if (_type == TYPE.PHANTOM)
		{
			_fsm.setState(STATE.NOISE_VANISH);
		}
		else
		{
			_fsm.setState(STATE.EXPLOSION);
		}

		// 爆発時即時変更しない理由は外部から変更がちょっと遅れる状態をなくすため
		if (changeStateImmediately)
		{
			// With false, the new state takes effect on the machine's next execute; state handlers
			// pass false and then return.
			_fsm.execute();
		}

		return true;
	}

	/// <summary>
	/// スライド要求
	/// </summary>
	/// <param name="slideRequestParam">リクエスト情報</param>
	/// <returns>スライド要求を受理したかどうか</returns>
	public bool slide(SlideRequestParam slideRequestParam)
	{
		// A request with no invoker type is rejected.
		if (slideRequestParam.invokerType == SlideRequestParam.INVOKER_TYPE.INVALID)
		{
			return false;
		}

		ACT_PRIORITY actPriority = ACT_PRIORITY.SLIDE;
		bool needFixPos = false;
		// A player-driven slide gets SLIDE_FROM_PLAYER, compared with greater-or-equal so it can
		// retarget a slide of the same priority, and snaps both axes to the cell centre; a
		// block-driven slide uses plain SLIDE.
		if (slideRequestParam.invokerType == SlideRequestParam.INVOKER_TYPE.PLAYER)
		{
			actPriority = ACT_PRIORITY.SLIDE_FROM_PLAYER;
			needFixPos = true;
		}

		// A speed of INVALID_SLIDE_SPEED (0) means the default kick speed from the bomb
		// definition.
		float slideSpeed = (slideRequestParam.speed == INVALID_SLIDE_SPEED) ? SingletonBase<DefineManager>.getInstance().bombDef.kickMoveSpeed : slideRequestParam.speed;

		// Every player is treated as an obstacle during a requested slide.
		bool result = slide(
			slideRequestParam.dir,
			slideRequestParam.slideRequestDistance,
			slideSpeed,
			true,
			actPriority,
			EXIST_CHECK_PLAYERS_IN_SLIDE,
			needFixPos);
		if (!result)
		{
			return false;
		}

		// Set only after the private slide succeeds, because slide resets _kickedInfo.
		_kickedInfo.isKicked = slideRequestParam.isKicked;
		return true;
	}

	/// <summary>
	/// 引き寄せ要求
	/// </summary>
	/// <param name="attractRequestParam">リクエスト情報</param>
	/// <returns>引き寄せ要求を受理したかどうか</returns>
	public bool attract(AttractRequestParam attractRequestParam)
	{
		if (attractRequestParam.invokerType == AttractRequestParam.INVOKER_TYPE.INVALID)
		{
			return false;
		}

		// タイプによって演出抑制
		if (_type == TYPE.GOLEM &&
			attractRequestParam.invokerType == AttractRequestParam.INVOKER_TYPE.PLAYER)
		{
			// A golem refuses any player's attraction. It only shakes as feedback while resting in
			// PLACED (index 4), and the request fails either way.
			if (_fsm.isState(4))
			{
				startShake(SHAKE_TIME_WHEN_FAILED_ATTRACT, STATE.SHAKE_WHEN_FAILED_ATTRACT, _fsm);
			}

			return false;
		}

		if (_type == TYPE.PHANTOM &&
			attractRequestParam.invokerType == AttractRequestParam.INVOKER_TYPE.BLOCK)
		{
			// A phantom pulled by a block vanishes instead of moving.
			explosion(false);
			return false;
		}

		ACT_PRIORITY actPriority = ACT_PRIORITY.KICK;
		bool needFixPos = false;
		// A player's attraction uses ATTRACT_FROM_PLAYER, the highest priority, and recentres the
		// bomb; a block's attraction uses KICK.
		if (attractRequestParam.invokerType == AttractRequestParam.INVOKER_TYPE.PLAYER)
		{
			actPriority = ACT_PRIORITY.ATTRACT_FROM_PLAYER;
			needFixPos = true;
		}

		BombDefData bombDef = SingletonBase<DefineManager>.getInstance().bombDef;
		// 0 means the default kick speed, matching INVALID_SLIDE_SPEED.
		float speed = (attractRequestParam.speed == 0f) ? bombDef.kickMoveSpeed : attractRequestParam.speed;

		// Unlike slide requests, attraction passes the request's player mask, which replaces the
		// all-players mask in the slide's obstacle checks.
		bool result = slide(
			attractRequestParam.dir,
			attractRequestParam.slideRequestDistance,
			speed,
			true,
			actPriority,
			attractRequestParam.existCheckPlayers,
			needFixPos);

		if (!result)
		{
			return false;
		}

		// _attracted lets tryStopSlideRequested turn a stop on a slip block into a slip. Any
		// magnet pursuit ends here and its unique effect stops.
		_attracted = true;
		_slipped = false;

		if (_targetPlayer != null)
		{
			stopUniqueEffect();
			_targetPlayer = null;
		}

		if (_targetEnemy != null)
		{
			stopUniqueEffect();
			_targetEnemy = null;
		}

		return true;
	}

	/// <summary>
	/// キック
	/// </summary>
	/// <param name="dir">方向</param>
	/// <param name="invokerId">キックしたプレイヤーのインデックス</param>
	/// <param name="skillType">キックしたプレイヤーのスペシャルスキル</param>
	/// <returns>キックが成功ならtrue</returns>
	public bool kick(IntVector3 dir, int invokerId, Player.SKILL_TYPE skillType)
	{
		// Golem and phantom bombs can only be kicked by a player whose special skill matches the
		// owner's; a mismatch fails for a golem and makes a phantom vanish. A magnet bomb ignores
		// kicks from the player it is currently pulling toward.
		switch (_type)
		{
		case TYPE.GOLEM:
			if (_ownerSkillType != skillType)
			{
				// スキル違い
				return false;
			}
			break;

		case TYPE.MAGNET:
			if (_targetPlayer != null && _targetPlayer.playerIndex == invokerId)
			{
				// 磁石ボムに引き寄せられているなら無視
				return false;
			}
			break;

		case TYPE.PHANTOM:
			if (_ownerSkillType != skillType)
			{
				// スキル違い
				explosion(false);
				return false;
			}
			break;

		default:
			break;
		}

		BombDefData bombDef = SingletonBase<DefineManager>.getInstance().bombDef;
		// KICK priority with distance -1 (no limit) and no full recentre: only the axis across the
		// motion is snapped.
		if (slide(dir, -1, bombDef.kickMoveSpeed, true, ACT_PRIORITY.KICK, EXIST_CHECK_PLAYERS_IN_SLIDE, false))
		{
			// キックした情報
			_kickedInfo.isKicked = true;
			// The kicker is remembered so that punch can accept a follow-up punch by the same
			// player.
			_kickedInfo.kickedPlayerIndex = invokerId;
			return true;
		}

		return false;
	}

	/// <summary>
	/// リフト
	/// </summary>
	/// <param name="invokerId">リフトしたプレイヤーのインデックス</param>
	/// <param name="parent">親Transform</param>
	/// <param name="skillType">リフトしたプレイヤーのスペシャルスキル</param>
	/// <returns>リフトが成功ならtrue</returns>
	public bool lift(int invokerId, Transform parent, Player.SKILL_TYPE skillType)
	{
		// Nothing can be lifted while exploding, unexploded or vanishing.
		if (isDisableActStates())
		{
			return false;
		}

		switch (_type)
		{
		case TYPE.GOLEM:
			if (_ownerSkillType != skillType)
			{
				// スキル違い
				return false;
			}
			break;

		case TYPE.PHANTOM:
			if (_ownerSkillType != skillType)
			{
				// スキル違い
				explosion(false);
				return false;
			}
			break;

		default:
			break;
		}

		// 渡された親Transformがない異常時
		if (parent == null ||
			invokerId != _ownerId ||
			_rootGo == null ||
			(!isExecutablePriority(ACT_PRIORITY.PUNCH, IntVector3.ZERO) && !_fsm.isState(4)))
		{
			// Only the owner can lift its own bomb, and only while it rests in PLACED or its
			// current motion has a priority below PUNCH, that is none or a block-driven slide; a
			// kicked bomb cannot be lifted.
			return false;
		}

		// 親Transformに追随する
		_rootGo.transform.SetParent(parent, false);
		_rootGo.transform.localPosition = Vector3.zero;
		_rootGo.transform.localRotation = Quaternion.identity;
		// Lifting resets the fuse to the time given at activation. Example: a 3 s bomb picked up
		// with 1 s left is back at 3 s, and the timer stays paused until the bomb leaves LIFT.
		_time = _thrownTime;
		
		// セクシーボムの感知フラグを切替
		if(_type == TYPE.SEXY)
		{
			setAnimBool(ANIM.BOOL_IS_SENSING, false);
		}

		_fsm.setState(STATE.LIFT);
		_fsm.execute();

		return true;
	}

	/// <summary>
	/// 投げる
	/// </summary>
	/// <param name="ownerPos">投げるボムの参照座標</param>
	/// <param name="ownerIdx">投げるボムの参照インデックス</param>
	/// <param name="dir">方向ベクトル</param>
	/// <param name="toFallIfFailure">投げるのに失敗した時に下に落ちるかどうか</param>
	/// <returns>投げるに成功したかどうか</returns>
	public bool throwing(Vector3 ownerPos, IntVector3 ownerIdx, IntVector3 dir, bool toFallIfFailure = true)
	{
		// Public throws start from the owner's own index with no offset.
		BombDefData bombDef = SingletonBase<DefineManager>.getInstance().bombDef;
		return throwing(ownerPos, ownerIdx, dir, bombDef.throwFlyingDistance, IntVector3.ZERO, toFallIfFailure);
	}

	/// <summary>
	/// 赤箱から得られる投げボムアイテムにより投げる
	/// </summary>
	/// <param name="ownerPos">投げるボムの参照座標</param>
	/// <param name="ownerIdx">投げるボムの参照インデックス</param>
	/// <param name="dir">方向ベクトル</param>
	/// <param name="toFallIfFailure">投げるのに失敗した時に下に落ちるかどうか</param>
	/// <returns>投げるに成功したかどうか</returns>
	public bool throwingByRevengeCart(Vector3 ownerPos, IntVector3 ownerIdx, IntVector3 dir, bool toFallIfFailure = true)
	{
		BombDefData bombDef = SingletonBase<DefineManager>.getInstance().bombDef;
		// The revenge-cart throw distance differs between the classic and current rules.
		int throwingDistance = _isClassic 
										? bombDef.throwFlyingDistanceWhenRevengeCartClassic
										: bombDef.throwFlyingDistanceWhenRevengeCart;
		return throwing(ownerPos, ownerIdx, dir, throwingDistance, IntVector3.ZERO, toFallIfFailure);
	}

	/// <summary>
	/// 落とす
	/// 成功時は飛翔状態ではなく、落下状態になるので注意
	/// </summary>
	/// <param name="ownerIdx">落とす人のインデックス</param>
	/// <returns>投げるに成功したかどうか</returns>
	public bool drop(IntVector3 ownerIdx)
	{
		// Dropping keeps the current fuse, unlike throwing, and sets the index to the owner's cell
		// so the fall starts there.
		if (!_fsm.isState(STATE.LIFT))
		{
			return false;
		}

		_idx = ownerIdx;
		_fsm.setState("fall");
		_fsm.execute();

		return true;
	}

	/// <summary>
	/// パンチ
	/// </summary>
	/// <param name="dir">方向</param>
	/// <param name="invokerPlayerIndex">呼び出しプレイヤーインデックス</param>
	/// <param name="skillType">呼び出しプレイヤーのスペシャルスキルタイプ</param>
	/// <returns>パンチできればtrue</returns>
	public bool punch(IntVector3 dir, int invokerPlayerIndex, Player.SKILL_TYPE skillType)
	{
		if (isDisableActStates())
		{
			return false;
		}

		switch (_type)
		{
		case TYPE.GOLEM:
			if (_ownerSkillType != skillType)
			{
				// スキル違い
				return false;
			}
			break;

		case TYPE.PHANTOM:
			if (_ownerSkillType != skillType)
			{
				// スキル違い
				explosion(false);
				return false;
			}
			break;

		default:
			break;
		}

		// By default a punch only works on a bomb resting in PLACED; the checks below add
		// exceptions.
		bool isExecute = _fsm.isState(STATE.PLACED);

		// 磁石ボムなら特殊許可
		if (_type == TYPE.MAGNET)
		{
			// A magnet bomb that holds a target can also be punched while it is deciding its next
			// cell.
			if (_targetPlayer != null || _targetEnemy != null)
			{
				if (_fsm.isState(STATE.SLIDE_DETERMINATE))
				{
					isExecute = true;
				}
			}
		}

		// スライド中に同じ方向に同じプレイヤーがパンチ
		if (isExecutablePriority(ACT_PRIORITY.PUNCH, dir) && _fsm.isState(7))
		{
			// PUNCH (2) with the strict comparer accepts a sliding bomb only when the slide's
			// priority is NONE or SLIDE, so a bomb slid by a block can be punched but a kicked or
			// player-slid one cannot.
			isExecute = true;
		}

		// キック直後に同じプレイヤーが同じ方向へパンチした場合も受け付ける
		if (_kickedInfo.isKicked &&
			_kickedInfo.kickedPlayerIndex == invokerPlayerIndex &&
			_slideCnt <= 1 &&
			_dir == dir)
		{
			// _slideCnt of at most 1 limits this to the first cell of the kick, and the punch
			// direction must match the kick's.
			isExecute = true;
		}

		if (!isExecute)
		{
			return false;
		}

		_dir = dir;
		// On failure the bomb stays where it is and plays the short failed-punch shake instead.
		if (!initFlyUp(pos, _idx, dir, SingletonBase<DefineManager>.getInstance().bombDef.punchFlyingDistance, true))
		{
			startShake(SHAKE_TIME_WHEN_FAILED_PUNCH, STATE.SHAKE_WHEN_FAILED_PUNCH, _fsm);
			return false;
		}

		_actPriority = ACT_PRIORITY.PUNCH;
		// An elastic bomb gets a fresh random number of extra bounces for its landing.
		initRandomBounceCount();

		_fsm.setState("fly");
		_fsm.execute();
		return true;
	}

	/// <summary>
	/// リモートボム起爆
	/// </summary>
	/// <returns>リモートボム起爆ならtrue</returns>
	public bool remoteExplosion()
	{
		// Only REMOTE bombs respond, and they explode immediately.
		if (_type != TYPE.REMOTE)
		{
			return false;
		}

		explosion(true);
		return true;
	}

	/// <summary>
	/// 不発にする
	/// </summary>
	public bool unexploded(bool changeImmediately = true)
	{
		if (!isValidBombType(_type))
		{
			return false;
		}

		// 即消し
		_time = 0f;
		// Zeroing the fuse prevents a later countdown explosion; the unexploded entry also
		// switches the countdown off.
		_fsm.setState(STATE.UNEXPLODED);

		if (changeImmediately)
		{
			// フレーム中に無効にしておく
			_fsm.execute();
		}

		return true;
	}

	/// <summary>
	/// モデルのレイヤーを設定する 
	/// </summary>
	/// <param name="layer">レイヤー</param>
	public void setModelLayer(int layer)
	{
		if (_rootGo == null)
		{
			return;
		}

		// 非表示時は実行しない
		if (!_rootGo.activeSelf)
		{
			return;
		}

		setModelLayerRecursively(_rootGo, layer);
	}

	/// <summary>
	/// (Entruster用：Entrust)位置取得
	/// </summary>
	/// <returns>位置</returns>
	public Vector3 getPos()
	{
		if (_rootGo == null)
		{
			return Vector3.zero;
		}

		return _rootGo.transform.position;
	}

	/// <summary>
	/// (Entruster用：Entrust)位置設定
	/// </summary>
	/// <param name="pos">設定する位置</param>
	/// <param name="calcIndexEnable">インデックスを計算するかどうか(計算するならtrue)</param>
	/// <remarks>
	/// 位置を設定するのは本来はたくさんやってはいけないこと気をつけて
	/// </remarks>
	public void setPos(Vector3 pos, bool calcIndexEnable)
	{
		// ルートモデルがない異常時
		if (_rootGo == null)
		{
			return;
		}

		// Moving the root does not by itself update _idx or the map registration.
		_rootGo.transform.position = pos;

		// インデックス再計算に切り替えた場合も戻せるように
		IntVector3 backupIdx = _idx;

		// インデックス再計算するかどうか
		if (calcIndexEnable)
		{
			// posToIndex converts the new world position into a grid index.
			_idx = MapUtility.posToIndex(pos);
		}

		// マップ上に配置状態で位置設定場合のみ指定インデックス2段分を削除して配置し直して
		// 整合性をとっておきたい
		if (!_fsm.isState(4))
		{
			return;
		}

		// Example: moving a placed bomb from the centre of (3,1,5) to that of (4,1,5) with
		// recalculation removes it from (3,1,5) and (3,2,5) and registers it at (4,1,5) and
		// (4,2,5); without recalculation it is re-registered at the same index.
		remove(backupIdx);
		put(_idx);
	}

	/// <summary>
	/// フォール状態に遷移する直前に呼び出す処理
	/// </summary>
	/// <param name="fsm">フォールステートマシーン</param>
	public void entryFall(FsmSystem fsm)
	{
		// 重力立ち上がり速度 == 飛翔最後の速度 と置換え
		_fallState.velocity = Vector3.down * _flyState.getVelocity();

		// 現在位置を保持しておく
		_fallStartIdx = _idx;

		// タイムスタンプポーズ
		pauseTimer(true);

		// パネルから削除する
		remove(_idx);

		// カウントリセット
		_slideCnt = 0;
		// A fall ends any slide, so the slide distance, speed and action priority are cleared; the
		// start index recorded above lets postFall tell a real drop from one of zero distance.
		_slideRequestDistance = INVALID_SLIDE_REQUEST_DISTANCE;
		_slideSpeed = INVALID_SLIDE_SPEED;
		_actPriority = ACT_PRIORITY.NONE;

		// 落下音
		playSe(SE.FALL);
	}

	/// <summary>
	/// フォール状態から遷移する直前に呼び出す処理
	/// </summary>
	/// <param name="fsm">フォールステートマシーン</param>
	public void exitFall(FsmSystem fsm)
	{
		// Counting types resume their fuse on landing, while REMOTE stays paused.
		if (needCountDown(_type))
		{
			// タイムスタンプ稼働
			pauseTimer(false);
		}

		if (_fallState != null)
		{
			// 地面に降りた時の処理
			if (_fallState.velocity.sqrMagnitude > 0f)
			{
				// The landing sound only plays when the bomb was moving downward and came down on
				// a ridable block.
				Map.MapElement underElem = _map.getMapElement(_idx - IntVector3.AXIS_Y);
				if (underElem != null &&
					underElem.isExistBlock &&
					underElem.block.objRidable)
				{
					switch (_type)
					{
					case TYPE.GOLEM:
						playSe(SE.LANDING_GOLEM);
						break;
					default:
						playSe(SE.LANDING);
						break;
					}
				}
				else
				{
				}
			}
		}
	}

	/// <summary>
	/// 落下可能かどうか
	/// </summary>
	/// <param name="dstIdx">インデックス</param>
	/// <param name="dstElem">マップエレメントクラスのインスタンス</param>
	/// <returns>落下できるならtrue</returns>
	public bool isFallable(IntVector3 dstIdx, Map.MapElement dstElem)
	{
		// A missing cell or a block stops the fall, and so does another bomb for every type.
		// Otherwise a golem crushes players and enemies there and keeps falling, a phantom passes
		// through them, and any other bomb stuns them and stops above; these side effects happen
		// during the check itself.
		if (dstElem == null)
		{
			return false;
		}

		bool isPhantom = this.isPhantom;
		bool isExistOtherBomb = dstElem.isExistBomb(false) && !dstElem.isExist(this);
		bool isExistBlock = dstElem.isExistBlock;

		if (isExistBlock ||
			!isPhantom && isExistOtherBomb)
		{
			return false;
		}

		if (_type == TYPE.GOLEM)
		{
			// ゴーレムは上にいる奴をどかせ
			if (dstElem.isExistPlayer)
			{
				killPlayer(dstIdx);
			}
			if (dstElem.isExistEnemies)
			{
				killEnemy(dstIdx);
			}

			return true;
		}

		if (isPhantom)
		{
			if (isExistOtherBomb)
			{
				return false;
			}

			return true;
		}

		bool isFallable = true;
		if (dstElem.isExistPlayer)
		{
			stunPlayer(dstIdx);
			isFallable = false;
		}
		if (dstElem.isExistEnemies)
		{
			stunEnemy(dstIdx);
			isFallable = false;
		}

		return isFallable;
	}

	/// <summary>
	/// 落下リクエストの失敗時コールバック
	/// </summary>
	public void onFailedFall()
	{
		// Failing to fall clears the request and turns the bomb into a dud on the machine's next
		// step.
		_fallRequestFlg = false;
		unexploded(false);
	}

	/// <summary>
	/// BossRobotからの誘爆要求を受け取った時のコールバック
	/// </summary>
	/// <param name="self">自身のCollider</param>
	/// <param name="eventCollider">誘爆を引き起こした要因のCollider</param>
	void onTriggerEnter(Collider self, Collider eventCollider)
	{
		if (eventCollider == null)
		{
			return;
		}

		// Triggers are ignored while exploding, unexploded or carried, so a boss attack on a held
		// bomb does nothing.
		if (_fsm.isState(STATE.EXPLOSION) || _fsm.isState(STATE.UNEXPLODED) || _fsm.isState(STATE.LIFT))
		{
			// 爆発、不発、リフト状態のときは無視
			return;
		}

		// The two tags decide the outcome: a boss attack collider defuses the bomb immediately,
		// and a boss bomb-explosion collider detonates it.
		if (eventCollider.CompareTag("BossRobotAttackCollider"))
		{
			unexploded(true);
			return;
		}

		if (eventCollider.CompareTag("BossRobotBombExplosionAttackCollider"))
		{
			explosion(true);
			return;
		}
	}

	/// <summary>
	/// 位置を微調整する
	/// </summary>
	/// <param name="diff">差分位置</param>
	/// <remarks>
	/// 正直インデックス取得に影響ありすぎ
	/// </remarks>
	public void moveDiff(Vector3 diff)
	{
		// ルートモデルがない異常時
		if (_rootGo == null)
		{
			return;
		}

		// Only the transform moves; _idx and the map registration stay as they were.
		_rootGo.transform.position += diff;
	}

	/// <summary>
	/// インデックス直接設定
	/// </summary>
	public void setIndexDirect(IntVector3 idx) { _idx = idx; }

	/// <summary>
	/// 方向設定
	/// </summary>
	/// <param name="dir">方向</param>
	public void setDir(IntVector3 dir) { _dir = dir; }

	/* --- IFlyable implement --- */

	/// <summary>
	/// 中央に到達したときの処理
	/// </summary>
	/// <param name="idx">インデックス</param>
	/// <param name="moveDir">移動の仕方</param>
	/// <returns>アクション結果</returns>
	public AbstractFlyState.ACTION onCenter(IntVector3 idx, AbstractFlyState.MOVE_DIR moveDir)
	{
		// The guard tests the bomb's own index, while the checks below use the centre index passed
		// in by the fly state.
		if (_map.isValidIndex(_idx) == false)
		{
			return AbstractFlyState.ACTION.CONTINUE;
		}

		Map.MapElement nextMapElem = _map.getMapElement(idx);
		if (nextMapElem == null)
		{
			return AbstractFlyState.ACTION.CONTINUE;
		}

		// Occupants of the cell reached decide the outcome: a golem crushes them and flies on, a
		// phantom ends the flight at once, and any other bomb stuns them and bounces. Another bomb
		// in the cell also forces a bounce.
		bool needBounce = false;
		if (nextMapElem.isExistPlayer)
		{
			switch (_type)
			{
			case TYPE.GOLEM:
				// ゴーレムは上にいる奴をどかせ
				killPlayer(idx);
				break;
			case TYPE.PHANTOM:
				// プレイヤーがいる場合には即爆発
				return AbstractFlyState.ACTION.END;
			default:
				stunPlayer(idx);
				needBounce = true;
				break;
			}
		}

		if (nextMapElem.isExistEnemies)
		{
			switch (_type)
			{
			case TYPE.GOLEM:
				// ゴーレムは上にいる奴をどかせ
				killEnemy(idx);
				break;
			case TYPE.PHANTOM:
				// 敵がいる場合には即爆発
				return AbstractFlyState.ACTION.END;
			default:
				stunEnemy(idx);
				needBounce = true;
				break;
			}
		}

		if (nextMapElem.isExistBomb(false) && !nextMapElem.isExist(this))
		{
			needBounce = true;
		}

		// If no bounce can be set up, the flight carries on with the checks below.
		if (needBounce && initBounce())
		{
			return AbstractFlyState.ACTION.RE_FLY;
		}

		// 進行方向の足元にブロックがあるときはスルーする
		Map.MapElement footMapElem = _map.getMapElement(idx - IntVector3.AXIS_Y);
		// Ground under the cell reached means nothing ahead needs checking here, and the flight
		// continues.
		if (footMapElem != null && footMapElem.isExistBlock)
		{
			return AbstractFlyState.ACTION.CONTINUE;
		}

		// The column ahead of the bomb's own index is checked, shifted one level by the vertical
		// direction of travel. Example: flying sideways from (2,1,2) with _dir (1,0,0) checks
		// (3,1,2) and (3,2,2).
		IntVector3 checkIdx = _idx + _dir;
		switch (moveDir)
		{
		case AbstractFlyState.MOVE_DIR.UP:
			checkIdx += MapDef.UPPER_BLOCK_INDEX_OFFSET_1;
			break;

		case AbstractFlyState.MOVE_DIR.DOWN:
			checkIdx -= MapDef.UPPER_BLOCK_INDEX_OFFSET_1;
			break;
		}

		// 上に上っていく時、衝突判定を無くすため
		switch (moveDir)
		{
		// Rising or moving sideways, the bomb collides with blocks, players, enemies and other
		// bombs; descending, only blocks stop it.
		case AbstractFlyState.MOVE_DIR.UP:
		case AbstractFlyState.MOVE_DIR.SIDE:
			for (int i = 0; i < HEIGHT; ++i, ++checkIdx.y)
			{
				Map.MapElement mapElem = _map.getMapElement(checkIdx);
				if (mapElem == null)
				{
					return AbstractFlyState.ACTION.CONTINUE;
				}

				if (mapElem.isExistBlock ||
					mapElem.isExistPlayer ||
					mapElem.isExistEnemies ||
					(mapElem.isExistBomb(false) && !mapElem.isExist(this)))
				{
					// An elastic bomb rebounds downward the way it came; any other bomb stops
					// flying and falls from here.
					if (_isElasticity && initFlyDown(idx, -_dir))
					{
						return AbstractFlyState.ACTION.RE_FLY;
					}
					_fsm.setState("fall");
					return AbstractFlyState.ACTION.END;
				}
			}
			break;

		case AbstractFlyState.MOVE_DIR.DOWN:
			for (int i = 0; i < HEIGHT; ++i, ++checkIdx.y)
			{
				Map.MapElement mapElem = _map.getMapElement(checkIdx);
				if (mapElem == null)
				{
					return AbstractFlyState.ACTION.CONTINUE;
				}

				if (mapElem.isExistBlock)
				{
					if (_isElasticity && initFlyDown(idx, -_dir))
					{
						return AbstractFlyState.ACTION.RE_FLY;
					}
					_fsm.setState("fall");
					return AbstractFlyState.ACTION.END;
				}
			}
			break;
		}

		return AbstractFlyState.ACTION.CONTINUE;
	}

	/// <summary>
	/// 飛翔ステートに移行した時の処理
	/// </summary>
	/// <param name="fsm">飛翔ステートの所属ステートマシーン</param>
	public void entryFly(FsmSystem fsm)
	{
		// A flying bomb burns no fuse and is off the map until it lands.
		pauseTimer(true);
		remove(_idx);

		switch (_type)
		{
		// A magnet bomb loses its target and effect when it is thrown, punched or bounced.
		case TYPE.MAGNET:
			_targetPlayer = null;
			_targetEnemy = null;
			stopUniqueEffect();
			break;
		}
	}

	/// <summary>
	/// 飛翔ステートから移行した時の処理
	/// </summary>
	/// <param name="fsm">飛翔ステートの所属ステートマシーン</param>
	public void exitFly(FsmSystem fsm)
	{
		if (needCountDown(_type))
		{
			// タイムスタンプ稼働
			pauseTimer(false);
		}
	}

	/// <summary>
	/// 自身の物かどうかを調べる
	/// </summary>
	/// <param name="idx">インデックス</param>
	/// <param name="elem">マップエレメントクラスのインスタンス</param>
	/// <returns>自身の物ならtrue</returns>
	public bool isExistMine(IntVector3 idx, Map.MapElement elem)
	{
		if (elem == null)
		{
			return false;
		}

		return elem.isExist(this);
	}

	/// <summary>
	/// 乗ることができるかどうかを取得する
	/// </summary>
	/// <param name="elem">マップエレメント</param>
	/// <returns>乗れるなtrue</returns>
	public bool canRideable(Map.MapElement elem)
	{
		// Always true: this bomb places no restriction on what it rides.
		return true;
	}

	/// <summary>
	/// 飛翔速度取得
	/// </summary>
	/// <returns>速度</returns>
	public float getFlyingMoveSpeed()
	{
		// LIFT selects flyingMoveSpeed; in any other state, such as a punch from PLACED or a
		// bounce, the elasticity bounce speed is returned.
		return _fsm.isState(STATE.LIFT) ?
			SingletonBase<DefineManager>.getInstance().bombDef.flyingMoveSpeed :
			SingletonBase<DefineManager>.getInstance().bombDef.elasticityBounceMoveSpeed;
	}

	/// <summary>
	/// 跳ねる際の速度を取得する
	/// </summary>
	/// <returns>跳ねる際の速度</returns>
	public float getBounceMoveSpeed()
	{
		return SingletonBase<DefineManager>.getInstance().bombDef.bounceMoveSpeed;
	}

	/// <summary>
	/// マップポジションに入れる事ができるかチェックする
	/// </summary>
	/// <param name="toIdx">チェック対象インデックス</param>
	/// <returns>マップポジションに入れる事ができるならtrue</returns>
	public bool isEnableToIdx(IntVector3 toIdx)
	{
		// Always true, as is isEnableToBounceIdx below.
		return true;
	}

	/// <summary>
	/// 跳ねる際に、指定の位置に入れるかどうかを返す
	/// </summary>
	/// <param name="toIdx"></param>
	/// <returns>マップポジションに入れる事ができるならtrue</returns>
	public bool isEnableToBounceIdx(IntVector3 toIdx)
	{
		return true;
	}

	/// <summary>
	/// 飛翔失敗時のコールバック
	/// </summary>
	public void onFailedFly()
	{
		// A failed flight is handled like a failed fall: the bomb becomes a dud.
		onFailedFall();
	}

	/* --- Entruster system method --- */

	/// <summary>
	/// (Entruster用：Entrust)受託を開始する
	/// </summary>
	/// <returns>正しく動作を開始できたらtrue</returns>
	public bool startEntrust()
	{
		// Only a bomb resting (4), sliding (7), or just after a flight (14) or fall (12) can be
		// handed over; the entrust entry removes it from the map and stops its fuse.
		if (_fsm.isState(4) ||
			_fsm.isState(7) ||
			_fsm.isState(14) ||
			_fsm.isState(12))
		{
			_fsm.setState(STATE.ENTRUST);
			_fsm.execute();
			return true;
		}

		return false;
	}

	/// <summary>
	/// (Entruster用：Entrust)受託を終了する
	/// 終了するときには落下、床反発どちらにするかも指定する
	/// </summary>
	/// <param name="isFalled">ボムが落下するかどうか(落下するならtrue)</param>
	/// <param name="isBounce">跳ねるかどうか</param>
	public void endEntrust(bool isFalled, bool isBounce = false)
	{
		// ボムが有効でない場合には状態を変えない
		if (isActive == false)
		{
			return;
		}

		// A bounce on release gives an elastic bomb a new random bounce count.
		if (isBounce 
			&& _isElasticity)
		{
			// 跳ね回数調整する
			initRandomBounceCount();
		}

		// Stored for execPostFall, which for an entrusted bomb uses this flag instead of the
		// measured fall distance to decide whether it fell.
		_isFalledWhenAfterEntrust = isFalled;
		_fsm.setState("fall");
		_fsm.execute();
	}

	/* --- Entrust iface method --- */

	/// <summary>
	/// パネルを離れる要求
	/// </summary>
	/// <param name="direction">離れる方向</param>
	/// <returns>要求結果</returns>
	public bool requestPush(IntVector3 direction)
	{
		// Moves exactly one cell: leaves the old cells, registers the new ones and snaps the root
		// to the new centre; _moveDir records the world offset of the step.
		_moveToIdx = _idx + direction;
		remove(_idx);
		_moveDir = MapUtility.indexToPos(_moveToIdx) - MapUtility.indexToPos(_idx);
		_idx = _moveToIdx;
		put(_idx);

		Vector3 posTo = MapUtility.indexToPos(_idx);
		// setPos keeps the index computed here, and if the bomb is in PLACED it re-registers the
		// same cells.
		setPos(posTo, false);

		IntVector3 underIdx = _idx - IntVector3.AXIS_Y;
		Map.MapElement underElem = _map.getMapElement(underIdx);
		// The push becomes a fall request when the cell below accepts a falling bomb and the push
		// was not upward; isFallable may already stun or crush whoever stands below.
		if (underElem != null &&
			isFallable(underIdx, underElem) &&
			direction.y <= 0f)
		{
			BattleDefData battleDef = SingletonBase<DefineManager>.getInstance().battleDef;
			if (battleDef == null)
			{
				requestFall(0f);
			}
			else
			{
				requestFall(battleDef.shakeTime);
			}
		}

		return true;
	}

	/// <summary>
	/// 動かせるかどうかを返す
	/// 
	/// 当たっていたらfalse
	/// </summary>
	/// <param name="direction">押した方向</param>
	/// <returns>結果</returns>
	public bool isPushable(IntVector3 direction)
	{
		IntVector3 moveToIdx;
		// A push is possible exactly when isHit finds a destination.
		return !isHit(direction, out moveToIdx);
	}

	/// <summary>
	/// アクションを行わない状態にいるかどうか
	/// </summary>
	/// <returns>いたらtrue</returns>
	public bool isDisableActStates()
	{
		int curStateIndex = _fsm.curStateIndex;
		// Only the explosion, unexploded and noise-vanish states count; a hidden bomb is not in
		// this list.
		for (int i = 0; i < DISABLE_ACT_STATES.Length; ++i)
		{
			int disableActState = DISABLE_ACT_STATES[i];
			if (curStateIndex == disableActState)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// バウンドする
	/// </summary>
	/// <returns>バウンドできたならtrue</returns>
	public bool startBounce()
	{
		if (isDisableActStates())
		{
			return false;
		}

		if (!initBounce())
		{
			return false;
		}

		// The fly state is requested but not executed here, so it is entered on the machine's next
		// step.
		_fsm.setState("fly");
		return true;
	}

	/* ----- ステート処理 ----- */

	/// <summary>
	/// 非表示状態に入った時の処理
	/// </summary>
	void entryHide(FsmSystem fsm)
	{
		// 無効化時の処理
		// ボム外部クラスを呼ぶ
		if (_bombCtrl != null)
		{
			// The controller gets the model and effect back and the references are dropped, so the
			// next activation must supply new ones.
			_bombCtrl.onDeactivateBomb();
			_bombCtrl.onHideBomb(_model, _uniEff);
			_model = null;
			_uniEff = null;
		}

		// ルートを非表示にする
		setRootActive(false);

		// Clearing the type below makes isValidBombType fail, so update stops after its state step
		// and explosion and unexploded refuse this bomb until it is activated again.
		_isCountDown = false;
		_isStopCountDown = false;
		_type = TYPE.INVALID;
		isActive = false;
		_ownerId = INVALID_ID;
		_ownerSkillType = Player.SKILL_TYPE.NONE;
		_targetPlayer = null;
		_targetEnemy = null;
		_bounceCnt = 0;
		_actPriority = ACT_PRIORITY.NONE;
	}

	/// <summary>
	/// 爆発状態に入った時
	/// </summary>
	void entryExplosion(FsmSystem fsm)
	{
		// _tmpTimer holds the post-explosion wait that execExplosion counts down, and _time is set
		// to the same value.
		_time = WAIT_UNEXPLODED_TIME;
		_tmpTimer = WAIT_UNEXPLODED_TIME;

		if (_fire != null)
		{
			/* 爆発発生 */

			Player ownerPlayer = null;
			if (_player != null)
			{
				ownerPlayer = _player.getPlayer(_ownerId);
			}

			// 爆発確定。連爆チェックを行う
			if (_renbakuCounter != null)
			{
				// すでに連爆カウンタ情報がある場合は、連爆中。カウンタを更新する。
				if (_isCausingExplosion)
				{
					// A chained bomb extends the counter it inherited and reports the new count to
					// the trophy manager.
					_renbakuCounter.count++;
					SingletonBaseWithGameObject<TrophyManager>.getInstance().FuncRenbaku(_renbakuCounter);
				}
			}
			else
			{
				// Only a bomb that went off on its own fuse, with a known owner, starts a new
				// chain at count 1; a chained bomb whose fire carried no counter explodes without
				// one.
				if (!_isCausingExplosion && ownerPlayer != null)
				{ 
					// ひとつ目の爆発で連爆中でなかった場合、連爆カウンタを作る
					_renbakuCounter = new RenbakuCounter(ownerPlayer, 1);
				}
			}

			// The counter is passed along with the fire; causingExplosion picks it up again from
			// the strongest fire on a cell it reaches.
			_fire.explosionRequest(_idx, _firepower, _type == TYPE.PENETRATION, ownerPlayer, _renbakuCounter);

			// Penetration always uses its own sound; otherwise fire power up to 4 is small, 5 to 6
			// middle, 7 and above large. Example: fire power 5 plays the middle sound.
			if (isPenetration)
			{
				playSe(SE.EXPLOSION_PENETRATION);
			}
			else if (_firepower <= FIREPOWER_SMALL)
			{
				playSe(SE.EXPLOSION_SMALL);
			}
			else if (_firepower <= FIREPOWER_MIDDLE)
			{
				playSe(SE.EXPLOSION_MIDDLE);
			}
			else
			{
				playSe(SE.EXPLOSION_LARGE);
			}
		}

		int camShakeFirePower = SingletonBase<DefineManager>.getInstance().bombDef.camShakeFirePower;
		// The camera shakes only from the configured fire power upward.
		if (camShakeFirePower <= _firepower)
		{
			shakeCamera();
		}
		// onVanish notifies the placing side once and drops the invoker, so later kills by this
		// bomb credit no player.
		onVanish();
		setRootActive(false);
		_actPriority = ACT_PRIORITY.NONE;

		// 消すときは後ろで消す
		remove(_idx);
	}

	/// <summary>
	/// 爆発中処理
	/// </summary>
	FsmSystem.ACTION execExplosion(FsmSystem fsm)
	{
		// _tmpTimer holds a post-explosion wait of WAIT_UNEXPLODED_TIME set in entryExplosion; the
		// bomb goes to HIDE when it runs out.
		_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
		if (_tmpTimer > 0f)
		{
			return FsmSystem.ACTION.END;
		}

		_fsm.setState(STATE.HIDE);
		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// 爆発から脱出時の処理
	/// </summary>
	void exitExplosion(FsmSystem fsm)
	{
	}

	/// <summary>
	/// 不発状態に入った時の処理
	/// </summary>
	void entryUnexploded(FsmSystem fsm)
	{
		// Only the model is hidden, so the unexploded effect under the root stays visible while it
		// plays.
		if (_unexplodedEffect != null)
		{
			// 演出再生
			_unexplodedEffect.play();
		}

		// ボムのモデルは隠しちゃう
		setBombObjActive(false);

		_isCountDown = false;
		_isStopCountDown = false;
		_time = 0f;
		_tmpTimer = WAIT_UNEXPLODED_TIME;
		onVanish();

		// マップから削除しておく
		remove(_idx);

		// 音設定
		playSe(SE.UNEXPLODED);
	}

	/// <summary>
	/// 不発な状態になってからの処理
	/// </summary>
	/// <param name="fsm">状態を所有しているステートマシーン</param>
	/// <returns>処理結果</returns>
	FsmSystem.ACTION executeUnexploded(FsmSystem fsm)
	{
		// The dud waits WAIT_UNEXPLODED_TIME for its effect and then hides.
		_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
		if (_tmpTimer > 0f)
		{
			return FsmSystem.ACTION.END;
		}

		fsm.setState(STATE.HIDE);
		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// 不発な状態からの脱出処理
	/// </summary>
	/// <param name="fsm">状態を所有しているステートマシーン</param>
	void exitUnexploded(FsmSystem fsm)
	{
		_tmpTimer = 0f;
	}

	/// <summary>
	/// ノイズ消滅開始時の処理
	/// </summary>
	void entryNoiseVanish(FsmSystem fsm)
	{
		// The phantom's ending: like a dud it stops the fuse and leaves the map, but it shows its
		// unique effect and never requests fire.
		_isCountDown = false;
		_isStopCountDown = false;
		_time = 0f;
		_tmpTimer = WAIT_NOISE_VANISH_TIME;
		onVanish();

		// マップから削除しておく
		remove(_idx);

		// ボムのモデルは隠しちゃう
		setBombObjActive(false);
		playUniqueEffect();

		// 音設定
		playSe(SE.NOISE_VANISH);
	}

	/// <summary>
	/// ノイズ消滅演出中処理
	/// </summary>
	/// <param name="fsm">状態を所有しているステートマシーン</param>
	/// <returns>処理結果</returns>
	FsmSystem.ACTION execNoiseVanish(FsmSystem fsm)
	{
		_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
		if (_tmpTimer > 0f)
		{
			return FsmSystem.ACTION.END;
		}

		fsm.setState(STATE.HIDE);
		return FsmSystem.ACTION.END;	// 移行先が関数から移行ではないのでENDにしておく
	}

	/// <summary>
	/// ノイズ消滅演出終了処理
	/// </summary>
	/// <param name="fsm">状態を所有しているステートマシーン</param>
	void exitNoiseVanish(FsmSystem fsm)
	{
		_tmpTimer = 0f;
	}

	/// <summary>
	/// 配置状態に入った時の処理
	/// </summary>
	/// <param name="fsm">ステートの所属ステートマシーン</param>
	void entryPlaced(FsmSystem fsm)
	{
		// Every arrival in PLACED resets the bounce counter, slide bookkeeping, kick record and
		// action priority, so a resting bomb accepts any action again.
		_bounceCnt = 0;	// 跳ね回数リセット
		_slideCnt = 0;	// キックしたけどその後に触れていなかったという事にする
		_slideRequestDistance = INVALID_SLIDE_REQUEST_DISTANCE;
		_slideSpeed = INVALID_SLIDE_SPEED;
		_actPriority = ACT_PRIORITY.NONE;
		_isSlide = false;
		_slipped = false;
		_attracted = false;
		_slideExistCheckPlayers = EXIST_CHECK_PLAYERS_IN_SLIDE;
		_kickedInfo.reset();

		// Only an elastic bomb with extra bounces left takes this branch, so it keeps bouncing
		// instead of settling.
		if (isElasticityBounceable())
		{
			// A phantom about to bounce vanishes when its cell already holds a player, enemy, bomb
			// or item.
			if (_type == TYPE.PHANTOM)
			{
				Map.MapElement mapElement = getMapElement(_idx);
				if (mapElement != null)
				{
					if (
						mapElement.isExistPlayer   ||
						mapElement.isExistEnemies  ||
						mapElement.isExistBomb(true) ||
						mapElement.isExistItem)
					{
						if (explosion(false))
						{
							return;
						}
					}
				}
			}

			if (initBounce())
			{
				// 跳ねれる場合は跳ねれる
				fsm.setState("fly");
				return;
			}
		}

		// 配置する
		put(_idx);
		// A placed bomb occupies both cells of its column and is always shown at the exact cell
		// centre.
		setBombObjActive(true);

		// 配置した場合に理想位置に強制的に移動しておく
		if (_rootGo != null)
		{
			_rootGo.transform.position = MapUtility.indexToPos(_idx);
		}

		// 足元のブロックが落下要求中なら自身も落下要求する
		Map.MapElement belowBlockMapElement = getMapElement(_idx - IntVector3.AXIS_Y);
		// A bomb resting on a block that is about to fall follows it down. Example: a block
		// shaking for 1.0 s with a shake interval of 0.2 s gives the bomb a 1.2 s shake.
		if (belowBlockMapElement != null &&
			belowBlockMapElement.isExistBlock &&
			belowBlockMapElement.block.fallRequestFlg)
		{
			// A phantom vanishes instead of shaking.
			if (_type == TYPE.PHANTOM)
			{
				_fsm.setState(STATE.NOISE_VANISH);
				return;
			}

			BattleDefData battleDef = SingletonBase<DefineManager>.getInstance().battleDef;
			if (battleDef == null)
			{
				requestFall(belowBlockMapElement.block.shakeTime);
				return;
			}

			requestFall(belowBlockMapElement.block.shakeTime + battleDef.shakeTimeInterval);
			return;
		}
	}

	/// <summary>
	/// 配置状態で処理実行
	/// </summary>
	/// <param name="fsm">ステートの所属ステートマシーン</param>
	/// <returns>実行結果</returns>
	FsmSystem.ACTION executePlaced(FsmSystem fsm)
	{
		// 落下が必要なら
		if (_fallRequestFlg)
		{
			// A pending fall turns into the SHAKE state, and execution still continues with the
			// checks below in the same step.
			if (_type == TYPE.PHANTOM)
			{
				explosion(false);
				return FsmSystem.ACTION.END;
			}

			fsm.setState(STATE.SHAKE);
		}


		// Fire reaching the bomb's cell shortens its fuse through causingExplosion.
		if (isExplosion(_idx))
		{
			// 誘爆発生
			causingExplosion();
		}

		// No block below, or a block that is itself falling, drops the bomb; a missing cell at the
		// map edge skips this check.
		Map.MapElement currentMapElem = _map.getMapElement(_idx.x, _idx.y - 1, _idx.z);
		if (currentMapElem != null)
		{
			// ブロックなしか落下中なら落下状態にする
			if (!currentMapElem.isExistBlock || currentMapElem.block.isFall)
			{
				if (_type == TYPE.PHANTOM)
				{
					explosion(false);
					return FsmSystem.ACTION.END;
				}

				fsm.setState("fall");
				return FsmSystem.ACTION.END;
			}
		}

		// A block or a cell marked pressed in either of the bomb's two cells crushes it into a
		// dud.
		for (int i = 0; i < HEIGHT; ++i)
		{
			Map.MapElement mapElem = _map.getMapElement(_idx.x, _idx.y + i, _idx.z);
			if (mapElem == null)
			{
				continue;
			}

			if (mapElem.isPressed ||
				mapElem.isExistBlock)
			{
				unexploded(true);
				return FsmSystem.ACTION.END;
			}

			// Phantom rule: _inTheSamePlacePlayers keeps only the players that have stayed on the
			// cell since placement, and any player in the cell outside that set sets it off.
			// Example: placed under player 0 the set is {0}; player 0 leaves and the set becomes
			// {}; when player 0 steps back, xor({}, {0}) is non-empty and the phantom vanishes.
			if (_type == TYPE.PHANTOM)
			{
				// ファントムだけは特殊ルーチン突入
				Bit32 checkPlayers = mapElem.playerBits;
				_inTheSamePlacePlayers = Bit32.and(_inTheSamePlacePlayers, checkPlayers);
				if (Bit32.xor(_inTheSamePlacePlayers, checkPlayers).isUpAnyBit())
				{
					explosion(false);
					return FsmSystem.ACTION.END;
				}

				// Any enemy, other bomb, item or fire in the cell also sets a phantom off.
				if (mapElem.isExistEnemies ||
					(mapElem.isExistBomb(false) && !mapElem.isExist(this)) ||
					mapElem.isExistItem ||
					mapElem.isExplosion)
				{
					explosion(false);
					return FsmSystem.ACTION.END;
				}
			}
		}

		// Magnet bombs search only while resting here; sexy bombs also run their check while
		// sliding.
		switch (_type)
		{
		case TYPE.MAGNET:
			updateMagnetEffect();
			break;

		case TYPE.SEXY:
			updateSexyEffect();
			break;
		}

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// 配置状態を抜ける時の後処理
	/// </summary>
	/// <param name="fsm">ステートの所属ステートマシーン</param>
	void exitPlaced(FsmSystem fsm)
	{
	}

	/// <summary>
	/// リフト状態に入った時の処理
	/// </summary>
	/// <param name="fsm">ステートの所属ステートマシーン</param>
	void entryLift(FsmSystem fsm)
	{
		// リフト中のボムは他から見えないようにマップから外す
		remove(_idx);

		// タイムスタンプポーズ
		pauseTimer(true);

		// A carried bomb is off the map, and its pose is reset so the carrier's transform alone
		// decides its orientation.
		setAnimBool(ANIM.BOOL_LIFT, true);
		resetPosture();
	}

	/// <summary>
	/// リフト状態から抜ける時の処理
	/// </summary>
	/// <param name="fsm">ステートの所属ステートマシーン</param>
	void exitLift(FsmSystem fsm)
	{
		if (_bombCtrl != null)
		{
			// The controller is told when carrying ends, whatever the next state is.
			_bombCtrl.onEndLift(this);
		}

		if (needCountDown(_type))
		{
			// タイムスタンプ稼働	
			pauseTimer(false);
		}
		setAnimBool(ANIM.BOOL_LIFT, false);
		resetPosture();
	}

	/// <summary>
	/// スライド位置確定状態に入った時に呼ばれるメソッド
	/// </summary>
	/// <param name="fsm"></param>
	void entrySlideDeterminate(FsmSystem fsm)
	{

	}

	/// <summary>
	/// スライドポジションで滑る座標を確定する
	/// </summary>
	/// <param name="fsm"></param>
	/// <returns>状態終了時はFsmSystem.ACTION.ENDを</returns>
	FsmSystem.ACTION executeSlideDeterminate(FsmSystem fsm)
	{
		// Runs at each cell centre during a slide and decides the next move: stop, fall, dud,
		// bounce, step down, move level or climb into the next cell, or stop against a wall. The
		// checks run in a fixed order and the first match wins; lowIdx is the cell directly below
		// the bomb.
		IntVector3 lowIdxOffset = new IntVector3(0, 1, 0);
		IntVector3 lowIdx = _idx - lowIdxOffset;
		Map.MapElement currentMapElem = _map.getMapElement(lowIdx);
		int bombType = (int)_type;

		// 滑走中に止めるリクエストが出されていたら
		if (tryStopSlideRequested(fsm, false))
		{
			// Either type of stop request is honoured here at the centre.
			return FsmSystem.ACTION.CONTINUE;
		}

		// 足元パネルもしくはブロックいなかったら落下
		if (!isExistSomething(currentMapElem, true) || isExistItem(currentMapElem))
		{
			// With nothing under the bomb, or only a visible item, it falls; an elastic bomb first
			// rerolls its bounce count.
			initRandomBounceCount();
			fsm.setState("fall");
			return FsmSystem.ACTION.CONTINUE;
		}

		// 停止ブロック数を数えるパターンで
		// 目的ブロック数に達したら滑走を中止して落下する
		if (_slideRequestDistance != INVALID_SLIDE_REQUEST_DISTANCE &&
			_slideCnt >= _slideRequestDistance)
		{
			// Distance-limited slides end by falling once the count is reached. Example: a request
			// for 2 cells ends after the second increment in entrySlide.
			fsm.setState("fall");
			return FsmSystem.ACTION.CONTINUE;
		}

		// ヘルパネルが存在していたら
		if (currentMapElem != null && currentMapElem.isExistBlock &&
			currentMapElem.block.isHell)
		{
			// 不発モードに移行。
			unexploded(true);
			// A hell block under a sliding bomb defuses it.
			return FsmSystem.ACTION.CONTINUE;
		}

		// 経路中にプレイヤーが存在する場合は
		// 強制停止する
		bool needBounce = false;
		// Occupants of the cell below are treated as obstacles: a golem crushes them, a phantom
		// vanishes, and any other bomb stuns them and bounces.
		if (isExistPlayer(lowIdx))
		{
			switch (bombType)
			{
			case (int)TYPE.GOLEM:
				killPlayer(lowIdx);
				break;
			case (int)TYPE.PHANTOM:
				if (explosion(false))
				{
					return FsmSystem.ACTION.CONTINUE;
				}
				return FsmSystem.ACTION.END;
			default:
				stunPlayer(lowIdx);
				needBounce = true;
				break;
			}
		}

		// 進行方向に敵がいたら
		// それをスタンさせ方向転換し
		if (currentMapElem != null && currentMapElem.isExistEnemies)
		{
			switch (bombType)
			{
			case (int)TYPE.GOLEM:
				killEnemy(lowIdx);
				break;
			case (int)TYPE.PHANTOM:
				if (explosion(false))
				{
					return FsmSystem.ACTION.CONTINUE;
				}
				return FsmSystem.ACTION.END;
			default:
				stunEnemy(lowIdx);
				needBounce = true;
				break;
			}
		}

		// 他のボムがいるか乗れない場所なら跳ねる
		if (isExistOtherBomb(currentMapElem) || !isExistRidable(currentMapElem))
		{
			// The block is told that the bomb bounced off it.
			if (currentMapElem.isExistBlock)
			{
				currentMapElem.block.onBounceBomb();
			}

			needBounce = true;
		}

		if (needBounce && initBounce())
		{
			fsm.setState("fly");
			return FsmSystem.ACTION.END;
		}

		// 滑ってきた後に通常ブロックに乗ったら止まる
		if (_slipped && getUnderBlockEffectType() == Block.EFFECT_TYPE.NORMAL)
		{
			// A bomb that slid in over a slip block stops on the first normal block.
			fsm.setState(STATE.PLACED);
			return FsmSystem.ACTION.END;
		}

		// 進行方向の下に地面があるか
		IntVector3 dirIdx = _idx + _dir;
		// isExistLowerGround scans the next column from the current level down to y = 0; with no
		// block anywhere below, the bomb stops instead of sliding into nothing.
		if (!isExistLowerGround(dirIdx))
		{
			fsm.setState(STATE.PLACED);
			return FsmSystem.ACTION.CONTINUE;
		}

		// 下りられる位置があればそこへ滑る
		MapDef.DIR slideDir = MapDef.getDir(_dir);
		IntVector3 useIdx;
		// Stepping down onto a lower floor is tried before moving level or climbing.
		if (getSlideDownIdx(_idx, slideDir, out useIdx))
		{
			_moveToIdx = useIdx;
			_moveDir = MapUtility.indexToPos(_moveToIdx) - MapUtility.indexToPos(_idx);

			fsm.setState(STATE.SLIDE);
			return FsmSystem.ACTION.END;
		}

		// ファントムならボム跨げる
		bool isPhantom = this.isPhantom;

		BombDefData bombDef = SingletonBase<DefineManager>.getInstance().bombDef;

		// Four probes around the next cell: the cell itself, the one above it, the one directly
		// below it (targetUnder) and the one two below (currentUnder).
		IntVector3 ourUpperBaseIdx = dirIdx + IntVector3.AXIS_Y;
		IntVector3 oppUnderBaseIdx = new IntVector3(0, 2, 0);

		Map.MapElement currentElem = getMapElement(dirIdx);
		Map.MapElement targetElem = getMapElement(ourUpperBaseIdx);
		Map.MapElement currentUnderElem = getMapElement(dirIdx - oppUnderBaseIdx);
		Map.MapElement targetUnderElem = getMapElement(ourUpperBaseIdx - oppUnderBaseIdx);

		bool isExistCurrent = (isPhantom ? isExistBlock(currentElem) : isExistSomething(currentElem, true)) ||
			isExistPlayer(currentElem, _slideExistCheckPlayers, true);
		bool isExistTarget = (isPhantom ? isExistBlock(targetElem) : isExistSomething(targetElem, true)) ||
			isExistPlayer(targetElem, _slideExistCheckPlayers, true);
		bool isExistCurrentUnder = currentUnderElem != null && currentUnderElem.isExistBlock;
		bool isExistTargetUnder = targetUnderElem != null && targetUnderElem.isExistBlock;


		// All four empty means a drop-off ahead. The definition decides whether a kicked bomb
		// stops at the edge; otherwise it slides one cell out over the gap if keep-out areas allow
		// it.
		if (!isExistCurrent && !isExistTarget && !isExistTargetUnder && !isExistCurrentUnder)
		{
			if (bombDef.stopAtTheCliffWhenKicked)
			{
				fsm.setState(STATE.PLACED);
			}
			else if (isAllowEntryBomb((_idx + _dir), slideDir))
			{
				_moveToIdx = _idx + _dir;
				_moveDir = MapUtility.indexToPos(_dir);
				fsm.setState(STATE.SLIDE);
			}
			else
			{
				fsm.setState(STATE.PLACED);
			}
			return FsmSystem.ACTION.END;
		}

		// 登れる高さまでボムを配置できるかを調べる
		int imcompleteClimbHeight = bombDef.canClimbHeightInKick + 1;
		IntVector3 matchingCheckBaseIndex = dirIdx;
		for (int i = 0; i < imcompleteClimbHeight; ++i, ++matchingCheckBaseIndex.y)
		{
			// A level qualifies when both cells are free of blocks, the block beneath can be
			// entered from this direction, and keep-out areas allow entry.
			if (!isEmptySpace(matchingCheckBaseIndex, true) ||
				!isExistEnableEntryBlock(_map.getMapElement(matchingCheckBaseIndex.x, matchingCheckBaseIndex.y - 1, matchingCheckBaseIndex.z), slideDir) ||
				!isAllowEntryBomb(matchingCheckBaseIndex, slideDir))
			{
				continue;
			}

			// ファントムの場合にはボムいても乗れる
			if (!isPhantom)
			{
				// Other bombs also need both cells free of enemies, other bombs and the checked
				// players; a phantom passes over them.
				Map.MapElement upperFootMapElem = getMapElement(matchingCheckBaseIndex);
				if (upperFootMapElem == null ||
					upperFootMapElem.isExistEnemies ||
					(upperFootMapElem.isExistBomb(false) &&
					!upperFootMapElem.isExist(this)) ||
					upperFootMapElem.isExist(_slideExistCheckPlayers))
				{
					continue;
				}

				upperFootMapElem = getMapElement(matchingCheckBaseIndex.x, matchingCheckBaseIndex.y + 1, matchingCheckBaseIndex.z);
				if (upperFootMapElem == null ||
					upperFootMapElem.isExistEnemies ||
					(upperFootMapElem.isExistBomb(false) &&
					!upperFootMapElem.isExist(this)) ||
					upperFootMapElem.isExist(_slideExistCheckPlayers))
				{
					continue;
				}
			}

			// 滑走経路作成
			_moveToIdx = matchingCheckBaseIndex;
			// _moveDir is the world offset to the target centre, including any climb.
			_moveDir = MapUtility.indexToPos(_moveToIdx) - MapUtility.indexToPos(_idx);

			fsm.setState(STATE.SLIDE);
			return FsmSystem.ACTION.END;
		}

		// 跳ねれるなら跳ねる
		if (_isElasticity)
		{
			// An elastic bomb that has already moved reverses and stays in this state, so the next
			// step re-evaluates in the opposite direction; one that has not moved yet simply
			// stops.
			if (_slideCnt > 0 || _slipped)
			{
				_dir *= -1;
				_slideCnt = 0;
				_slipped = false;

				setAnimTrigger(ANIM.TRIG_ELASTICITY_WALL_BOUNCE);
				playSe(SE.ELASTICITY_REBOUND_WALL);
				return FsmSystem.ACTION.END;
			}
		}

		if (_slideCnt > 0)
		{
			// The stop sound only plays if the bomb actually moved.
			playSe(SE.STOP);
		}

		fsm.setState(STATE.PLACED);
		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// スライド状態に入った時の処理
	/// </summary>
	/// <param name="fsm">ステートの所属ステートマシーン</param>
	void entrySlide(FsmSystem fsm)
	{
		// _slideCnt counts the cells started in the current slide; slide and PLACED reset it.
		++_slideCnt;
	}

	/// <summary>
	/// スライド状態で処理実行
	/// </summary>
	/// <param name="fsm">ステートの所属ステートマシーン</param>
	/// <returns>実行結果</returns>
	FsmSystem.ACTION executeSlide(FsmSystem fsm)
	{
		// Moves the bomb toward _moveToIdx each step and hands back to SLIDE_DETERMINATE on
		// arrival; only an immediate stop request interrupts it between centres.
		Transform rootTrans = _rootGo.transform;

		// 滑走中に止めるリクエストが出されていたら
		if (tryStopSlideRequested(fsm, true))
		{
			return FsmSystem.ACTION.CONTINUE;
		}

		/* ファントムだけ特別ルーチン */
		if (_type == TYPE.PHANTOM)
		{
			// The phantom rule is checked at the current cell each step, as in PLACED: a new
			// player, an enemy, another bomb, an item or fire sets it off, and another phantom it
			// meets vanishes with it.
			Map.MapElement mapElem = _map.getMapElement(_idx);
			Bit32 checkPlayers = mapElem.playerBits;
			_inTheSamePlacePlayers = Bit32.and(_inTheSamePlacePlayers, checkPlayers);
			if (Bit32.xor(_inTheSamePlacePlayers, checkPlayers).isUpAnyBit())
			{
				if (explosion(false))
				{
					return FsmSystem.ACTION.CONTINUE;
				}
				return FsmSystem.ACTION.END;
			}

			if (mapElem.isExistEnemies ||
				(mapElem.isExistBomb(true) && !mapElem.isExist(this)) ||
				mapElem.isExistItem ||
				mapElem.isExplosion)
			{
				Bomb super = mapElem.bomb;
				if (super != null && super.isPhantom)
				{
					super.explosion(false);
				}

				if (explosion(false))
				{
					return FsmSystem.ACTION.CONTINUE;
				}
				return FsmSystem.ACTION.END;
			}
		}

		// ファントムなら無視
		bool isPhantom = this.isPhantom;

		// 抜けられないオブジェクトのインデックスにいて
		// その先にボムかブロックが存在する場合は滑るの辞めさせる
		Map.MapElement underElem = getMapElement(_idx - IntVector3.AXIS_Y);
		// On a block for which enableExitObj holds in this direction, the bomb stops at the centre
		// when the next cell is occupied or closed to it. The dot product tells whether it has
		// reached or passed the centre. Example: moving +x with the centre at x = 10, at x = 10.2
		// the dot is -0.2 and it stops; at x = 9.8 it is 0.2 and it keeps moving.
		if (underElem != null && underElem.isExistBlock &&
			underElem.block.enableExitObj(MapDef.getDir(_dir)))
		{
			IntVector3 ridableDirIdx = _idx + _dir;
			Map.MapElement nextElem = getMapElement(ridableDirIdx);
			bool isExistNext = (!isPhantom && nextElem != null && (
				(nextElem.isExistBomb(false) && !nextElem.isExist(this)) ||
				nextElem.isExist(_slideExistCheckPlayers) ||
				nextElem.isExistEnemies)) ||
				!isAllowEntryBomb(ridableDirIdx, MapDef.getDir(_dir));
			Vector3 diffPos = MapUtility.indexToPos(_idx) - rootTrans.position;
			Vector3 ridableFromDir = MapUtility.indexToPos(_dir);
			if (isExistNext && Vector3.Dot(ridableFromDir, diffPos) <= 0f)
			{
				rootTrans.position = MapUtility.indexToPos(_idx);

				// An elastic bomb goes back to SLIDE_DETERMINATE, where it can bounce off the
				// obstacle.
				if (_isElasticity)
				{
					fsm.setState(STATE.SLIDE_DETERMINATE);
					_slipped = false;
				}
				else
				{
					fsm.setState(STATE.PLACED);
				}

				return FsmSystem.ACTION.CONTINUE;
			}
		}

		// A magnet bomb keeps pursuing only while its target is alive and still a valid
		// line-of-sight target; otherwise it drops the target and stops at the next centre.
		if (_type == TYPE.MAGNET)
		{
			// 誰か捕まえている間は目的のインデックスは変更するはずがない
			if (_targetPlayer != null)
			{
				if (_targetPlayer.isDead ||
					!isEnableMagnetTargetIndex(_targetPlayer.idx))
				{
					_targetPlayer = null;
					requestStop(false);
					stopUniqueEffect();
				}
			}
			else if (_targetEnemy != null)
			{
				if (_targetEnemy.isDead() ||
					!isEnableMagnetTargetIndex(_targetEnemy.idx))
				{
					_targetEnemy = null;
					requestStop(false);
					stopUniqueEffect();
				}
			}
		}

		// _moveDir is the full world offset between cell centres, so _slideSpeed is measured in
		// cells per second. Example: speed 8 at a 1/60 s delta covers 8/60 of the offset per step.
		Vector3 diff = _moveDir * _slideSpeed * SingletonBase<TimeAdapter>.getInstance().deltaTime;

		Vector3 moveToPos = MapUtility.indexToPos(_moveToIdx);
		float magSq = (moveToPos - _rootGo.transform.position).sqrMagnitude;
		float diffMagSq = diff.sqrMagnitude;

		// Arrival is detected when the remaining squared distance is smaller than this step's
		// squared length; the position is then snapped onto the target centre instead of
		// overshooting it.
		bool isExecute = magSq < diffMagSq;
		
		FsmSystem.ACTION result = FsmSystem.ACTION.END;
		Vector3 adjustedPos = (rootTrans.position + diff);
		IntVector3 adjustedIdx = MapUtility.posToIndex(adjustedPos);

		if (isExecute)
		{
			result = FsmSystem.ACTION.CONTINUE;
			adjustedPos = moveToPos;
			adjustedIdx = _moveToIdx;

			fsm.setState(STATE.SLIDE_DETERMINATE);
		}

		_rootGo.transform.position = adjustedPos;

		// Map registration jumps to the destination cell as soon as the position maps to a
		// different x or z index, or on arrival; _idx becomes _moveToIdx, not the index of the
		// current position.
		if (isExecute || adjustedIdx.x != _idx.x || adjustedIdx.z != _idx.z)
		{
			if (_type == TYPE.PHANTOM)
			{
				// The phantom rule is checked again at the cell being entered before the bomb is
				// registered there.
				Map.MapElement mapElem = _map.getMapElement(adjustedIdx);
				Bit32 checkPlayers = mapElem.playerBits;
				_inTheSamePlacePlayers = Bit32.and(_inTheSamePlacePlayers, checkPlayers);
				if (Bit32.xor(_inTheSamePlacePlayers, checkPlayers).isUpAnyBit())
				{
					if (explosion(false))
					{
						return FsmSystem.ACTION.CONTINUE;
					}
					return FsmSystem.ACTION.END;
				}

				if (mapElem.isExistEnemies ||
					(mapElem.isExistBomb(true) && !mapElem.isExist(this)) ||
					mapElem.isExistItem ||
					mapElem.isExplosion)
				{
					Bomb super = mapElem.bomb;
					if (super != null && super.isPhantom)
					{
						super.explosion(false);
					}

					if (explosion(false))
					{
						return FsmSystem.ACTION.CONTINUE;
					}
					return FsmSystem.ACTION.END;
				}
			}


			remove(_idx);
			_idx = _moveToIdx;
			put(_idx);

			// スライド中にアイテム上を過ぎたら消す
			destroyItem(_idx);
		}

		// Fire reaching the cell during a slide shortens the fuse, as in PLACED.
		if (isExplosion(_idx))
		{
			causingExplosion();
		}

		if(_type == TYPE.SEXY)
		{
			updateSexyEffect();
		}

		return result;
	}

	/// <summary>
	/// スライド状態から抜ける時の処理
	/// </summary>
	/// <param name="fsm">ステートの所属ステートマシーン</param>
	void exitSlide(FsmSystem fsm)
	{
	}

	/// <summary>
	/// 揺れ状態に入った時の処理
	/// </summary>
	/// <param name="fsm">ステートの所属ステートマシーン</param>
	void entryShake(FsmSystem fsm)
	{
		// Only the fall-warning shake stops the fuse; the failed-punch and failed-attract shakes
		// keep it running.
		pauseTimer(true);
	}

	/// <summary>
	/// パンチ失敗状態に入った時の処理
	/// </summary>
	void entryShakeWhenFailedPunch(FsmSystem fsm)
	{
	}

	/// <summary>
	/// 引き寄せ失敗状態に入った時の処理
	/// </summary>
	void entryShakeWhenFailedAttract(FsmSystem fsm)
	{
		
	}

	/// <summary>
	/// 揺れ状態で処理実行
	/// </summary>
	/// <param name="fsm">ステートの所属ステートマシーン</param>
	/// <returns>実行結果</returns>
	FsmSystem.ACTION executeShake(FsmSystem fsm)
	{
		_shakeTime -= SingletonBase<TimeAdapter>.getInstance().deltaTime;

		if (_shake != null)
		{
			Vector3 shakePos = MapUtility.indexToPos(_idx);
			// Progress runs from 0 to 1 over the shake. Example: with a 1.0 s shake and 0.25 s
			// left, progress is 0.75; the amplitude offsets only x from the cell centre.
			float shakePercent = (_shakeMaxTime - _shakeTime) / _shakeMaxTime;
			shakePos.x += _shake.getAmplitude(shakePercent);
			_rootGo.transform.position = shakePos;
		}
		
		// 揺れ時間外
		if (_shakeTime < 0f)
		{
			// When the shake ends, a block below that is no longer going to fall returns the bomb
			// to PLACED, which is the usual outcome for the failed-punch and failed-attract
			// shakes; otherwise the bomb falls.
			IntVector3 shakeIndex = _idx;
			shakeIndex.y--;
			Map.MapElement mapElement = getMapElement(shakeIndex);
			if (mapElement != null && mapElement.isExistBlock && !mapElement.block.fallRequestFlg)
			{
				fsm.setState(4); //タイマー停止などさせずに元に戻しておく
			}
			else
			{
				fsm.setState("fall");
			}
			return FsmSystem.ACTION.CONTINUE;
		}

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// 揺れ状態から抜ける時の処理
	/// </summary>
	/// <param name="fsm">ステートの所属ステートマシーン</param>
	void exitShake(FsmSystem fsm)
	{
		// Removes any leftover shake offset.
		_rootGo.transform.position = MapUtility.indexToPos(_idx);
	}

	/// <summary>
	/// 落下の後処理ステート
	/// </summary>
	/// <param name="fsm">モジュールを保持しているステートマシーン</param>
	/// <returns>処理結果</returns>
	/// <remarks>
	/// 以下の順番に実行される
	/// 1, 着地ブロックの処理（行動ロック）
	/// 2, ボムの分岐
	/// 3, プレイヤー、敵の分岐
	/// </remarks>
	FsmSystem.ACTION execPostFall(FsmSystem fsm)
	{
		// 落下前のステート情報を取り出して初期化する
		string preFallState = _preFallState;
		// The stored previous state is consumed once; it is empty, fly (set by execPostFly) or the
		// entrust name.
		_preFallState = string.Empty;

		int fallDist = 0;
		if (_fallStartIdx != MapDef.INVALID_INDEX)
		{
			// Any non-zero displacement between the fall start and the landing counts as a fall.
			fallDist = (_idx - _fallStartIdx).sqrtMagnitude;
		}

		bool isFall = fallDist > 0;
		// The literal must match STATE.ENTRUST and the value written by entryEntrust.
		if (preFallState == "entruct")
		{
			isFall = _isFalledWhenAfterEntrust;
		}

		_fallStartIdx = MapDef.INVALID_INDEX;
		_isFalledWhenAfterEntrust = false;

		// アイテム消滅
		destroyItem(_idx);
		
		// 足元のインデックス
		IntVector3 lowerIdx = _idx - IntVector3.AXIS_Y;

		// 各マップ情報取得
		Map.MapElement mapElem = _map.getMapElement(_idx);
		Map.MapElement lowerMapElem = getMapElement(lowerIdx);

		// 異常時
		if (mapElem == null || lowerMapElem == null)
		{
			// A landing outside the map makes the bomb a dud.
			_fallRequestFlg = false;
			if (unexploded(false))
			{
				return FsmSystem.ACTION.CONTINUE;
			}

			return FsmSystem.ACTION.END;
		}

		// ファントムなら判定等色々スルー
		bool isPhantom = this.isPhantom;

		// プレイヤー判定
		bool isNeededStun = false;
		// Occupants below and then in the landing cell are handled in that order: a golem crushes
		// them, a phantom vanishes, and any other bomb stuns them and must bounce off.
		if (lowerMapElem.isExistPlayer)
		{
			if (_type == TYPE.GOLEM)
			{
				killPlayer(lowerIdx);
			}
			else if (_type == TYPE.PHANTOM)
			{
				// ファントムだけ特殊対応
				if (explosion(false))
				{
					return FsmSystem.ACTION.CONTINUE;
				}
			}
			else
			{
				stunPlayer(lowerIdx);
				isNeededStun = true;
			}
		}

		if (lowerMapElem.isExistEnemies)
		{
			if (_type == TYPE.GOLEM)
			{
				killEnemy(lowerIdx);
			}
			else if (_type ==TYPE.PHANTOM)
			{
				// ファントムだけ特殊対応
				if (explosion(false))
				{
					return FsmSystem.ACTION.CONTINUE;
				}
			}
			else
			{
				stunEnemy(lowerIdx);
				isNeededStun = true;
			}
		}

		if (mapElem.isExistPlayer)
		{
			if (_type == TYPE.GOLEM)
			{
				killPlayer(idx);
			}
			else if (_type == TYPE.PHANTOM)
			{
				// ファントムだけ特殊対応
				if (explosion(false))
				{
					return FsmSystem.ACTION.CONTINUE;
				}
			}
			else
			{
				stunPlayer(idx);
				isNeededStun = true;
			}
		}

		if (mapElem.isExistEnemies)
		{
			if (_type == TYPE.GOLEM)
			{
				killEnemy(idx);
			}
			else if (_type == TYPE.PHANTOM)
			{
				// ファントムだけ特殊対応
				if (explosion(false))
				{
					return FsmSystem.ACTION.CONTINUE;
				}
			}
			else
			{
				stunEnemy(idx);
				isNeededStun = true;
			}
		}

		// 落ちたところに他のボムがいた場合
		if (mapElem != null && mapElem.isExistBomb(isPhantom)  && !mapElem.isExist(this))
		{
			// Another bomb in the landing cell: a phantom takes itself and any other phantom out,
			// while other bombs bounce off if they can.
			if (isPhantom)
			{
				Bomb super = mapElem.bomb;
				if (super != null && super.isPhantom)
				{
					super.explosion(false);
				}

				if (explosion(false))
				{
					return FsmSystem.ACTION.CONTINUE;
				}
				return FsmSystem.ACTION.END;
			}
			else if (initBounce())
			{
				// 跳ねれる場合は跳ねれる
				fsm.setState("fly");
				return FsmSystem.ACTION.END;
			}
		}

		// ゴーレムが落下したら固有演出を再生してカメラを揺らす
		if (isFall && _type == TYPE.GOLEM)
		{
			// A golem that actually fell plays its landing effect and shakes the camera.
			playUniqueEffect();
			shakeCamera();
		}

		BombDefData bombDef = SingletonBase<DefineManager>.getInstance().bombDef;

		// 足元にブロックがあるか
		if (lowerMapElem.isExistBlock &&
			!lowerMapElem.block.fallRequestFlg)
		{
			/* ----- 落下先に設置物がある場合 ----- */
			
			Block block = lowerMapElem.block;

			// ブロックに着地した時の処理
			block.onFellBomb(this);

			// The block's landing handler may already have moved the bomb to another state; then
			// nothing more is done here.
			if (!fsm.isState("postFall"))
			{
				// ブロックの効果で他のステートに遷移した場合は終了
				return FsmSystem.ACTION.END;
			}

			// 設置物が穴なら
			if (block.isHell)
			{
				// 不発モードに移行する
				if (unexploded(false))
				{
					return FsmSystem.ACTION.CONTINUE;
				}

				return FsmSystem.ACTION.END;
			}

			// On a ridable block the bomb settles unless one of the rules below keeps it moving.
			if (block.objRidable)
			{
				/* -----設置物が上乗り可能なブロック上だった場合 ----- */
				if (isPhantom && mapElem != null)
				{
					if (mapElem.isExistPlayer || mapElem.isExistEnemies)
					{
						// ファントムの場合は障害物を発見したら爆発
						if (explosion(false))
						{
							return FsmSystem.ACTION.CONTINUE;
						}
						return FsmSystem.ACTION.END;
					}
				}

				// 跳ねる演出をさせる
				if (isFall && _isElasticity)
				{
					setAnimTrigger(ANIM.TRIG_ELASTICITY_BOUNCE);
				}

				// 足元のアイテムにボムが上から落ちたことを通知する
				if (mapElem != null && mapElem.isExistItem)
				{
					mapElem.item.onBombFallFromTop(this);
				}

				// キック後に落下した場合は滑走を続ける
				if (!bombDef.stopSlideWhenFallAfterKick &&
					_isSlide)
				{
					// A kicked bomb that dropped off a ledge keeps sliding in the same direction
					// unless the definition says to stop; the slide is not executed immediately
					// and starts on the machine's next step.
					slide(_dir, INVALID_SLIDE_REQUEST_DISTANCE, bombDef.kickMoveSpeed, false, ACT_PRIORITY.KICK, EXIST_CHECK_PLAYERS_IN_SLIDE, false);
					return FsmSystem.ACTION.END;
				}
				// A bomb that arrived from a flight or an entrust onto a slip block, with no
				// elastic bounces left, glides on as a slip and is registered on the map at once.
				if (getUnderBlockEffectType() == Block.EFFECT_TYPE.SLIP &&
					!String.IsNullOrEmpty(preFallState) &&
					!isElasticityBounceable())
				{
					slide(_dir, INVALID_SLIDE_REQUEST_DISTANCE, bombDef.kickMoveSpeed, false, ACT_PRIORITY.KICK, EXIST_CHECK_PLAYERS_IN_SLIDE, false);
					_isSlide = true;
					_slipped = true;
					put(_idx);
					return FsmSystem.ACTION.END;
				}
			}
			else
			{
				/* ----- ブロック上で通常配置不可能な場合 ----- */

				// ファントムの場合は障害物を発見したら
				if (isPhantom && mapElem != null)
				{
					if (mapElem.isExistPlayer && mapElem.isExistEnemies)
					{
						if (explosion(false))
						{
							return FsmSystem.ACTION.CONTINUE;
						}

						return FsmSystem.ACTION.END;
					}
				}

				// 跳ねる演出をさせる
				if (isFall && _isElasticity) 
				{
					setAnimTrigger(ANIM.TRIG_ELASTICITY_BOUNCE);
				}

				// A non-ridable block throws the bomb back up; if no bounce is possible it becomes
				// a dud.
				if (initBounce())
				{
					// ブロックに跳ねたことを通知する
					block.onBounceBomb();

					// 跳ねれる場合は跳ねれる
					fsm.setState("fly");
					return FsmSystem.ACTION.END;
				}
				else
				{
					// 跳ねられなければ不発
					_fallRequestFlg = false;
					if (unexploded(false))
					{
						return FsmSystem.ACTION.CONTINUE;
					}

					return FsmSystem.ACTION.END;
				}
			}

			// 跳ねる演出をさせる
			if (isFall && _isElasticity)
			{
				setAnimTrigger(ANIM.TRIG_ELASTICITY_BOUNCE);
			}

			// The fall request is satisfied here; when something was stunned, the code below
			// bounces the bomb off instead of placing it.
			_fallRequestFlg = false;

			// プレイヤーもしくは敵のフラグが立っていたら
			// プレイヤー判定された時の処理が終わるまで待つ
			if (!isNeededStun)
			{
				// ボム配置状態に強制移行
				// チャタリング防止のために最初に設定しておく
				if (mapElem != null)
				{
					// Players on the landing cell are recorded before PLACED is entered, so the
					// phantom rule does not react to them at once.
					_inTheSamePlacePlayers.clear();
					_inTheSamePlacePlayers.up(mapElem.playerBits);
				}

				fsm.setState(STATE.PLACED);
				return FsmSystem.ACTION.CONTINUE;
			}
		}

		// 下に他のボムがいる場合
		if (lowerMapElem.isExistBomb(isPhantom) && !lowerMapElem.isExist(this))
		{
			// Landing on top of another bomb: a phantom vanishes together with any phantom below,
			// while other bombs must bounce.
			if (isPhantom)
			{
				Bomb super = lowerMapElem.bomb;
				if (super != null && super.isPhantom)
				{
					super.explosion(false);
				}

				if (explosion(false))
				{
					return FsmSystem.ACTION.CONTINUE;
				}
				return FsmSystem.ACTION.END;
			}
			else
			{
				isNeededStun = true;
			}
		}

		// 跳ねる演出をさせる
		if(isFall && _isElasticity)
		{
			setAnimTrigger(ANIM.TRIG_ELASTICITY_BOUNCE);
		}

		// When a needed bounce cannot start, the code falls through to placing the bomb.
		if (isNeededStun && initBounce())
		{
			_fallRequestFlg = false;

			// 跳ねれる場合は跳ねれる
			fsm.setState("fly");
			return FsmSystem.ACTION.END;
		}
		else
		{
			// 落下の場合かつ、ゴーレムの場合は固有演出
			if (isFall && _type == TYPE.GOLEM)
			{
				playUniqueEffect();
				shakeCamera();
			}
			fsm.setState(STATE.PLACED);
			return FsmSystem.ACTION.CONTINUE;
		}
	}

	/// <summary>
	/// 飛翔の後処理ステート
	/// </summary>
	/// <param name="fsm">状態を所有しているステートマシーン</param>
	/// <returns>処理結果</returns>
	FsmSystem.ACTION execPostFly(FsmSystem fsm)
	{
		// アイテム消滅
		destroyItem(_idx);

		// Resolves the end of a flight: a landing is only accepted on a ridable block, and
		// anything else bounces, stuns, defuses or hands over to the fall state.
		BombDefData bombDef = SingletonBase<DefineManager>.getInstance().bombDef;

		Map.MapElement stepMapElem = _map.getMapElement(_idx);
		IntVector3 lowerIdx = _idx - IntVector3.AXIS_Y;
		Map.MapElement lowerMapElem = _map.getMapElement(lowerIdx);
		// A golem that lands over a block or bomb plays its effect and shakes the camera.
		if (lowerMapElem != null && (lowerMapElem.isExistBlock || lowerMapElem.isExistBomb(false)))
		{
			if (_type == TYPE.GOLEM)
			{
				playUniqueEffect();
				shakeCamera();
			}
		}
		else
		{
			/*デバッグ用*/
		}

		bool isPhantom = this.isPhantom;
		// Landing on a ridable block places the bomb, plays the spring animation and landing
		// sound, and tells the block.
		if (isExistRidable(lowerMapElem))
		{
			// 乗れる
			if (isPhantom && stepMapElem != null && stepMapElem.isExistBomb(true) && !stepMapElem.isExist(this))
			{
				Bomb super = stepMapElem.bomb;
				if (super != null && super.isPhantom)
				{
					super.explosion(false);
				}

				if (explosion(false))
				{
					return FsmSystem.ACTION.CONTINUE;
				}
				return FsmSystem.ACTION.END;
			}

			fsm.setState(STATE.PLACED);

			// スプリング演出
			switch (_type)
			{
			case TYPE.ELASTICITY:
				setAnimTrigger(ANIM.TRIG_ELASTICITY_BOUNCE);
				break;
			case TYPE.PHANTOM:
				if (_dispType == TYPE.ELASTICITY)
				{
					setAnimTrigger(ANIM.TRIG_ELASTICITY_BOUNCE);
				}
				break;
			}

			switch (_type)
			{
			case TYPE.GOLEM:
				playSe(SE.LANDING_GOLEM);
				break;
			default:
				playSe(SE.LANDING);
				break;
			}

			if (lowerMapElem != null)
			{
				Block block = lowerMapElem.block;
				if (block != null)
				{
					block.onFellBomb(this);

					// 跳ねられず滑るブロックの場合は滑走させる
					if (block.effectType == Block.EFFECT_TYPE.SLIP &&
						!isElasticityBounceable())
					{
						// On a slip block, a bomb with no elastic bounces left glides on in its
						// flight direction at no action priority, so any actor can take it over.
						_actPriority = ACT_PRIORITY.NONE;
						slide(_dir, INVALID_SLIDE_REQUEST_DISTANCE, bombDef.kickMoveSpeed, false, ACT_PRIORITY.KICK, EXIST_CHECK_PLAYERS_IN_SLIDE, false);
						_isSlide = true;
						_slipped = true;
						_preFallState = string.Empty;
						put(_idx);
						return FsmSystem.ACTION.END;
					}
				}
			}
		}
		else
		{
			// 乗れない場所に着地
			if (stepMapElem != null && stepMapElem.isExistBomb(isPhantom) && !stepMapElem.isExist(this))
			{

				// Landing on another bomb without ridable ground below: a phantom vanishes, other
				// bombs bounce if they can.
				if (_type == TYPE.PHANTOM)
				{
					Bomb super = stepMapElem.bomb;
					if (super != null && super.isPhantom)
					{
						super.explosion(false);
					}

					if (explosion(false))
					{
						return FsmSystem.ACTION.CONTINUE;
					}
				}
				else if (initBounce())
				{
					fsm.setState("fly");
					return FsmSystem.ACTION.END;
				}
			}

			bool isNeededStun = false;
			
			if (lowerMapElem != null)
			{
				// A hell block below defuses the bomb.
				if (lowerMapElem.isExistBlock && lowerMapElem.block.isHell)
				{
					// 不発モードに移行する
					unexploded(false);
					return FsmSystem.ACTION.CONTINUE;
				}


				int bombType = (int)_type;
				if (lowerMapElem.isExistPlayer)
				{
					switch (bombType)
					{
					case (int)TYPE.GOLEM:
						killPlayer(lowerIdx);
						break;
					case (int)TYPE.PHANTOM:
						// ファントムの場合は障害物を発見したら爆発
						if (explosion(false))
						{
							return FsmSystem.ACTION.CONTINUE;
						}

						return FsmSystem.ACTION.END;
					default:
						stunPlayer(lowerIdx);
						isNeededStun = true;
						break;
					}
				}

				if (lowerMapElem.isExistEnemies)
				{
					switch (bombType)
					{
					case (int)TYPE.GOLEM:
						killEnemy(lowerIdx);
						break;
					case (int)TYPE.PHANTOM:
						// ファントムの場合は障害物を発見したら爆発
						if (explosion(false))
						{
							return FsmSystem.ACTION.CONTINUE;
						}

						return FsmSystem.ACTION.END;
					default:
						stunEnemy(lowerIdx);
						isNeededStun = true;
						break;
					}
				}

				// A non-ridable block underneath forces a bounce.
				if (lowerMapElem.isExistBlock && !lowerMapElem.block.objRidable)
				{
					// ブロックに跳ねたことを通知する
					lowerMapElem.block.onBounceBomb();
					isNeededStun = true;
				}
			}

			// Anything that needs a bounce turns the bomb into a dud when no bounce can start.
			if (isNeededStun)
			{
				// 跳ねられなければ不発
				if (initBounce())
				{
					fsm.setState("fly");
				}
				else
				{
					unexploded(false);
				}
			}
			else
			{
				// With nothing to land on the bomb falls; fly is recorded so execPostFall knows it
				// came from a flight.
				_preFallState = "fly";
				fsm.setState("fall");
			}
		}

		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// 受託状態に入った時の処理
	/// </summary>
	/// <param name="fsm">ステートの所属ステートマシーン</param>
	void entryEntrust(FsmSystem fsm)
	{
		// 受託から落下した事を記録しておく
		_preFallState = "entruct";

		// 渡された時点でキックなどの状態を解除する
		_actPriority = ACT_PRIORITY.NONE;

		// タイムスタンプポーズ
		pauseTimer(true);

		// 受託中は他の人からボム情報が見えないようにする
		remove(_idx);
	}

	/// <summary>
	/// 受託状態から抜ける時の処理
	/// </summary>
	/// <param name="fsm">ステートの所属ステートマシーン</param>
	void exitEntrust(FsmSystem fsm)
	{
		// タイムスタンプ稼働
		pauseTimer(!needCountDown(_type));

		// 復帰時にインデックスがズレてしまう事がある為
		// 今復帰している現在位置を復帰座標として採用する
		if (_rootGo != null)
		{
			// The entruster may have moved the root, so the index is rebuilt from the actual
			// position; the map registration is not renewed here.
			_idx = MapUtility.posToIndex(_rootGo.transform.position);
		}
	}

	/* 以下プライベートメソッド */

	/// <summary>
	/// 指定インデックスからボムの高さ分空いているかどうか
	/// </summary>
	/// <param name="baseIdx">基準インデックス</param>
	/// <param name="isBlockOny">ブロックのみ調べるならtrue</param>
	/// <returns>空いていればtrue</returns>
	bool isEmptySpace(IntVector3 baseIdx, bool isBlockOny)
	{
		// Checks HEIGHT cells upward from the base. With isBlockOny only blocks count; otherwise
		// enemies, visible items and other bombs count too, but players do not.
		for (int i = 0; i < HEIGHT; ++i, ++baseIdx.y)
		{
			bool isExist = isBlockOny ? isExistBlock(baseIdx) : isExistSomething(baseIdx, false);
			if (isExist)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// 何か存在するかどうか
	/// </summary>
	/// <param name="idx">インデックス</param>
	/// <param name="isExistInvalid">無効なインデックスの場合の戻り値</param>
	/// <returns>存在すればtrue</returns>
	bool isExistSomething(IntVector3 idx, bool isExistInvalid = false)
	{
		return isExistSomething(idx.x, idx.y, idx.z, isExistInvalid);
	}

	/// <summary>
	/// 何か存在するかどうか
	/// </summary>
	bool isExistSomething(int x, int y, int z, bool isExistInvalid = false)
	{
		return isExistSomething(getMapElement(x, y, z), isExistInvalid);
	}

	/// <summary>
	/// 何か存在するかどうか
	/// </summary>
	/// <param name="mapElement">マップエレメント</param>
	/// <param name="isExistInvalid">マップエレメントがない場合の戻り値</param>
	/// <returns>存在すればtrue</returns>
	bool isExistSomething(Map.MapElement mapElement, bool isExistInvalid = false)
	{
		if (mapElement == null)
		{
			return isExistInvalid;
		}

		// Players are not counted here; callers check them separately.
		return mapElement.isExistBlock ||
			mapElement.isExistEnemies ||
			(mapElement.isExistItem && mapElement.isDispItem) ||
			(mapElement.isExistBomb(false) && !mapElement.isExist(this));
	}

	/// <summary>
	/// 指定方向から進入できるブロックが存在するかどうか
	/// </summary>
	bool isExistEnableEntryBlock(Map.MapElement elem, MapDef.DIR dir)
	{
		return elem != null && elem.isExistBlock && elem.block.enableEntryObj(dir);
	}

	/// <summary>
	/// 爆発可能かどうか
	/// </summary>
	/// <returns>爆発可能ならtrue</returns>
	bool isPossibleExplosion()
	{
		// A bomb explodes only when its fuse has run out and a block lies directly beneath it.
		if (_fsm.isState(STATE.EXPLOSION_INDEX) || _time > 0f)
		{
			return false;
		}

		IntVector3 underIdx = _idx;
		underIdx.y--;
		Map.MapElement underElem = _map.getMapElement(underIdx);
		if (underElem == null || !underElem.isExistBlock)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// 有効なインデックスかどうか
	/// </summary>
	bool isValid(int x, int y, int z)
	{
		return isValid(new IntVector3(x, y, z));
	}

	/// <summary>
	/// 有効なインデックスかどうか
	/// </summary>
	bool isValid(IntVector3 idx)
	{
		return _map.isValidIndex(idx);
	}

	/// <summary>
	/// マップエレメント取得
	/// </summary>
	Map.MapElement getMapElement(int x, int y, int z)
	{
		if (_map == null)
		{
			return null;
		}

		return _map.getMapElement(x, y, z);
	}

	/// <summary>
	/// マップエレメント取得
	/// </summary>
	Map.MapElement getMapElement(IntVector3 idx)
	{
		if (_map == null)
		{
			return null;
		}

		return getMapElement(idx.x, idx.y, idx.z);
	}

	/// <summary>
	/// ブロックが存在するかどうか
	/// </summary>
	bool isExistBlock(Map.MapElement mapElem)
	{
		if (mapElem == null)
		{
			return false;
		}

		return mapElem.isExistBlock;
	}

	/// <summary>
	/// ブロックが存在するかどうか
	/// </summary>
	bool isExistBlock(int x, int y, int z)
	{
		return isExistBlock(getMapElement(x, y, z));
	}

	/// <summary>
	/// ブロックが存在するかどうか
	/// </summary>
	bool isExistBlock(IntVector3 idx)
	{
		return isExistBlock(idx.x, idx.y, idx.z);
	}

	/// <summary>
	/// 乗れるブロックが存在するかどうか
	/// </summary>
	bool isExistRidable(Map.MapElement mapElement)
	{
		if (mapElement == null)
		{
			return false;
		}

		return mapElement.isExistBlock && mapElement.block.objRidable;
	}

	/// <summary>
	/// 自身以外のボムが存在するかどうか
	/// </summary>
	bool isExistOtherBomb(Map.MapElement mapElem)
	{
		return mapElem.isExistBomb(false) && !mapElem.isExist(this);
	}

	/// <summary>
	/// 自身以外のボムが存在するかどうか
	/// </summary>
	bool isExistOtherBomb(int x, int y, int z)
	{
		Map.MapElement mapElem = getMapElement(x, y, z);
		if (mapElem == null)
		{
			return false;
		}

		return isExistOtherBomb(mapElem);
	}

	/// <summary>
	/// 自身以外のボムが存在するかどうか
	/// </summary>
	bool isExistOtherBomb(IntVector3 idx)
	{
		return isExistOtherBomb(idx.x, idx.y, idx.z);
	}

	/// <summary>
	/// プレイヤーが存在するかどうか
	/// </summary>
	bool isExistPlayer(IntVector3 idx, bool isExistInvalid = false)
	{
		Map.MapElement mapElem = getMapElement(idx);
		if (mapElem == null)
		{
			return false;
		}

		return mapElem.isExistPlayer;
	}

	/// <summary>
	/// 指定プレイヤーが存在するかどうか
	/// </summary>
	bool isExistPlayer(Map.MapElement mapElement, Bit32 checkPlayerBits, bool isExistInvalid = false)
	{
		if (mapElement == null)
		{
			return isExistInvalid;
		}

		return mapElement.isExist(checkPlayerBits);
	}

	/// <summary>
	/// 表示中のアイテムが存在するかどうか
	/// </summary>
	bool isExistItem(Map.MapElement mapElement)
	{
		if (mapElement == null)
		{
			return false;
		}

		return mapElement.isExistItem && mapElement.isDispItem;
	}

	/// <summary>
	/// 指定位置より下に地面があるかどうか
	/// </summary>
	bool isExistLowerGround(int x, int y, int z)
	{
		// Scans from the given level down to y = 0 inclusive. Example: for (4,3,2) it checks
		// (4,3,2), (4,2,2), (4,1,2) and (4,0,2) and stops at the first block.
		for (int checkY = y; checkY >= 0; --checkY)
		{
			if (isExistBlock(x, checkY, z))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// 指定位置より下に地面があるかどうか
	/// </summary>
	bool isExistLowerGround(IntVector3 idx)
	{
		return isExistLowerGround(idx.x, idx.y, idx.z);
	}

	/// <summary>
	/// 爆発中かどうか
	/// </summary>
	bool isExplosion(IntVector3 idx)
	{
		Map.MapElement mapElem = getMapElement(idx);
		if (mapElem == null)
		{
			return false;
		}

		return mapElem.isExplosion;
	}

	/// <summary>
	/// カウントダウンが必要な種類かどうか
	/// </summary>
	bool needCountDown(TYPE type)
	{
		// Only REMOTE bombs and the invalid type have no running fuse.
		switch (type)
		{
		case TYPE.INVALID:
			return false;
		case TYPE.REMOTE:
			return false;
		default:
			return true;
		}
	}

	/// <summary>
	/// マップからボムを削除する
	/// </summary>
	void remove(IntVector3 idx)
	{
		// Only cells that actually hold this bomb are cleared, so a stale index never evicts
		// another bomb.
		for (int i = 0; i < HEIGHT; ++i, ++idx.y)
		{
			Map.MapElement mapElem = getMapElement(idx);
			if (mapElem == null || !mapElem.isExist(this))
			{
				continue;
			}

			mapElem.removeBomb();
		}
	}

	/// <summary>
	/// マップにボムを配置する
	/// </summary>
	void put(IntVector3 idx)
	{
		// Registers both cells of the column; cells outside the map are skipped.
		for (int i = 0; i < HEIGHT; ++i, ++idx.y)
		{
			Map.MapElement mapElem = getMapElement(idx);
			if (mapElem == null)
			{
				continue;
			}

			mapElem.put(this);
		}
	}

	/// <summary>
	/// タイマーのポーズ設定
	/// </summary>
	void pauseTimer(bool isPause)
	{
		// The flag is mirrored into the model's animator, so the countdown animation follows the
		// fuse state.
		_isCountDown = !isPause;
		setAnimBool(ANIM.BOOL_IS_COUNT_DOWN, _isCountDown);
	}

	/// <summary>
	/// アニメーション速度設定
	/// </summary>
	void setAnimSpeed(float speed)
	{
		if (_model == null)
		{
			return;
		}

		_model.setAnimSpeed(speed);
	}

	/// <summary>
	/// アニメーション用ブール値のセット
	/// </summary>
	void setAnimBool(int nameHash, bool val)
	{
		if (_model == null)
		{
			return;
		}

		_model.setAnimBool(nameHash, val);
	}

	/// <summary>
	/// アニメーション用トリガのセット
	/// </summary>
	void setAnimTrigger(int nameHash)
	{
		if (_model == null)
		{
			return;
		}

		_model.setAnimTrigger(nameHash);
	}

	/// <summary>
	/// ボムモデルの表示設定
	/// </summary>
	void setBombObjActive(bool isActive)
	{
		if (_model == null)
		{
			return;
		}

		_model.setActive(isActive);
	}

	/// <summary>
	/// 固有演出再生
	/// </summary>
	void playUniqueEffect()
	{
		if (_uniEff == null)
		{
			return;
		}

		// setPos only moves non-tracking effects; tracking ones already follow the root.
		_uniEff.setActive(true);
		_uniEff.setPos(pos);
		_uniEff.play();
	}

	/// <summary>
	/// 固有演出停止
	/// </summary>
	void stopUniqueEffect()
	{
		if (_uniEff == null)
		{
			return;
		}

		_uniEff.stop();
	}

	/// <summary>
	/// 固有演出再生中かどうか
	/// </summary>
	bool isPlayingUniquEffect()
	{
		if (_uniEff == null)
		{
			return fallRequestFlg;
		}

		return _uniEff.isPlaying();
	}

	/// <summary>
	/// 固有演出一時停止
	/// </summary>
	void pauseUniqueEffect()
	{
		if (_uniEff == null)
		{
			return;
		}

		_uniEff.pause();
	}

	/// <summary>
	/// 固有演出再開
	/// </summary>
	void resumeUniqueEffect()
	{
		if (_uniEff == null)
		{
			return;
		}

		_uniEff.resume();
	}

	/// <summary>
	/// ボムの高さ分のアイテムを消す
	/// </summary>
	void destroyItem(IntVector3 idx)
	{
		// A phantom never removes items it passes over.
		if (_type == TYPE.PHANTOM)
		{
			return;
		}

		for (int i = 0; i < HEIGHT; ++i)
		{
			Map.MapElement mapElem = getMapElement(idx);
			if (mapElem != null && mapElem.isExistItem && mapElem.isDispItem)
			{
				mapElem.item.tryRemove();
			}
			idx.y++;
		}
	}

	/// <summary>
	/// 指定位置のプレイヤーをスタンさせる
	/// </summary>
	void stunPlayer(IntVector3 idx)
	{
		Map.MapElement mapElem = _map.getMapElement(idx);
		if (mapElem == null || !mapElem.isExistPlayer)
		{
			return;
		}

		// Player indices 0 to 7 are scanned, and each player present in the cell gets a stun
		// request.
		for (int i = 0; i < 8; ++i)
		{
			if (!mapElem.isExist(i))
			{
				continue;
			}

			Player player = _player.getPlayer(i);
			if (player == null)
			{
				continue;
			}

			player.stunRequestByOther();
		}
	}

	/// <summary>
	/// 指定位置のプレイヤーを倒す
	/// </summary>
	void killPlayer(IntVector3 idx)
	{
		Map.MapElement mapElem = _map.getMapElement(idx);
		if (mapElem == null || !mapElem.isExistPlayer)
		{
			return;
		}

		// The kill is credited to the player who placed the bomb, or to -1 once the invoker is
		// gone.
		int invokerPlayerIndex = -1;
		if (_invoker != null)
		{
			invokerPlayerIndex = _invoker.playerIndex;
		}

		for (int i = 0; i < 8; ++i)
		{
			if (!mapElem.isExist(i))
			{
				continue;
			}

			Player player = _player.getPlayer(i);
			if (player == null)
			{
				continue;
			}

			player.dieRequestByOther(Player.COD.PRESS_FROM_OTHER, invokerPlayerIndex);
		}
	}

	/// <summary>
	/// 指定位置の敵をスタンさせる
	/// </summary>
	void stunEnemy(IntVector3 idx)
	{
		if (_enemy == null)
		{
			return;
		}

		Map.MapElement mapElem = getMapElement(idx);
		if (mapElem == null || !mapElem.isExistEnemies)
		{
			return;
		}

		_enemy.stunEnemy(idx);
	}

	/// <summary>
	/// 指定位置の敵を倒す
	/// </summary>
	void killEnemy(IntVector3 idx)
	{
		if (_enemy == null)
		{
			return;
		}

		Map.MapElement mapElem = getMapElement(idx);
		if (mapElem == null || !mapElem.isExistEnemies)
		{
			return;
		}

		_enemy.killEnemy(idx);
	}

	/// <summary>
	/// ボムが消える時の通知
	/// </summary>
	void onVanish()
	{
		if (_invoker == null)
		{
			return;
		}

		// The invoker is cleared after notifying, so each activation reports its disappearance at
		// most once.
		_invoker.onVanishBomb(_id);
		_invoker = null;
	}

	/// <summary>
	/// 伸縮ボムとして跳ねられるかどうか
	/// </summary>
	bool isElasticityBounceable()
	{
		// Elastic here includes a phantom displayed as an elastic bomb; see activate.
		return _isElasticity && _addBounceCount > 0;
	}

	/// <summary>
	/// 伸縮ボムの跳ね回数をランダムに決める
	/// </summary>
	void initRandomBounceCount()
	{
		if (!_isElasticity)
		{
			return;
		}

		int minCount = ELASTICITY_BOUNCE_RAND_COUNT_MIN;
		int maxCount = ELASTICITY_BOUNCE_RAND_COUNT_MAX;
		BombDefData bombDef = SingletonBase<DefineManager>.getInstance().bombDef;
		if (bombDef != null)
		{
			// The definition's bounds override the constants when it is available.
			minCount = bombDef.elasticityRandBounceCountMin;
			maxCount = bombDef.elasticityRandBounceCountMax;
		}

		_addBounceCount = SingletonBase<RandomManager>.getInstance().range(minCount, maxCount);
	}

	/// <summary>
	/// 跳ねる準備をする
	/// </summary>
	/// <returns>跳ねられるならtrue</returns>
	bool initBounce()
	{
		// Sets up either an elastic hop in a randomly weighted direction, switching to the fly
		// state, or a plain vertical bounce prepared in the fly state.
		if (_flyState == null)
		{
			return false;
		}

		DefineManager defineManager = SingletonBase<DefineManager>.getInstance();
		// Exceeding the bounce limit defuses the bomb immediately. Example: with permitBounceCount
		// 3, bounces at counts 0 to 3 are allowed and the fifth attempt makes it a dud.
		if (_bounceCnt > defineManager.battleDef.permitBounceCount)
		{
			// 跳ね回数の上限を超えたら不発
			unexploded(true);
			return false;
		}

		BombDefData bombDef = defineManager.bombDef;
		// The block underneath can impose a preferred bounce direction; MAX means none, and the
		// current travel direction is used instead.
		MapDef.DIR bounceDir = getFloorBouncePriorityDir(_idx);
		if (bounceDir == MapDef.DIR.MAX)
		{
			bounceDir = MapDef.getDir(_dir);
		}

		IntVector3 bounceVec = MapDef.getVector(bounceDir);

		if (_isElasticity)
		{
			int minDistance = bombDef.elasticityRandFlyingDistanceMin;
			int maxDistance = bombDef.elasticityRandFlyingDistanceMax;
			// Up to two attempts, each with a fresh random distance.
			int tryMax = 2;
			for (int tryCnt = 0; tryCnt < tryMax; ++tryCnt)
			{
				int distance = SingletonBase<RandomManager>.getInstance().range(minDistance, maxDistance);
				// Hops longer than one cell are checked for space one flyAddHeight higher.
				IntVector3 heightOffset = new IntVector3(0, distance > 1 ? bombDef.flyAddHeight : 0, 0);
				// sideVec is perpendicular to the bounce direction in the horizontal plane, giving
				// front, left, right and back candidates.
				IntVector3 sideVec = IntVector3.cross(bounceVec, -IntVector3.AXIS_Y);

				_tmpWeightDirs[0] = new DirWeight(bounceVec, ELASTICITY_BOUNCE_RAND_WEIGHT_FRONT);
				_tmpWeightDirs[1] = new DirWeight(-sideVec, ELASTICITY_BOUNCE_RAND_WEIGHT_LEFT);
				_tmpWeightDirs[2] = new DirWeight(sideVec, ELASTICITY_BOUNCE_RAND_WEIGHT_RIGHT);
				_tmpWeightDirs[3] = new DirWeight(-bounceVec, ELASTICITY_BOUNCE_RAND_WEIGHT_BACK);
				if (bombDef != null)
				{
					_tmpWeightDirs[0].weight = bombDef.elasticityRandBounceWeightFront;
					_tmpWeightDirs[1].weight = bombDef.elasticityRandBounceWeightLeft;
					_tmpWeightDirs[2].weight = bombDef.elasticityRandBounceWeightRight;
					_tmpWeightDirs[3].weight = bombDef.elasticityRandBounceWeightBack;
				}

				// 入れない方向を詰めて除外する
				int dirCnt = _tmpWeightDirs.Length;
				// Blocked candidates are removed by shifting the tail left and shrinking dirCnt,
				// and i steps back so the shifted entry is checked too. Example: [F, L, R, B] with
				// L blocked becomes [F, R, B, B] with dirCnt 3, and R is checked next.
				for (int i = 0; i < dirCnt; ++i)
				{
					if (isEmptySpace(_idx + _tmpWeightDirs[i].dir + heightOffset, false))
					{
						continue;
					}

					--dirCnt;
					for (int j = i; j < _tmpWeightDirs.Length - 1; ++j)
					{
						_tmpWeightDirs[j].dir = _tmpWeightDirs[j + 1].dir;
						_tmpWeightDirs[j].weight = _tmpWeightDirs[j + 1].weight;
					}
					--i;
				}

				// With no open direction, a 1-cell hop is retried with a minimum distance of 2
				// (capped by the maximum), whose higher start may clear the obstacles; a longer
				// hop gives up.
				if (dirCnt <= 0)
				{
					if (distance <= 1)
					{
						minDistance = maxDistance > 2 ? 2 : maxDistance;
						continue;
					}
					break;
				}

				// 重みから方向を選ぶ
				float totalWeight = 0f;
				for (int i = 0; i < dirCnt; ++i)
				{
					totalWeight += _tmpWeightDirs[i].weight;
				}

				IntVector3 selectedDir = _dir;
				// Roulette choice: the first direction whose running total reaches the random
				// value wins. Example: weights F 0.2, R 0.35, B 0.1 give a total of 0.65; a roll
				// of 0.4 passes F (0.2) and picks R (0.55).
				float randWeight = SingletonBase<RandomManager>.getInstance().range(0f, totalWeight);
				float accumWeight = 0f;
				for (int i = 0; i < dirCnt; ++i)
				{
					accumWeight += _tmpWeightDirs[i].weight;
					if (randWeight > accumWeight)
					{
						continue;
					}

					selectedDir = _tmpWeightDirs[i].dir;
					break;
				}

				if (initFlyUp(pos, _idx, selectedDir, distance, true))
				{
					// A successful hop uses up one of the random extra bounces and counts toward
					// the bounce limit.
					--_addBounceCount;
					++_bounceCnt;
					_dir = selectedDir;
					_fsm.setState("fly");
					playSe(SE.ELASTICITY_BOUNCE);
					return true;
				}
			}

			return false;
		}

		// 何かある間は上にずらす
		IntVector3 bounceIdx = _idx;
		// A plain bounce rises straight up past any other bomb, player or block in the bomb's
		// column; if it had to rise, the two cells it ends in must be free of blocks.
		while (isExistOtherBomb(bounceIdx) || isExistPlayer(bounceIdx) || isExistBlock(bounceIdx))
		{
			++bounceIdx.y;
		}

		int upHeight = bounceIdx.y - _idx.y;
		if (upHeight > 0)
		{
			if (isExistBlock(bounceIdx) || isExistBlock(bounceIdx.x, bounceIdx.y + 1, bounceIdx.z))
			{
				return false;
			}
		}

		// The bomb leaves its old cells and takes the raised index before the fly state is asked
		// to bounce.
		remove(_idx);
		_idx = bounceIdx;
		if (!_flyState.initBounce(_idx, bounceVec, true, AbstractFlyState.DEFAULT_BOUNCE_CHECK_TARGETS))
		{
			return false;
		}

		++_bounceCnt;
		// A bounce clears the action priority so that any later action can take over.
		_actPriority = ACT_PRIORITY.NONE;
		playSe(SE.BOUNCE);
		return true;
	}

	/// <summary>
	/// 停止要求が出ていれば停止させる
	/// </summary>
	/// <param name="fsm">ステートマシーン</param>
	/// <param name="isSliding">滑走中ならtrue</param>
	/// <returns>停止処理を行ったならtrue</returns>
	bool tryStopSlideRequested(FsmSystem fsm, bool isSliding)
	{
		// While the bomb is moving between centres (SLIDE) only an immediate stop applies; a
		// stop-at-centre waits for SLIDE_DETERMINATE at the next centre.
		if (_stopRequestType == STOP_REQUEST_TYPE.NONE ||
			(isSliding && _stopRequestType != STOP_REQUEST_TYPE.STOP_IMMEDIATE))
		{
			return false;
		}

		// An immediate stop goes back to the index recorded by requestStop, and a centre stop uses
		// the current index; if that cell is occupied, the bomb stays at its current index.
		IntVector3 stopIdx = _stopRequestType == STOP_REQUEST_TYPE.STOP_IMMEDIATE ? _stopRequestIdx : _idx;
		Map.MapElement stopElem = getMapElement(stopIdx);
		if (stopElem == null)
		{
			return false;
		}

		// 止まる位置が塞がっていたら現在位置で止まる
		if (stopElem.isExistPlayer ||
			stopElem.isExistEnemies ||
			stopElem.isExistBlock ||
			(stopElem.isExistBomb(true) && !stopElem.isExist(this)))
		{
			stopIdx = _idx;
		}

		// The request and the action priority are cleared before the floor decides where the bomb
		// goes.
		remove(_idx);
		put(stopIdx);

		_stopRequestType = STOP_REQUEST_TYPE.NONE;
		_stopRequestIdx = MapDef.INVALID_INDEX;
		_actPriority = ACT_PRIORITY.NONE;
		_slideExistCheckPlayers = EXIST_CHECK_PLAYERS_IN_SLIDE;

		IntVector3 underIdx = stopIdx - new IntVector3(0, 1, 0);
		Map.MapElement underElem = _map.getMapElement(underIdx);
		Vector3 stopPos = MapUtility.indexToPos(stopIdx);
		// With nothing underneath, the bomb falls from the stop position.
		if (!isExistSomething(underElem, false))
		{
			// 足元に何もなければ落下
			initRandomBounceCount();
			fsm.setState("fall");
			setPos(stopPos, true);
			return true;
		}

		if (underElem != null && underElem.isExistBlock)
		{
			Block block = underElem.block;
			if (block.isHell)
			{
				unexploded(false);
				setPos(stopPos, true);
				return true;
			}

			if (!block.objRidable && initBounce())
			{
				fsm.setState("fly");
				setPos(stopPos, true);
				return true;
			}

			// A slip block does not stop the bomb: returning false keeps the slide running, and an
			// attracted bomb becomes a slipping one.
			if (block.effectType == Block.EFFECT_TYPE.SLIP)
			{
				// 滑るブロックの上では止まらない
				_idx = stopIdx;
				if (_attracted)
				{
					_slipped = true;
					_attracted = false;
				}
				return false;
			}
		}

		// Otherwise the bomb rests at the stop cell's centre.
		fsm.setState(STATE.PLACED);
		setPos(stopPos, true);
		return true;
	}

	/// <summary>
	/// ボムを有効化する
	/// </summary>
	/// <returns>成功ならtrue</returns>
	bool activate(ActivateInfo activateInfo, IInvoker invoker, BombModel model, UniqueEffect uniEff)
	{
		if (_rootGo == null)
		{
			return false;
		}

		// The root is shown at the activation index's centre before anything else is set.
		setRootActive(true);
		_rootGo.transform.position = MapUtility.indexToPos(activateInfo.idx);

		_type = activateInfo.type;
		isActive = true;
		_dispType = activateInfo.dispType;
		_ownerId = activateInfo.ownerId;
		_ownerSkillType = activateInfo.skillType;
		_time = activateInfo.time;
		// _thrownTime keeps the activation fuse so that lifting and throwing can restore it.
		_thrownTime = _time;
		_firepower = activateInfo.firepower;
		_invoker = invoker;
		_idx = activateInfo.idx;
		_dir = activateInfo.dir;
		_addBounceCount = 0;
		_isStopCountDown = false;
		// A phantom disguised as an elastic bomb gets elastic behaviour.
		_isElasticity = _type == TYPE.ELASTICITY || (_type == TYPE.PHANTOM && _dispType == TYPE.ELASTICITY);

		if (model != null)
		{
			_model = model;
			_model.setParent(_rootGo.transform);
		}

		if (uniEff != null)
		{
			_uniEff = uniEff;
			_uniEff.setParent(_rootGo.transform);
		}

		// Transient motion state left from any previous activation is cleared.
		_fallRequestFlg = false;
		_shakeTime = 0f;
		_shakeMaxTime = 0f;
		_kickedInfo.reset();
		_attracted = false;
		_stopRequestType = STOP_REQUEST_TYPE.NONE;
		_stopRequestIdx = MapDef.INVALID_INDEX;
		_slideExistCheckPlayers = EXIST_CHECK_PLAYERS_IN_SLIDE;

		if (_type == TYPE.SEXY)
		{
			setAnimBool(ANIM.BOOL_IS_SENSING, false);
		}

		if (_bombCtrl != null)
		{
			_bombCtrl.onActivateBomb();
		}

		// Chain tracking starts fresh with each activation.
		_isCausingExplosion = false;
		_renbakuCounter = null;
		return true;
	}

	/// <summary>
	/// 子階層まで含めてレイヤーを設定する
	/// </summary>
	void setModelLayerRecursively(GameObject self, int layer)
	{
		// Recurses through every descendant of the given object.
		self.layer = layer;
		foreach (Transform child in self.transform)
		{
			setModelLayerRecursively(child.gameObject, layer);
		}
	}

	/// <summary>
	/// 足元のブロックが持つ跳ね優先方向を取得する
	/// </summary>
	MapDef.DIR getFloorBouncePriorityDir(IntVector3 idx)
	{
		if (_map == null)
		{
			return MapDef.DIR.MAX;
		}

		Map.MapElement underElem = _map.getMapElement(idx.x, idx.y - 1, idx.z);
		if (underElem == null || !underElem.isExistBlock)
		{
			return MapDef.DIR.MAX;
		}

		return underElem.block.getObjBouncePriorityDir();
	}

	/// <summary>
	/// 指定方向に次の接続先があるかどうか
	/// </summary>
	bool isExistNext(IntVector3 idx, MapDef.DIR dir)
	{
		if (_map == null)
		{
			return false;
		}

		IntVector3 nextIdx = IntVector3.ZERO;
		Map.MapElement mapElem = _map.getMapElement(idx);
		// Only the block's answer is used; the next index it reports is discarded.
		return mapElem != null && mapElem.isExistBlock && mapElem.block.isExistsNext(ref nextIdx, dir);
	}

	/// <summary>
	/// 指定した高さの範囲に対象が存在するかどうか
	/// </summary>
	bool isExist(IntVector3 idx, int height, Bit32 existCheckTargets, Bit32 existCheckPlayerBits)
	{
		if (_map == null)
		{
			return false;
		}

		// Checks height cells upward and skips missing cells. Players count only if their bit is
		// in existCheckPlayerBits, and this bomb itself counts as a bomb.
		for (int i = 0; i < height; ++i, ++idx.y)
		{
			Map.MapElement mapElem = _map.getMapElement(idx);
			if (mapElem == null)
			{
				continue;
			}

			if ((existCheckTargets.isUp((int)Map.MapElement.OBJ_TYPE.BLOCK) && mapElem.isExistBlock) ||
				(existCheckTargets.isUp((int)Map.MapElement.OBJ_TYPE.PLAYER) && mapElem.isExist(existCheckPlayerBits)) ||
				(existCheckTargets.isUp((int)Map.MapElement.OBJ_TYPE.ENEMIES) && mapElem.isExistEnemies) ||
				(existCheckTargets.isUp((int)Map.MapElement.OBJ_TYPE.BOMB) && mapElem.isExistBomb(false)) ||
				(existCheckTargets.isUp((int)Map.MapElement.OBJ_TYPE.EXPLOSION) && mapElem.isExplosion) ||
				(existCheckTargets.isUp((int)Map.MapElement.OBJ_TYPE.ITEM) && mapElem.isExistItem))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// 滑り降りられるインデックスを取得する
	/// </summary>
	/// <returns>滑り降りられるならtrue</returns>
	bool getSlideDownIdx(IntVector3 idx, MapDef.DIR dir, out IntVector3 moveToIdx)
	{
		moveToIdx = IntVector3.ZERO;
		if (_map == null)
		{
			return false;
		}

		// A phantom treats only blocks as obstacles when stepping down.
		Bit32 existCheckTargets = isPhantom ? EXIST_CHECK_TARGETS_IN_SLIDE_WHEN_PHANTOM : EXIST_CHECK_TARGETS_IN_SLIDE;
		int canFallHeight = SingletonBase<DefineManager>.getInstance().bombDef.canFallHeightInKick;
		bool isExistNextBlock = isExistNext(idx, dir);
		// The search starts one cell ahead and descends a level each iteration; the first empty
		// column standing on a block is the target. Example: with canFallHeightInKick 2 from
		// (5,3,5) heading +x, it tries (6,2,5) over (6,1,5), then (6,1,5) over (6,0,5).
		idx += MapDef.getVector(dir);
		for (int i = 0; i < canFallHeight; ++i)
		{
			idx.y--;
			bool isEmpty = !isExist(idx, HEIGHT, existCheckTargets, _slideExistCheckPlayers);
			if (!isAllowEntryBomb(idx, dir))
			{
				return false;
			}

			if (isExistBlock(idx.x, idx.y - 1, idx.z) && isEmpty)
			{
				moveToIdx = idx;
				return true;
			}

			// When the current block connects onward in this direction, levels are not counted
			// against canFallHeight, and the scan ends only on a match or when isAllowEntryBomb
			// refuses a cell, which includes leaving the map.
			if (isExistNextBlock)
			{
				--i;
			}
		}

		return false;
	}

	/// <summary>
	/// 押された方向に当たるものがあるかどうか
	/// </summary>
	/// <returns>当たるならtrue</returns>
	bool isHit(IntVector3 direction, out IntVector3 moveToIdx)
	{
		// Finds where a push in this direction would place the bomb, trying the neighbour column
		// at its own level and up to canClimbHeightInKick above; moveToIdx stays ZERO when there
		// is nowhere to go.
		BombDefData bombDef = SingletonBase<DefineManager>.getInstance().bombDef;
		int checkHeight = bombDef.canClimbHeightInKick + 1;
		IntVector3 checkIdx = _idx + direction;
		moveToIdx = IntVector3.ZERO;
		MapDef.DIR dir = MapDef.getDir(direction);
		bool canFallToNext = false;
		for (int i = 0; i < checkHeight; ++i, ++checkIdx.y)
		{
			bool isBlocked = false;
			for (int h = 0; h < HEIGHT && !isBlocked; ++h)
			{
				Map.MapElement mapElem = getMapElement(checkIdx.x, checkIdx.y + h, checkIdx.z);
				// A level is blocked by a missing cell, an enemy, another bomb, any item, an
				// escort target, or a player who is not on the bomb's own cell.
				if (mapElem == null ||
					mapElem.isExistEnemies ||
					(mapElem.isExistBomb(false) && !mapElem.isExist(this)) ||
					mapElem.isExistItem ||
					mapElem.isExistEscortTargets)
				{
					isBlocked = true;
					break;
				}

				if (mapElem.isExistPlayer)
				{
					// 自身と同じ位置にいるプレイヤー以外がいたら入れない
					for (int p = 0; p < 8; ++p)
					{
						if (!mapElem.isExist(p))
						{
							continue;
						}

						Player player = _player.getPlayer(p);
						if (player == null)
						{
							continue;
						}

						if (player.idx != _idx)
						{
							isBlocked = true;
							break;
						}
					}
				}
			}

			if (isBlocked || !isEmptySpace(checkIdx, true))
			{
				continue;
			}

			Map.MapElement underElem = _map.getMapElement(checkIdx.x, checkIdx.y - 1, checkIdx.z);
			if (underElem == null)
			{
				continue;
			}

			// Open air below allows a later fall check; a block enterable from this direction
			// makes this level a destination, and a higher level overrides a lower one.
			if (!underElem.isExistBlock)
			{
				canFallToNext = true;
			}
			else if (underElem.block.enableEntryObj(dir))
			{
				moveToIdx = checkIdx;
			}
		}

		// A fall into the neighbour column takes precedence over any ledge found above.
		if (canFallToNext && canFall(_idx + direction))
		{
			moveToIdx = _idx + direction;
		}

		return moveToIdx == IntVector3.ZERO;
	}

	/// <summary>
	/// 指定位置から落下できるかどうか
	/// </summary>
	bool canFall(IntVector3 lowerIndex)
	{
		// Walks down from the given cell: the first block decides (ridable or hell means yes, any
		// other block no), and running off the map means no.
		Map.MapElement mapElem = _map.getMapElement(lowerIndex);
		if (mapElem == null)
		{
			return false;
		}

		if (mapElem.isExistBlock)
		{
			Block block = mapElem.block;
			if (block.objRidable)
			{
				return true;
			}

			if (block.isHell)
			{
				return true;
			}

			return false;
		}

		return canFall(lowerIndex - IntVector3.AXIS_Y);
	}

	/// <summary>
	/// 足元のブロックの効果種別を取得する
	/// </summary>
	Block.EFFECT_TYPE getUnderBlockEffectType()
	{
		IntVector3 underIdx = _idx - new IntVector3(0, 1, 0);
		Map.MapElement underElem = _map.getMapElement(underIdx);
		if (underElem == null || !underElem.isExistBlock)
		{
			return Block.EFFECT_TYPE.NORMAL;
		}

		return underElem.block.effectType;
	}

	/// <summary>
	/// スライド
	/// </summary>
	/// <param name="dir">方向</param>
	/// <param name="slideRequestDistance">停止ブロック数</param>
	/// <param name="slideSpeed">速さ</param>
	/// <param name="changeStateImmediately">状態即時変更ならtrue</param>
	/// <param name="actPriority">アクション優先度</param>
	/// <param name="existCheckPlayers">存在チェックプレイヤー</param>
	/// <param name="needFixPos">位置を中央に合わせるならtrue</param>
	/// <returns>スライドできたならtrue</returns>
	bool slide(IntVector3 dir, int slideRequestDistance, float slideSpeed, bool changeStateImmediately, ACT_PRIORITY actPriority, Bit32 existCheckPlayers, bool needFixPos)
	{
		// Fire on the bomb's cell blocks any slide.
		if (isExplosion(_idx))
		{
			return false;
		}

		bool isExecutable = false;
		// A resting bomb always accepts; a bomb that is sliding, deciding its next cell or has
		// just landed accepts only if the priority comparer allows.
		if (_fsm.isState(STATE.PLACED))
		{
			isExecutable = true;
		}
		else if (_fsm.isState(STATE.SLIDE_INDEX) ||
			_fsm.isState(STATE.SLIDE_DETERMINATE_INDEX) ||
			_fsm.isState("postFly") ||
			_fsm.isState("postFall"))
		{
			if (isExecutablePriority(actPriority, dir))
			{
				isExecutable = true;
			}
		}

		if (!isExecutable)
		{
			return false;
		}

		// Phantoms only permit SLIDE, PUNCH/LIFT, KICK/ATTRACT/SLIP and SLIDE_FROM_PLAYER;
		// STOP_TO_ATTRACT and ATTRACT_FROM_PLAYER make them vanish.
		if (_type == TYPE.PHANTOM)
		{
			if (!PHANTOM_PERMIT_ACT_PRIORITY.isUp((int)actPriority))
			{
				explosion(changeStateImmediately);
				return false;
			}
		}

		// A new slide replaces all slide bookkeeping and cancels any pending stop request and kick
		// record.
		_dir = dir;
		_isSlide = true;
		_stopRequestType = STOP_REQUEST_TYPE.NONE;
		_stopRequestIdx = MapDef.INVALID_INDEX;
		_attracted = false;
		_slideCnt = 0;
		_slideRequestDistance = slideRequestDistance;
		_slideSpeed = slideSpeed;
		_actPriority = actPriority;
		_slideExistCheckPlayers = existCheckPlayers;
		_kickedInfo.reset();

		// 進行方向と直交する軸は中央に合わせる
		Vector3 startPos = pos;
		// needFixPos snaps both axes to the centre; otherwise only the axis across the motion is
		// snapped. Example: moving +x from (3.4, 0, 5.2) with the centre at (3, 0, 5) starts from
		// (3.4, 0, 5).
		Vector3 centerPos = MapUtility.indexToPos(_idx);
		if (needFixPos)
		{
			startPos = centerPos;
		}
		else if (dir.x != 0)
		{
			startPos.z = centerPos.z;
		}
		else if (dir.z != 0)
		{
			startPos.x = centerPos.x;
		}

		// setPos with recalculation refreshes _idx from the adjusted position.
		setPos(startPos, true);
		_fsm.setState(STATE.SLIDE_DETERMINATE);
		if (!changeStateImmediately)
		{
			return true;
		}

		// When run immediately, success means the first decision actually led to SLIDE; a slide
		// that stops, falls or bounces at once reports false even though the state changed.
		_fsm.execute();
		return _fsm.isState(STATE.SLIDE);
	}

	/// <summary>
	/// 投げる
	/// </summary>
	/// <returns>投げるに成功したかどうか</returns>
	bool throwing(Vector3 ownerPos, IntVector3 ownerIdx, IntVector3 dir, int distance, IntVector3 bombIdxOffset, bool toFallIfFailure = true)
	{
		// Only a carried bomb can be thrown.
		if (!_fsm.isState(STATE.LIFT))
		{
			return false;
		}

		_idx = ownerIdx + bombIdxOffset;
		_dir = dir;
		// A throw that cannot start can optionally drop the bomb where it is.
		if (!initFlyUp(ownerPos, _idx, _dir, distance, true))
		{
			if (toFallIfFailure)
			{
				_fsm.setState("fall");
			}
			return false;
		}

		// Like lift, a throw restores the activation fuse.
		_time = _thrownTime;
		initRandomBounceCount();
		_fsm.setState("fly");
		_fsm.execute();
		return true;
	}

	/// <summary>
	/// 指定の優先度でアクションを実行できるかどうか
	/// </summary>
	bool isExecutablePriority(ACT_PRIORITY actPriority, IntVector3 vec)
	{
		// Looks up the comparer for the requested priority. Example: a kicked bomb (priority 3)
		// refuses another kick because 3 > 3 fails, but accepts a player slide because 5 >= 3.
		int priorityIndex = (int)actPriority;
		if (!ArrayExtension.isValidIndex(ACT_PRIORITY_COMP_PROCS, priorityIndex))
		{
			return false;
		}

		AbstractActPriorityCompProc compProc = ACT_PRIORITY_COMP_PROCS[priorityIndex];
		if (compProc == null)
		{
			return false;
		}

		return compProc.isExecutable(actPriority, this, vec);
	}

	/// <summary>
	/// 磁石ボムの更新
	/// </summary>
	/// <returns>ターゲットがいるならtrue</returns>
	bool updateMagnetEffect()
	{
		// While a target is held, the bomb is pulled along the line toward it; otherwise the four
		// horizontal directions are searched for the nearest reachable player or enemy and a slide
		// toward it is started.
		BombDefData bombDef = SingletonBase<DefineManager>.getInstance().bombDef;
		if (_targetPlayer != null)
		{
			IntVector3 targetIdx = _targetPlayer.idx;
			if (!isEnableMagnetTargetIndex(targetIdx))
			{
				_targetPlayer = null;
				stopUniqueEffect();
				return false;
			}

			// More than one cell away, the bomb slides one step along the clamped direction.
			// Example: bomb at (2,1,2) and target at (6,1,2) give a difference of (4,0,0), which
			// clamps to (1,0,0).
			if ((targetIdx - _idx).sqrtMagnitude > 1)
			{
				IntVector3 attractDir = IntVector3.clamp(targetIdx - _idx, new IntVector3(-1, 0, -1), new IntVector3(1, 0, 1));
				slide(attractDir, INVALID_SLIDE_REQUEST_DISTANCE, bombDef.kickMoveSpeed, false, ACT_PRIORITY.KICK, EXIST_CHECK_PLAYERS_IN_SLIDE, false);
				_attracted = true;
			}
			return true;
		}

		if (_targetEnemy != null)
		{
			IntVector3 targetIdx = _targetEnemy.idx;
			if (!isEnableMagnetTargetIndex(targetIdx))
			{
				_targetEnemy = null;
				stopUniqueEffect();
				return false;
			}

			if ((targetIdx - _idx).sqrtMagnitude > 1)
			{
				IntVector3 attractDir = IntVector3.clamp(targetIdx - _idx, new IntVector3(-1, 0, -1), new IntVector3(1, 0, 1));
				slide(attractDir, INVALID_SLIDE_REQUEST_DISTANCE, bombDef.kickMoveSpeed, false, ACT_PRIORITY.KICK, EXIST_CHECK_PLAYERS_IN_SLIDE, false);
				_attracted = true;
			}
			return true;
		}

		if (_map == null)
		{
			return false;
		}

		// 4方向で一番近いターゲットを探す
		Player nearestPlayer = null;
		Enemy nearestEnemy = null;
		int nearestDistance = int.MaxValue;
		IntVector3 nearestDir = IntVector3.ZERO;
		// The search order is front, left, right, back relative to the current direction.
		IntVector3 sideVec = IntVector3.cross(_dir, -IntVector3.AXIS_Y);
		_tmpVecs[0] = _dir;
		_tmpVecs[1] = -sideVec;
		_tmpVecs[2] = sideVec;
		_tmpVecs[3] = -_dir;
		for (int i = 0; i < _tmpVecs.Length; ++i)
		{
			IntVector3 searchDir = _tmpVecs[i];
			IntVector3 searchIdx = _idx + searchDir;
			// A direction whose adjacent column holds a block or bomb is skipped.
			if (MapDef.isExistsObj(_map.getMapElement(searchIdx), EXIST_CHECK_TARGETS_IN_INIT_MAGNET_EFFECT) ||
				MapDef.isExistsObj(_map.getMapElement(searchIdx.x, searchIdx.y + 1, searchIdx.z), EXIST_CHECK_TARGETS_IN_INIT_MAGNET_EFFECT))
			{
				continue;
			}

			// Walks outward until a block, the map edge, a bomb or a target ends the line.
			while (true)
			{
				Map.MapElement lowerElem = _map.getMapElement(searchIdx);
				if (lowerElem == null || lowerElem.isExistBlock)
				{
					break;
				}

				Map.MapElement upperElem = _map.getMapElement(searchIdx.x, searchIdx.y + 1, searchIdx.z);
				if (upperElem == null || upperElem.isExistBlock)
				{
					break;
				}

				// An enemy counts only when it is present in both the lower and the upper cell.
				if (_enemy != null &&
					lowerElem.isExistEnemies &&
					upperElem.isExistEnemies &&
					lowerElem.isExistEnemy(upperElem.enemyBits))
				{
					Enemy foundEnemy = null;
					for (int e = 0; e < 32; ++e)
					{
						if (!lowerElem.isExistEnemy(e))
						{
							continue;
						}

						Enemy enemy = _enemy.getEnemy(e);
						if (enemy == null || enemy.isDead())
						{
							continue;
						}

						foundEnemy = enemy;
						break;
					}

					if (foundEnemy != null)
					{
						// Distance is Manhattan in x and z; the strict comparison keeps the
						// earlier direction on a tie.
						int distance = Mathf.Abs(_idx.x - foundEnemy.idx.x) + Mathf.Abs(_idx.z - foundEnemy.idx.z);
						if (distance < nearestDistance)
						{
							nearestDistance = distance;
							nearestDir = searchDir;
							nearestEnemy = foundEnemy;
							nearestPlayer = null;
						}
					}
					break;
				}

				if (_player != null &&
					lowerElem.isExistPlayer &&
					upperElem.isExistPlayer &&
					lowerElem.isExist(lowerElem.playerBits))
				{
					Player foundPlayer = null;
					for (int p = 0; p < 8; ++p)
					{
						if (!lowerElem.isExist(p))
						{
							continue;
						}

						Player player = _player.getPlayer(p);
						// Dead players and players sharing the owner's special skill are not
						// targets.
						if (player == null || player.isDead || _ownerSkillType == player.specialSkillType)
						{
							continue;
						}

						foundPlayer = player;
						break;
					}

					if (foundPlayer != null)
					{
						int distance = Mathf.Abs(_idx.x - foundPlayer.idx.x) + Mathf.Abs(_idx.z - foundPlayer.idx.z);
						if (distance < nearestDistance)
						{
							nearestDistance = distance;
							nearestDir = searchDir;
							nearestPlayer = foundPlayer;
							nearestEnemy = null;
						}
					}
					break;
				}

				if (lowerElem.isExistBomb(false) || upperElem.isExistBomb(false))
				{
					break;
				}

				searchIdx += searchDir;
			}
		}

		if (nearestPlayer != null || nearestEnemy != null)
		{
			// The target is kept only if the slide actually starts.
			if (slide(nearestDir, INVALID_SLIDE_REQUEST_DISTANCE, bombDef.kickMoveSpeed, false, ACT_PRIORITY.KICK, EXIST_CHECK_PLAYERS_IN_SLIDE, false))
			{
				_attracted = true;
				_targetPlayer = nearestPlayer;
				_targetEnemy = nearestEnemy;
				playUniqueEffect();
				playSe(SE.MAGNET_START);
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// 磁石ボムのターゲットとして有効なインデックスかどうか
	/// </summary>
	bool isEnableMagnetTargetIndex(IntVector3 idx)
	{
		// A valid target is on the same level, in the same row or column, strictly ahead of the
		// current direction, with no block or bomb in either cell of any column on the way, up to
		// and including the target's. Example: bomb (2,1,2), _dir (1,0,0), target (5,1,2): the dot
		// is 3 > 0, the distance 3, and columns x = 3, 4 and 5 are checked.
		if (_idx.y != idx.y)
		{
			return false;
		}

		if (_idx.x != idx.x && _idx.z != idx.z)
		{
			return false;
		}

		IntVector3 diff = idx - _idx;
		if (diff.x * _dir.x + diff.z * _dir.z <= 0)
		{
			return false;
		}

		// 間に障害物がないか調べる
		int distance = Mathf.Abs(diff.x + diff.z);
		IntVector3 checkIdx = _idx;
		for (int i = 0; i < distance; ++i)
		{
			checkIdx += _dir;
			for (int h = 0; h < HEIGHT; ++h)
			{
				Map.MapElement mapElem = _map.getMapElement(checkIdx.x, checkIdx.y + h, checkIdx.z);
				if (mapElem == null || mapElem.isExistBlock || mapElem.isExistBomb(false))
				{
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// セクシーボムの更新
	/// </summary>
	/// <returns>感知したならtrue</returns>
	bool updateSexyEffect()
	{
		// Senses a living player who does not share the owner's skill, or a living enemy, either
		// on the bomb's own cell or anywhere its blast would reach; it then caps the fuse at
		// sexyBombProximityExplosionTime and switches the sensing animation on.
		if (_fire == null || _map == null)
		{
			return false;
		}

		BombDefData bombDef = SingletonBase<DefineManager>.getInstance().bombDef;

		// 自身の位置を調べる
		Map.MapElement currentElem = _map.getMapElement(_idx);
		if (currentElem != null)
		{
			// Enemies on the bomb's cell are checked only when the player branch is not taken.
			if (_player != null && currentElem.isExistPlayer)
			{
				for (int i = 0; i < _player.playerMax; ++i)
				{
					if (!currentElem.isExist(i))
					{
						continue;
					}

					Player player = _player.getPlayer(i);
					if (player == null || player.isDead || _ownerSkillType == player.specialSkillType)
					{
						continue;
					}

					// Mathf.Min only shortens the fuse. Example: 2.4 s left and a proximity time
					// of 0.5 s give 0.5 s, and later senses cannot raise it again.
					_time = Mathf.Min(_time, bombDef.sexyBombProximityExplosionTime);
					setAnimBool(ANIM.BOOL_IS_SENSING, true);
					return true;
				}
			}
			else if (_enemy != null && currentElem.isExistEnemies)
			{
				for (int i = 0; i < _enemy.enemyCount; ++i)
				{
					if (!currentElem.isExistEnemy(i))
					{
						continue;
					}

					Enemy enemy = _enemy.getEnemy(i);
					if (enemy == null || enemy.isDead())
					{
						continue;
					}

					_time = Mathf.Min(_time, bombDef.sexyBombProximityExplosionTime);
					setAnimBool(ANIM.BOOL_IS_SENSING, true);
					return true;
				}
			}
		}

		// 爆発範囲を調べる
		int canBlastClimbHeight = bombDef.canBlastClimbHeight;
		int canBlastFallHeight = bombDef.canBlastFallHeight;
		for (int i = 0; i < MapDef.DIRS.Length; ++i)
		{
			MapDef.DIR dir = MapDef.DIRS[i];
			// The blast is simulated in each direction with the bomb's actual power, penetration
			// and climb and fall limits, into the shared buffer allocated by initTmp.
			int resultCnt = _fire.simulateEmitXZ(_idx, dir, _firepower, isPenetration, canBlastClimbHeight, canBlastFallHeight, _tmpExplosionResults);
			for (int j = 0; j < resultCnt && j < _tmpExplosionResults.Length; ++j)
			{
				FireController.ExplosionResult explosionResult = _tmpExplosionResults[j];
				if (explosionResult.result == FireController.ExplosionResult.RESULT.NONE)
				{
					continue;
				}

				Map.MapElement mapElem = _map.getMapElement(explosionResult.idx);
				if (mapElem == null)
				{
					continue;
				}

				if (_player != null && mapElem.isExistPlayer)
				{
					for (int p = 0; p < _player.playerMax; ++p)
					{
						if (!mapElem.isExist(p))
						{
							continue;
						}

						Player player = _player.getPlayer(p);
						if (player == null || player.isDead || _ownerSkillType == player.specialSkillType)
						{
							continue;
						}

						_time = Mathf.Min(_time, bombDef.sexyBombProximityExplosionTime);
						setAnimBool(ANIM.BOOL_IS_SENSING, true);
						return true;
					}
				}
				else if (_enemy != null && mapElem.isExistEnemies)
				{
					for (int e = 0; e < _enemy.enemyCount; ++e)
					{
						if (!mapElem.isExistEnemy(e))
						{
							continue;
						}

						Enemy enemy = _enemy.getEnemy(e);
						if (enemy == null || enemy.isDead())
						{
							continue;
						}

						_time = Mathf.Min(_time, bombDef.sexyBombProximityExplosionTime);
						setAnimBool(ANIM.BOOL_IS_SENSING, true);
						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// カメラを揺らす
	/// </summary>
	void shakeCamera()
	{
		if (_battleCamera == null)
		{
			return;
		}

		_battleCamera.startShake();
	}

	/// <summary>
	/// 姿勢をリセットする
	/// </summary>
	void resetPosture()
	{
		if (_rootGo == null)
		{
			return;
		}

		_rootGo.transform.localRotation = Quaternion.identity;
		_rootGo.transform.localScale = Vector3.one;
	}

	/// <summary>
	/// SE再生
	/// </summary>
	/// <param name="label">ラベル</param>
	/// <returns>インスタンスID</returns>
	int playSe(string label)
	{
		// Sounds are played by label; callers in this class ignore the returned instance id.
		return SingletonBaseWithGameObject<SoundManager>.getInstance().play(label, -1f);
	}

	/// <summary>
	/// 音源位置設定
	/// </summary>
	void setSoundSourcePos(int instanceId, Vector3 pos)
	{
		SingletonBaseWithGameObject<SoundManager>.getInstance().setQuasi3DSoundSourcePos(instanceId, pos);
	}

	/// <summary>
	/// ルートのアクティブ設定
	/// </summary>
	void setRootActive(bool isActive)
	{
		// SetActive is skipped when the active state already matches.
		if (_rootGo == null || _rootGo.activeSelf == isActive)
		{
			return;
		}

		_rootGo.SetActive(isActive);
	}

	/// <summary>
	/// 上方向への飛翔準備
	/// </summary>
	bool initFlyUp(Vector3 ownerPos, IntVector3 idx, IntVector3 dir, int distance, bool canWarpable)
	{
		// _dir is only changed when the fly state accepts the flight.
		if (_flyState == null || !_flyState.initFlyUp(ownerPos, idx, dir, distance, canWarpable))
		{
			return false;
		}

		_dir = dir;
		return true;
	}

	/// <summary>
	/// 下方向への飛翔準備
	/// </summary>
	bool initFlyDown(IntVector3 idx, IntVector3 dir)
	{
		// Downward flights start from the current root position.
		if (_flyState == null || !_flyState.initFlyDown(pos, idx, dir))
		{
			return false;
		}

		_dir = dir;
		return true;
	}

	/// <summary>
	/// 揺れ開始
	/// </summary>
	void startShake(float time, string shakeStateName, FsmSystem fsm)
	{
		// Both times start equal so executeShake's progress begins at 0.
		_shakeTime = time;
		_shakeMaxTime = time;
		fsm.setState(shakeStateName);
	}

	/// <summary>
	/// 停止要求
	/// </summary>
	void requestStop(bool needStopImmediate)
	{
		// The stop target is the index at the time of the request.
		_stopRequestType = needStopImmediate ? STOP_REQUEST_TYPE.STOP_IMMEDIATE : STOP_REQUEST_TYPE.STOP_AT_CENTER;
		_stopRequestIdx = _idx;
	}

	/// <summary>
	/// ボムが進入できる位置かどうか
	/// </summary>
	bool isAllowEntryBomb(IntVector3 entryIdx, MapDef.DIR dir)
	{
		// Without a map, a gimmick controller or a cell, entry is refused.
		if (_map == null || _instant == null)
		{
			return false;
		}

		Map.MapElement mapElem = _map.getMapElement(entryIdx);
		if (mapElem == null)
		{
			return false;
		}

		Bit32 instantBits = mapElem.instantBits;
		// Each set bit names a gimmick index; any keep-out area among them that refuses the bomb
		// from this direction blocks entry.
		for (int i = 0; i < 32; ++i)
		{
			if (!instantBits.isUp(i))
			{
				continue;
			}

			KeepOutArea keepOutArea = _instant.getInstant<KeepOutArea>(i);
			if (keepOutArea == null)
			{
				continue;
			}

			if (keepOutArea.isAllowEntryBomb(entryIdx, dir))
			{
				continue;
			}

			return false;
		}

		return true;
	}

	/// <summary>
	/// Obstacles for a normal step-down check: blocks, the checked players, enemies and bombs.
	/// </summary>
	private static readonly Bit32 EXIST_CHECK_TARGETS_IN_SLIDE = new Bit32( new int[]{
		(int)Map.MapElement.OBJ_TYPE.BLOCK,
		(int)Map.MapElement.OBJ_TYPE.PLAYER,
		(int)Map.MapElement.OBJ_TYPE.ENEMIES,
		(int)Map.MapElement.OBJ_TYPE.BOMB } );

	/// <summary>
	/// A phantom respects only blocks when stepping down.
	/// </summary>
	private static readonly Bit32 EXIST_CHECK_TARGETS_IN_SLIDE_WHEN_PHANTOM = new Bit32( new int[]{
		(int)Map.MapElement.OBJ_TYPE.BLOCK } );

	/// <summary>
	/// An adjacent block or bomb ends the magnet search in that direction.
	/// </summary>
	private static readonly Bit32 EXIST_CHECK_TARGETS_IN_INIT_MAGNET_EFFECT = new Bit32( new int[]{
		(int)Map.MapElement.OBJ_TYPE.BLOCK,
		(int)Map.MapElement.OBJ_TYPE.BOMB } );

	private static readonly Bit32 EXIST_CHECK_PLAYERS_IN_SLIDE = BattleDef.ALL_PLAYER_BITS32;

	/// <summary>
	/// Priorities under which a phantom may be moved; any other priority makes slide and
	/// requestStopToAttract set it off. Aliases LIFT, ATTRACT and SLIP share the bits of PUNCH and
	/// KICK.
	/// </summary>
	private static readonly Bit32 PHANTOM_PERMIT_ACT_PRIORITY = new Bit32( new int[]{
		(int)ACT_PRIORITY.SLIDE,
		(int)ACT_PRIORITY.PUNCH,
		(int)ACT_PRIORITY.LIFT,
		(int)ACT_PRIORITY.KICK,
		(int)ACT_PRIORITY.SLIDE_FROM_PLAYER
		} );

	private struct ANIM
	{
		/// <summary>
		/// Animator parameter hashes are computed once and shared by all bombs.
		/// </summary>
		public static readonly int BOOL_LIFT = Animator.StringToHash("lift");
		public static readonly int BOOL_IS_COUNT_DOWN = Animator.StringToHash("isCountDown");
		public static readonly int TRIG_ELASTICITY_BOUNCE = Animator.StringToHash("elasticityBounce");
		public static readonly int TRIG_ELASTICITY_WALL_BOUNCE = Animator.StringToHash("elasticityWallBounce");
		public static readonly int BOOL_IS_SENSING = Animator.StringToHash("isSensing");
	}


	/// <summary>
	/// The names match the registration in init, and the index constants must match positions in
	/// that array.
	/// </summary>
	private struct STATE
	{
		public const string HIDE = "hide";
		public const string EXPLOSION = "explosion";
		public const string UNEXPLODED = "unexploded";
		public const string NOISE_VANISH = "noiseVanish";
		public const string PLACED = "placed";
		public const string LIFT = "lift";
		public const string SLIDE_DETERMINATE = "slideDeterminate";
		public const string SLIDE = "slide";
		public const string SHAKE = "shake";
		public const string SHAKE_WHEN_FAILED_PUNCH = "shakeWhenFailedPunch";
		public const string SHAKE_WHEN_FAILED_ATTRACT = "shakeWhenFailedAttract";
		/// <summary>
		/// The state name is spelled entruct, and entryEntrust and execPostFall use the same
		/// literal.
		/// </summary>
		public const string ENTRUST = "entruct";

		public const int HIDE_INDEX = 0;
		public const int EXPLOSION_INDEX = 1;
		public const int UNEXPLODED_INDEX = 2;
		public const int NOISE_VANISH_INDEX = 3;
		public const int PLACED_INDEX = 4;
		public const int SLIDE_DETERMINATE_INDEX = 6;
		public const int SLIDE_INDEX = 7;
	}

	/// <summary>
	/// NONE, stop when the next centre is reached, or stop right away at the index recorded by
	/// requestStop.
	/// </summary>
	private enum STOP_REQUEST_TYPE
	{
		NONE = 0,
		STOP_AT_CENTER,
		STOP_IMMEDIATE,
	}

	/// <summary>
	/// Sound labels passed to SoundManager through playSe.
	/// </summary>
	private struct SE
	{
		public const string PUT_EXIST_FUSE			= "SE_btl_cmn_04";
		public const string PUT_NOT_EXIST_FUSE		= "SE_btl_cmn_04_1";
		public const string EXPLOSION_SMALL			= "SE_btl_cmn_03_1";
		public const string EXPLOSION_MIDDLE		= "SE_btl_cmn_03_2";
		public const string EXPLOSION_LARGE			= "SE_btl_cmn_03_3";
		public const string EXPLOSION_PENETRATION	= "SE_btl_cmn_03_4";
		public const string STOP					= "SE_btl_cmn_12";
		public const string FALL					= "SE_btl_cmn_13";
		public const string LANDING					= "SE_btl_cmn_14";
		public const string LANDING_GOLEM			= "SE_bss_glm_bomb_00";
		public const string BOUNCE					= "SE_btl_cmn_15";
		public const string ELASTICITY_REBOUND_WALL = "SE_btl_cmn_30";
		public const string ELASTICITY_BOUNCE		= "SE_btl_cmn_31";
		public const string UNEXPLODED				= "SE_btl_cmn_32";
		public const string NOISE_VANISH			= "SE_bss_phn_bomb_00";
		public const string MAGNET_START			= "SE_bss_mgn_bomb_00";
	}

	/// <summary>
	/// キックされた情報
	/// </summary>
	private struct KickedInfo
	{
		public bool isKicked;
		public int kickedPlayerIndex;

		/// <summary>
		/// create exists because a default KickedInfo would hold player index 0; reset sets
		/// INVALID_ID instead.
		/// </summary>
		public static KickedInfo create()
		{
			KickedInfo info = new KickedInfo();
			info.reset();
			return info;
		}

		public void reset()
		{
			isKicked = false;
			kickedPlayerIndex = INVALID_ID;
		}
	}

	/// <summary>
	/// 無効化ステート
	/// </summary>
	private static readonly int[] DISABLE_ACT_STATES = new int[]
	{
		STATE.EXPLOSION_INDEX,
		STATE.UNEXPLODED_INDEX,
		STATE.NOISE_VANISH_INDEX
	};

	FsmSystem _fsm = new FsmSystem();
	TYPE _type = TYPE.INVALID;
	/// <summary>
	/// _dispType can differ from _type, as with a disguised phantom; it chooses the placement sound
	/// and whether a phantom behaves elastically.
	/// </summary>
	TYPE _dispType = TYPE.INVALID;
	int _id = INVALID_ID;
	int _ownerId = INVALID_ID;
	GameObject _rootGo;
	Effect _unexplodedEffect;
	BombModel _model;
	UniqueEffect _uniEff;
	IntVector3 _idx;
	Vector3 _moveDir = Vector3.zero;
	int _slideRequestDistance = INVALID_SLIDE_REQUEST_DISTANCE;
	ACT_PRIORITY _actPriority;
	Player.SKILL_TYPE _ownerSkillType;
	/// <summary>
	/// Remaining fuse in seconds; it may go negative while the bomb waits for a block beneath it.
	/// </summary>
	float _time;
	/// <summary>
	/// Fuse given at activation, restored on lift and throw.
	/// </summary>
	float _thrownTime;
	int _firepower;
	/// <summary>
	/// _isCountDown is the state-driven switch set by pauseTimer, while _isStopCountDown is the
	/// external stop from stopCountDown; update needs the first on and the second off.
	/// </summary>
	bool _isCountDown;
	bool _isStopCountDown;
	Player _targetPlayer;
	Enemy _targetEnemy;
	IntVector3 _dir; // ロープで跳ねる方向
	IntVector3 _moveToIdx; // 移動先のインデックス
	bool _isSlide; // キックされてたらtrue
	/// <summary>
	/// Cells entered in the current slide.
	/// </summary>
	int _slideCnt;
	float _slideSpeed;
	bool _isElasticity;
	/// <summary>
	/// Remaining random extra bounces of an elastic bomb.
	/// </summary>
	int _addBounceCount;

	Map _map;
	BombController _bombCtrl;
	PlayerController _player;
	EnemyController _enemy;
	FireController _fire;
	InstantController _instant;
	BattleCameraController _battleCamera;
	IInvoker _invoker;

	bool _fallRequestFlg;
	IntVector3 _fallStartIdx = MapDef.INVALID_INDEX;
	float _shakeTime;
	float _shakeMaxTime;
	/// <summary>
	/// Fallback shake parameters, replaced in init when a battle definition exists.
	/// </summary>
	Shake _shake = new Shake(0.1f, 9f, 1f);
	KickedInfo _kickedInfo = KickedInfo.create();
	bool _isClassic;		// 旧仕様かどうか
	AbstractFlyState _flyState;
	FallState _fallState;
	/// <summary>
	/// Bounces since the bomb last entered PLACED, compared against permitBounceCount.
	/// </summary>
	int _bounceCnt;

	STOP_REQUEST_TYPE _stopRequestType;
	IntVector3 _stopRequestIdx = MapDef.INVALID_INDEX;
	bool _isSetupBossRobotBattle;

	/// <summary>
	/// _attracted marks a slide that came from an attraction, and _slipped a bomb gliding on a slip
	/// block.
	/// </summary>
	bool _attracted;
	bool _slipped;
	/// <summary>
	/// Players treated as obstacles during the current slide.
	/// </summary>
	Bit32 _slideExistCheckPlayers = new Bit32();

	/// <summary>
	/// Wait timer shared by the explosion, unexploded and noise-vanish states.
	/// </summary>
	float _tmpTimer;
	/// <summary>
	/// Empty, fly or entruct; read and cleared by execPostFall.
	/// </summary>
	string _preFallState = string.Empty;
	bool _isFalledWhenAfterEntrust;
	/// <summary>
	/// Set when fire triggered this bomb, so its explosion continues an existing chain.
	/// </summary>
	bool _isCausingExplosion;

	/// <summary>
	/// Players on the bomb's cell since placement; the set only shrinks between placements and
	/// feeds the phantom rule.
	/// </summary>
	Bit32 _inTheSamePlacePlayers = new Bit32();
	RenbakuCounter _renbakuCounter;

	/// <summary>
	/// 方向ウエイト情報
	/// </summary>
	private struct DirWeight
	{
		public DirWeight(IntVector3 dir, float weight)
		{
			this.dir = dir;
			this.weight = weight;
		}

		public IntVector3 dir;
		public float weight;
	}

	private abstract class AbstractActPriorityCompProc
	{
		public abstract bool isExecutable(ACT_PRIORITY actPriority, Bomb bomb, IntVector3 vec);
	}

	private class ActPriorityCompProcGreater : AbstractActPriorityCompProc
	{
		public override bool isExecutable(ACT_PRIORITY actPriority, Bomb bomb, IntVector3 vec)
		{
			// Strict: only a higher priority overrides the current one.
			return (int)actPriority > (int)bomb._actPriority;
		}
	}

	private class ActPriorityCompProcGreaterEqual : AbstractActPriorityCompProc
	{
		public override bool isExecutable(ACT_PRIORITY actPriority, Bomb bomb, IntVector3 vec)
		{
			// An equal priority may override as well.
			return (int)actPriority >= (int)bomb._actPriority;
		}
	}

	private class ActPriorityCompProcSlideOverrideGreaterEqual : AbstractActPriorityCompProc
	{
		public override bool isExecutable(ACT_PRIORITY actPriority, Bomb bomb, IntVector3 vec)
		{
			// An equal priority is accepted only while sliding (state 7) and from exactly the
			// opposite direction. Example: a bomb block-slid toward +x accepts another SLIDE
			// request with vec (-1,0,0).
			if ((int)actPriority > (int)bomb._actPriority)
			{
				return true;
			}

			// スライド中に逆方向から同じ優先度のアクションを受け付ける
			return actPriority == bomb._actPriority && bomb._fsm.isState(7) && vec == -bomb.dir;
		}
	}

	/// <summary>
	/// 方向ウエイト情報の一時配列
	/// メモリ確保を減らすために、この変数を使い回す
	/// </summary>
	private static DirWeight[] _tmpWeightDirs = null;

	/// <summary>
	/// 爆発の解析結果にアクセスするための一時保存変数
	/// </summary>
	private static FireController.ExplosionResult[] _tmpExplosionResults = null;

	/// <summary>
	/// Four search directions for updateMagnetEffect, shared by all bombs.
	/// </summary>
	private static IntVector3[] _tmpVecs = null;

	/// <summary>
	/// Indexed by ACT_PRIORITY value: NONE, SLIDE, PUNCH, KICK and STOP_TO_ATTRACT use strict
	/// comparison (SLIDE with its reverse-direction exception), while SLIDE_FROM_PLAYER and
	/// ATTRACT_FROM_PLAYER accept an equal priority.
	/// </summary>
	private static readonly AbstractActPriorityCompProc[] ACT_PRIORITY_COMP_PROCS = new AbstractActPriorityCompProc[]
	{
		new ActPriorityCompProcGreater(),
		new ActPriorityCompProcSlideOverrideGreaterEqual(),
		new ActPriorityCompProcGreater(),
		new ActPriorityCompProcGreater(),
		new ActPriorityCompProcGreater(),
		new ActPriorityCompProcGreaterEqual(),
		new ActPriorityCompProcGreaterEqual(),
	};
}
