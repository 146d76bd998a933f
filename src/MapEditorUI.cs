/*
 * Runs the map editor's UI panel. It builds the unit, block, gimmick, statue and conveyor pallets,
 * renders 3D thumbnails for them into one shared atlas, and translates between PALLET_ID values
 * and resource-type strings through static tables. Button, toggle and dropdown callbacks forward
 * user choices to MapEditorScene and EditorMapController. Map and resource file paths come from
 * environment variables rather than file dialogs. An inspector panel is refreshed from the current
 * selection through tables of predicate/updater delegate pairs whose results are combined in a bit
 * mask. initUI must run before the other members, because it builds the inspector's menu index
 * table and loads the statue prefabs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public partial class MapEditorUI : MonoBehaviour {
	private const string PATH_HEADER = "Assets/";

	private const string MAP_DATA_PATH = "Assets/ExternalResources/Datas/Map";
	private const string MAP_DATA_EXT = "asset";

	private const string MAP_RESOURCE_DATA_PATH = "Assets/ExternalResources/Datas/Map";
	private const string MAP_RESOURCE_DATA_EXT = "asset";

	/// <summary>
	/// Passed as the second argument to _thumbnail3d.init in createPallet, together with
	/// THUMBNAIL_SIZE and the texture camera.
	/// </summary>
	private const float THUMBNAIL_3D_SIZE = 2.0f;
	
	// 128x128で描画すると、バイリニアフィルタのせいで、端の数px分半透明になるので、256x256で描画して255x255を切り出す
	private const int THUMBNAIL_SIZE = 256;

	// プレビュー画像の角度
	private const float THUMBNAIL_OBJ_ROTATION = -20.0f;

	/// <summary>
	/// Display names given to the unit pallet entries in createUnitPallet. Unit entries have no
	/// thumbnail, so the name is the only thing that identifies them on screen.
	/// </summary>
	private const string PLAYER_PALLET_NAME		= "プレイヤー";
	private const string ENEMY_PALLET_NAME		= "エネミー";
	private const string BOSS_PALLET_NAME		= "ボス";
	private const string GOAL_PALLET_NAME		= "ゴール";
	private const string AREA_PALLET_NAME		= "エリア";
	private const string CAM_TARGET_PALLET_NAME = "カメラ対象";
	private const string ESCORT_TARGET_NAME		= "護衛対象";
	private const string ITEM_BOX_NAME			= "アイテムボックス";

	/// <summary>
	/// Names for the two random-block entries that createBlockPallet appends after the regular
	/// blocks. The regular entries use their resource-type string as their name instead.
	/// </summary>
	private const string RANDOM_1_0_BLOCK_PALLET_NAME		= "ランダム1.0ブロック";
	private const string RANDOM_0_5_BLOCK_PALLET_NAME		= "ランダム0.5ブロック";

	/************
	 * 一覧
	 ***********/
	//置けるものs
	public static readonly PALLET_ID[] ATTACHABLE_PALLET_TABLE = new PALLET_ID[] {
		PALLET_ID.HARD_A_0_5,
		PALLET_ID.HARD_A_1,
		PALLET_ID.HARD_B_0_5,
		PALLET_ID.HARD_B_1,
		PALLET_ID.HARD_C_0_5,
		PALLET_ID.HARD_C_1,
		PALLET_ID.FLOATING_A_0_5	,
		PALLET_ID.FLOATING_A_1	,
	};


	//ブロック
	private static readonly PALLET_ID[] BLOCK_PALLET_TABLE = new PALLET_ID[] {
		PALLET_ID.END_0_5,
		PALLET_ID.END_1,
		PALLET_ID.HARD_A_0_5,
		PALLET_ID.HARD_A_1,
		PALLET_ID.HARD_B_0_5,
		PALLET_ID.HARD_B_1,
		PALLET_ID.HARD_C_0_5,
		PALLET_ID.HARD_C_1,
		PALLET_ID.PILLAR_A_0_5,
		PALLET_ID.PILLAR_A_1,
		PALLET_ID.SOFT_FLOOR_A_0_5,
		PALLET_ID.SOFT_FLOOR_A_1,
		PALLET_ID.SOFT_BLOCK_A_0_5,
		PALLET_ID.SOFT_BLOCK_A_1,
		PALLET_ID.FLOATING_A_0_5	,
		PALLET_ID.FLOATING_A_1	,
	};
	//ブロック
	private static readonly PALLET_ID[] RANDOM_BLOCK_PALLET_TABLE = new PALLET_ID[] {
		PALLET_ID.RANDOM_SOFT_BLOCK_0_5,
		PALLET_ID.RANDOM_SOFT_BLOCK_1,
	};



	//ユニット
	private static readonly PALLET_ID[] UNIT_PALLET_TABLE = new PALLET_ID[] {
		PALLET_ID.PLAYER,
		PALLET_ID.ENEMY,
		PALLET_ID.BOSS,
		PALLET_ID.GOAL,
		PALLET_ID.AREA,
		PALLET_ID.CAM_TARGET,
		PALLET_ID.ESCORT_TARGET,
		PALLET_ID.ITEM_BOX,

	};

	//ギミック
	private static readonly PALLET_ID[] BLOCK_GIMMICK_PALLET_TABLE = new PALLET_ID[] {
		PALLET_ID.SLOPE,
		PALLET_ID.MAGNET,
		PALLET_ID.SHAFT_BLOCK_HORIZONTAL_A,
		PALLET_ID.SHAFT_BLOCK_VERTICAL_A,
		PALLET_ID.SHAFT_BLOCK_HORIZONTAL_B,
		PALLET_ID.SHAFT_BLOCK_VERTICAL_B,
		PALLET_ID.SHAFT_BLOCK_HORIZONTAL_C,
		PALLET_ID.SHAFT_BLOCK_VERTICAL_C,
	};
	/// <summary>
	/// Pallet IDs placed on top of an existing block. createGimmickPallet resolves each one through
	/// PALLET_ID_TO_ATTACH_TYPE_TABLE, and any ID without a pair of attach names there is skipped.
	/// </summary>
	private static readonly PALLET_ID[] ATTACH_GIMMICK_PALLET_TABLE = new PALLET_ID[] {
		PALLET_ID.TRAMPOLINE_A,
		PALLET_ID.ENEMY_GATE_A,
		PALLET_ID.OPEN_GOAL_SWITCH,
		PALLET_ID.SHAFT_SWITCH_A,
		PALLET_ID.SHAFT_SWITCH_B,
		PALLET_ID.SHAFT_SWITCH_C,
		PALLET_ID.SLIPPERY,

	};

	//コンベア
	private static readonly PALLET_ID[] CONVEYOR_GIMMICK_PALLET_TABLE = new PALLET_ID[] {
		PALLET_ID.BELT_CONVEYOR_BEGIN_A,
		PALLET_ID.BELT_CONVEYOR_A,
		PALLET_ID.BELT_CONVEYOR_END_A,
		PALLET_ID.BELT_CONVEYOR_CORNER_L_A,
		PALLET_ID.BELT_CONVEYOR_CORNER_R_A,
		PALLET_ID.BELT_CONVEYOR_BEGIN_B,
		PALLET_ID.BELT_CONVEYOR_B,
		PALLET_ID.BELT_CONVEYOR_END_B,
		PALLET_ID.BELT_CONVEYOR_CORNER_L_B,
		PALLET_ID.BELT_CONVEYOR_CORNER_R_B,
		PALLET_ID.BELT_CONVEYOR_BEGIN_C,
		PALLET_ID.BELT_CONVEYOR_C,
		PALLET_ID.BELT_CONVEYOR_END_C,
		PALLET_ID.BELT_CONVEYOR_CORNER_L_C,
		PALLET_ID.BELT_CONVEYOR_CORNER_R_C,
	};


	//ギミック
	private static readonly PALLET_ID[] STATUE_PALLET_TABLE = new PALLET_ID[] {
		PALLET_ID.STATUE_0,
		PALLET_ID.STATUE_1,
		PALLET_ID.STATUE_2,
		PALLET_ID.STATUE_3,
	};



	// パレットありブロックリソースタイプとパレットIDの比較テーブル
	private static readonly Hashtable RESOURCE_TYPE_TO_PALLET_ID_TABLE = new Hashtable() {
		{"END_0_5", PALLET_ID.END_0_5},
		{"END_1", PALLET_ID.END_1},
		{"HARD_A_0_5", PALLET_ID.HARD_A_0_5},
		{"HARD_A_1", PALLET_ID.HARD_A_1},
		{"HARD_B_0_5", PALLET_ID.HARD_B_0_5},
		{"HARD_B_1", PALLET_ID.HARD_B_1},
		{"HARD_C_0_5", PALLET_ID.HARD_C_0_5},
		{"HARD_C_1", PALLET_ID.HARD_C_1},
		{"PILLAR_A_0_5", PALLET_ID.PILLAR_A_0_5},
		{"PILLAR_A_1", PALLET_ID.PILLAR_A_1},
		{"SOFT_FLOOR_0_5", PALLET_ID.SOFT_FLOOR_A_0_5},
		{"SOFT_FLOOR_1", PALLET_ID.SOFT_FLOOR_A_1},
		{"SOFT_BLOCK_0_5", PALLET_ID.SOFT_BLOCK_A_0_5},
		{"SOFT_BLOCK_1", PALLET_ID.SOFT_BLOCK_A_1},
		{"FLOATING_A_0_5", PALLET_ID.FLOATING_A_0_5},
		{"FLOATING_A_1", PALLET_ID.FLOATING_A_1},
		{"SLOPE", PALLET_ID.SLOPE},
		{"MAGNET", PALLET_ID.MAGNET},
		{"SHAFT_BLOCK_HORIZONTAL_A", PALLET_ID.SHAFT_BLOCK_HORIZONTAL_A},
		{"SHAFT_BLOCK_VERTICAL_A", PALLET_ID.SHAFT_BLOCK_VERTICAL_A},
		{"SHAFT_BLOCK_HORIZONTAL_B", PALLET_ID.SHAFT_BLOCK_HORIZONTAL_B},
		{"SHAFT_BLOCK_VERTICAL_B", PALLET_ID.SHAFT_BLOCK_VERTICAL_B},
		{"SHAFT_BLOCK_HORIZONTAL_C", PALLET_ID.SHAFT_BLOCK_HORIZONTAL_C},
		{"SHAFT_BLOCK_VERTICAL_C", PALLET_ID.SHAFT_BLOCK_VERTICAL_C},
		{"MOVE_FLOOR", PALLET_ID.MOVE_FLOOR},
		{"BELT_CONVEYOR_BEGIN_A", PALLET_ID.BELT_CONVEYOR_BEGIN_A},
		{"BELT_CONVEYOR_A", PALLET_ID.BELT_CONVEYOR_A},
		{"BELT_CONVEYOR_END_A", PALLET_ID.BELT_CONVEYOR_END_A},
		{"BELT_CONVEYOR_CORNER_L_A", PALLET_ID.BELT_CONVEYOR_CORNER_L_A},
		{"BELT_CONVEYOR_CORNER_R_A", PALLET_ID.BELT_CONVEYOR_CORNER_R_A},
		{"BELT_CONVEYOR_BEGIN_B", PALLET_ID.BELT_CONVEYOR_BEGIN_B},
		{"BELT_CONVEYOR_B", PALLET_ID.BELT_CONVEYOR_B},
		{"BELT_CONVEYOR_END_B", PALLET_ID.BELT_CONVEYOR_END_B},
		{"BELT_CONVEYOR_CORNER_L_B", PALLET_ID.BELT_CONVEYOR_CORNER_L_B},
		{"BELT_CONVEYOR_CORNER_R_B", PALLET_ID.BELT_CONVEYOR_CORNER_R_B},
		{"BELT_CONVEYOR_BEGIN_C", PALLET_ID.BELT_CONVEYOR_BEGIN_C},
		{"BELT_CONVEYOR_C", PALLET_ID.BELT_CONVEYOR_C},
		{"BELT_CONVEYOR_END_C", PALLET_ID.BELT_CONVEYOR_END_C},
		{"BELT_CONVEYOR_CORNER_L_C", PALLET_ID.BELT_CONVEYOR_CORNER_L_C},
		{"BELT_CONVEYOR_CORNER_R_C", PALLET_ID.BELT_CONVEYOR_CORNER_R_C},
		{"STATUE_SLOT_0", PALLET_ID.STATUE_0},
		{"STATUE_SLOT_1", PALLET_ID.STATUE_1},
		{"STATUE_SLOT_2", PALLET_ID.STATUE_2},
		{"STATUE_SLOT_3", PALLET_ID.STATUE_3},
	};
	
	/// <summary>
	/// Not an exact inverse of RESOURCE_TYPE_TO_PALLET_ID_TABLE. Both RANDOM_SOFT_BLOCK ids map to
	/// the plain soft-block strings, so a random block draws the soft-block resource, while
	/// "SOFT_BLOCK_1" read back gives SOFT_BLOCK_A_1 and never the random id. MOVE_FLOOR has an
	/// entry here, and the unit ids have none, so palletIdToResourceType returns empty for them.
	/// </summary>
	private static readonly Hashtable PALLET_ID_TO_RESOURCE_TYPE_TABLE = new Hashtable() {
		{PALLET_ID.END_0_5, "END_0_5"},
		{PALLET_ID.END_1, "END_1"},
		{PALLET_ID.HARD_A_0_5, "HARD_A_0_5"},
		{PALLET_ID.HARD_A_1, "HARD_A_1"},
		{PALLET_ID.HARD_B_0_5, "HARD_B_0_5"},
		{PALLET_ID.HARD_B_1, "HARD_B_1"},
		{PALLET_ID.HARD_C_0_5, "HARD_C_0_5"},
		{PALLET_ID.HARD_C_1, "HARD_C_1"},
		{PALLET_ID.PILLAR_A_0_5, "PILLAR_A_0_5"},
		{PALLET_ID.PILLAR_A_1, "PILLAR_A_1"},
		{PALLET_ID.SOFT_FLOOR_A_0_5, "SOFT_FLOOR_0_5"},
		{PALLET_ID.SOFT_FLOOR_A_1, "SOFT_FLOOR_1"},
		{PALLET_ID.SOFT_BLOCK_A_0_5, "SOFT_BLOCK_0_5"},
		{PALLET_ID.SOFT_BLOCK_A_1, "SOFT_BLOCK_1"},
		{PALLET_ID.FLOATING_A_0_5, "FLOATING_A_0_5"},
		{PALLET_ID.FLOATING_A_1, "FLOATING_A_1"},
		{PALLET_ID.SLOPE, "SLOPE"},
		{PALLET_ID.MAGNET, "MAGNET"},
		{PALLET_ID.SHAFT_BLOCK_HORIZONTAL_A, "SHAFT_BLOCK_HORIZONTAL_A"},
		{PALLET_ID.SHAFT_BLOCK_VERTICAL_A, "SHAFT_BLOCK_VERTICAL_A"},
		{PALLET_ID.SHAFT_BLOCK_HORIZONTAL_B, "SHAFT_BLOCK_HORIZONTAL_B"},
		{PALLET_ID.SHAFT_BLOCK_VERTICAL_B, "SHAFT_BLOCK_VERTICAL_B"},
		{PALLET_ID.SHAFT_BLOCK_HORIZONTAL_C, "SHAFT_BLOCK_HORIZONTAL_C"},
		{PALLET_ID.SHAFT_BLOCK_VERTICAL_C, "SHAFT_BLOCK_VERTICAL_C"},
		{PALLET_ID.RANDOM_SOFT_BLOCK_0_5, "SOFT_BLOCK_0_5"},
		{PALLET_ID.RANDOM_SOFT_BLOCK_1, "SOFT_BLOCK_1"},
		{PALLET_ID.MOVE_FLOOR, "MOVE_FLOOR"},
		{PALLET_ID.BELT_CONVEYOR_BEGIN_A, "BELT_CONVEYOR_BEGIN_A"},
		{PALLET_ID.BELT_CONVEYOR_A, "BELT_CONVEYOR_A"},
		{PALLET_ID.BELT_CONVEYOR_END_A, "BELT_CONVEYOR_END_A"},
		{PALLET_ID.BELT_CONVEYOR_CORNER_L_A, "BELT_CONVEYOR_CORNER_L_A"},
		{PALLET_ID.BELT_CONVEYOR_CORNER_R_A, "BELT_CONVEYOR_CORNER_R_A"},
		{PALLET_ID.BELT_CONVEYOR_BEGIN_B, "BELT_CONVEYOR_BEGIN_B"},
		{PALLET_ID.BELT_CONVEYOR_B, "BELT_CONVEYOR_B"},
		{PALLET_ID.BELT_CONVEYOR_END_B, "BELT_CONVEYOR_END_B"},
		{PALLET_ID.BELT_CONVEYOR_CORNER_L_B, "BELT_CONVEYOR_CORNER_L_B"},
		{PALLET_ID.BELT_CONVEYOR_CORNER_R_B, "BELT_CONVEYOR_CORNER_R_B"},
		{PALLET_ID.BELT_CONVEYOR_BEGIN_C, "BELT_CONVEYOR_BEGIN_C"},
		{PALLET_ID.BELT_CONVEYOR_C, "BELT_CONVEYOR_C"},
		{PALLET_ID.BELT_CONVEYOR_END_C, "BELT_CONVEYOR_END_C"},
		{PALLET_ID.BELT_CONVEYOR_CORNER_L_C, "BELT_CONVEYOR_CORNER_L_C"},
		{PALLET_ID.BELT_CONVEYOR_CORNER_R_C, "BELT_CONVEYOR_CORNER_R_C"},
		{PALLET_ID.STATUE_0, "STATUE_SLOT_0"},
		{PALLET_ID.STATUE_1, "STATUE_SLOT_1"},
		{PALLET_ID.STATUE_2, "STATUE_SLOT_2"},
		{PALLET_ID.STATUE_3, "STATUE_SLOT_3"},
	};

	// 通常ブロック -> ランダムブロック
	private static readonly Hashtable NORMAL_BLOCK_TO_RANDOM_BLOCK = new Hashtable() {
		{PALLET_ID.SOFT_BLOCK_A_0_5, PALLET_ID.RANDOM_SOFT_BLOCK_0_5},
		{PALLET_ID.SOFT_BLOCK_A_1, PALLET_ID.RANDOM_SOFT_BLOCK_1},
	};

	/// <summary>
	/// Many-to-one: the 0.5 and 1 size variants of each attach resource collapse to one pallet ID.
	/// For example, "ENEMY_GATE_A_0_5" and "ENEMY_GATE_A_1" both give ENEMY_GATE_A.
	/// </summary>
	public static readonly Hashtable ATTACH_TYPE_TO_PALLET_ID_TABLE = new Hashtable() {
		{"TRAMPOLINE_A_0_5", PALLET_ID.TRAMPOLINE_A},
		{"TRAMPOLINE_A_1", PALLET_ID.TRAMPOLINE_A},
		{"ENEMY_GATE_A_0_5", PALLET_ID.ENEMY_GATE_A},
		{"ENEMY_GATE_A_1", PALLET_ID.ENEMY_GATE_A},
		{"OPEN_GOAL_SWITCH_0_5", PALLET_ID.OPEN_GOAL_SWITCH},
		{"OPEN_GOAL_SWITCH_1", PALLET_ID.OPEN_GOAL_SWITCH},
		{"SHAFT_SWITCH_A_0_5", PALLET_ID.SHAFT_SWITCH_A},
		{"SHAFT_SWITCH_A_1", PALLET_ID.SHAFT_SWITCH_A},
		{"SHAFT_SWITCH_B_0_5", PALLET_ID.SHAFT_SWITCH_B},
		{"SHAFT_SWITCH_B_1", PALLET_ID.SHAFT_SWITCH_B},
		{"SHAFT_SWITCH_C_0_5", PALLET_ID.SHAFT_SWITCH_C},
		{"SHAFT_SWITCH_C_1", PALLET_ID.SHAFT_SWITCH_C},
		{"SLIPPERY_FLOOR_A_0_5", PALLET_ID.SLIPPERY},
		{"SLIPPERY_FLOOR_A_1", PALLET_ID.SLIPPERY},
	};

	/// <summary>
	/// Each value is a two-element array with the 0.5-size name at index 0 and the 1-size name at
	/// index 1. createGimmickPallet looks up the resources and the thumbnail with element 0 only,
	/// and passes the whole array to registerAttachBlockFunc.
	/// </summary>
	private static readonly Hashtable PALLET_ID_TO_ATTACH_TYPE_TABLE = new Hashtable() {
		{PALLET_ID.TRAMPOLINE_A,		new string[2] {"TRAMPOLINE_A_0_5",		"TRAMPOLINE_A_1"}},
		{PALLET_ID.ENEMY_GATE_A,		new string[2] {"ENEMY_GATE_A_0_5",		"ENEMY_GATE_A_1"}},
		{PALLET_ID.OPEN_GOAL_SWITCH,	new string[2] {"OPEN_GOAL_SWITCH_0_5",	"OPEN_GOAL_SWITCH_1"}},
		{PALLET_ID.SHAFT_SWITCH_A,		new string[2] {"SHAFT_SWITCH_A_0_5",	"SHAFT_SWITCH_A_1"}},
		{PALLET_ID.SHAFT_SWITCH_B,		new string[2] {"SHAFT_SWITCH_B_0_5",	"SHAFT_SWITCH_B_1"}},
		{PALLET_ID.SHAFT_SWITCH_C,		new string[2] {"SHAFT_SWITCH_C_0_5",	"SHAFT_SWITCH_C_1"}},
		{PALLET_ID.SLIPPERY,			new string[2] {"SLIPPERY_FLOOR_A_0_5",	"SLIPPERY_FLOOR_A_1"}},
	};

	/// <summary>
	/// These values travel as int through MapEditorPallet.PalletInfo.palletId and come back through
	/// the onClick callbacks. createUnitPallet hard-codes 0 through 7 for PLAYER through ITEM_BOX,
	/// so those eight must stay first and in this order. Inserting a member before them would shift
	/// every hard-coded unit id.
	/// </summary>
	public enum PALLET_ID {
		/// <summary>
		/// Marks "no brush": selectBrush(INVALID) clears the selection, and the lookup helpers
		/// return it when a key is unknown.
		/// </summary>
		INVALID = -1,

		// 特殊
		PLAYER,
		ENEMY,
		BOSS,
		GOAL,
		AREA,
		CAM_TARGET,
		ESCORT_TARGET,
		ITEM_BOX,

		// ブロック
		END_0_5,
		END_1,
		HARD_A_0_5,
		HARD_A_1,
		HARD_B_0_5,
		HARD_B_1,
		HARD_C_0_5,
		HARD_C_1,
		PILLAR_A_0_5,
		PILLAR_A_1,
		SOFT_FLOOR_A_0_5,
		SOFT_FLOOR_A_1,
		SOFT_BLOCK_A_0_5,
		SOFT_BLOCK_A_1,
		FLOATING_A_0_5,
		FLOATING_A_1,

		// ブロックの彫刻
		STATUE_0,
		STATUE_1,
		STATUE_2,
		STATUE_3,

		// 傾斜ブロック
		SLOPE,

		// 磁石
		MAGNET,

		// 板バネ
		TRAMPOLINE_A,

		// 敵配置
		ENEMY_GATE_A,

		// スイッチ
		OPEN_GOAL_SWITCH,
		SHAFT_SWITCH_A,

		// シャフトブロック
		SHAFT_BLOCK_HORIZONTAL_A,
		SHAFT_BLOCK_VERTICAL_A,
		
		// スイッチ
		SHAFT_SWITCH_B,

		// シャフトブロック
		SHAFT_BLOCK_HORIZONTAL_B,
		SHAFT_BLOCK_VERTICAL_B,

		// スイッチ
		SHAFT_SWITCH_C,

		// シャフトブロック
		SHAFT_BLOCK_HORIZONTAL_C,
		SHAFT_BLOCK_VERTICAL_C,

		// 滑る
		SLIPPERY,

		// 動く床
		MOVE_FLOOR,
		
		// 開始地点
		BELT_CONVEYOR_BEGIN_A,

		// コンベア
		BELT_CONVEYOR_A,

		// 終了地点
		BELT_CONVEYOR_END_A,

		// 左に曲がるコンベア
		BELT_CONVEYOR_CORNER_L_A,

		// 右に曲がるコンベア
		BELT_CONVEYOR_CORNER_R_A,

		// 開始地点
		BELT_CONVEYOR_BEGIN_B,

		// コンベア
		BELT_CONVEYOR_B,

		// 終了地点
		BELT_CONVEYOR_END_B,

		// 左に曲がるコンベア
		BELT_CONVEYOR_CORNER_L_B,

		// 右に曲がるコンベア
		BELT_CONVEYOR_CORNER_R_B,

		// 開始地点
		BELT_CONVEYOR_BEGIN_C,

		// コンベア
		BELT_CONVEYOR_C,

		// 終了地点
		BELT_CONVEYOR_END_C,

		// 左に曲がるコンベア
		BELT_CONVEYOR_CORNER_L_C,

		// 右に曲がるコンベア
		BELT_CONVEYOR_CORNER_R_C,

		// ランダムブロック
		RANDOM_SOFT_BLOCK_0_5,
		RANDOM_SOFT_BLOCK_1,

		/// <summary>
		/// Count of real ids, used in createPallet as the first argument of _thumbnail3d.init.
		/// Members added after MAX fall outside that count.
		/// </summary>
		MAX,
	};

	/// <summary>
	/// Must be assigned before any handler runs, since mapController and almost every callback read
	/// _scene.
	/// </summary>
	public MapEditorScene scene {
		get { return _scene; }
		set { _scene = value; }
	}
	/// <summary>
	/// Reads through _scene on every access, so with _scene unset this getter throws instead of
	/// returning null.
	/// </summary>
	public EditorMapController mapController {
		get { return _scene.mapController; }
	}

	// 表示ウィンドウのXサイズ
	public int xSize {
		// A missing field reads as 0. Text that isn't an integer also reads as 0, because
		// int.TryParse writes 0 to its out value on failure. Update feeds this value back into the
		// field every frame.
		get {
			if (_xSize == null) {
				return 0;
			}

			int xSize = 0;
			int.TryParse(_xSize.text, out xSize);
			return xSize;
		}
	}

	// 表示ウィンドウのZサイズ
	public int zSize {
		// Same parsing rules as xSize: a missing field or non-numeric text gives 0.
		get {
			if (_zSize == null) {
				return 0;
			}

			int zSize = 0;
			int.TryParse(_zSize.text, out zSize);
			return zSize;
		}
	}

	private Text resourceSelectorText { get { return _resourceSelectorText; } }
	private InputField assetBundleName { get { return _assetBundleName; } }
	private InputField mapItemDataId { get { return _mapItemDataId; } }
	private InputField revengeCartIndexY { get { return _revengeCartIndexY; } }
	private Toggle classicStageToggle { get { return _classicStageToggle; } }

	/// <summary>
	/// Three guards reduce every miss to INVALID: an absent key, a null value, and a value that
	/// isn't a PALLET_ID. Example: "SOFT_FLOOR_0_5" gives SOFT_FLOOR_A_0_5, while "PLAYER" gives
	/// INVALID because unit ids have no resource strings. A null argument reaches
	/// Hashtable.ContainsKey, which throws for null keys.
	/// </summary>
	public static PALLET_ID resourceTypeToPalletId( string resourceType )
	{
		if( !RESOURCE_TYPE_TO_PALLET_ID_TABLE.ContainsKey( resourceType ) ) {
			return PALLET_ID.INVALID;
		}

		object obj = RESOURCE_TYPE_TO_PALLET_ID_TABLE[resourceType];
		if( obj == null ) {
			return PALLET_ID.INVALID;
		}

		if( obj.GetType() != typeof(PALLET_ID) ) {
			return PALLET_ID.INVALID;
		}

		return  (PALLET_ID)obj;
	}

	/// <summary>
	/// Returns string.Empty rather than null on a miss, and callers test for that. Example:
	/// RANDOM_SOFT_BLOCK_1 gives "SOFT_BLOCK_1", and ENEMY gives "".
	/// </summary>
	public static string palletIdToResourceType( PALLET_ID palletId )
	{
		if( !PALLET_ID_TO_RESOURCE_TYPE_TABLE.ContainsKey( palletId ) ) {
			return string.Empty;
		}

		string s = PALLET_ID_TO_RESOURCE_TYPE_TABLE[palletId] as string;
		if( s == null ) {
			return string.Empty;
		}

		return  s;
	}

	/// <summary>
	/// Returns null for ids with no attach pair, such as SLOPE or any block id. createGimmickPallet
	/// skips those.
	/// </summary>
	public static string[] palletIdToAttachResourceType( PALLET_ID palletId )
	{
		if( !PALLET_ID_TO_ATTACH_TYPE_TABLE.ContainsKey( palletId ) ) {
			return null;
		}

		string[] s = PALLET_ID_TO_ATTACH_TYPE_TABLE[palletId] as string[];
		if( s == null ) {
			return null;
		}

		return  s;
	}

	/// <summary>
	/// Only SOFT_BLOCK_A_0_5 and SOFT_BLOCK_A_1 have random counterparts; every other id gives
	/// INVALID.
	/// </summary>
	public static PALLET_ID normalPalletToRandomPallet( PALLET_ID palletId )
	{
		if( !NORMAL_BLOCK_TO_RANDOM_BLOCK.ContainsKey( palletId ) ) {
			return PALLET_ID.INVALID;
		}

		object obj = NORMAL_BLOCK_TO_RANDOM_BLOCK[palletId];
		if( obj == null ) {
			return PALLET_ID.INVALID;
		}

		if( obj.GetType() != typeof(PALLET_ID) ) {
			return PALLET_ID.INVALID;
		}

		return  (PALLET_ID)obj;
	}


	/// <summary>
	/// Example: "SHAFT_SWITCH_B_1" gives SHAFT_SWITCH_B, and any 0.5/1 pair collapses to the same
	/// id. Unknown strings give INVALID.
	/// </summary>
	public static PALLET_ID attatchResourceTypeToPalletId( string resourceType )
	{
		if( !ATTACH_TYPE_TO_PALLET_ID_TABLE.ContainsKey( resourceType ) ) {
			return PALLET_ID.INVALID;
		}

		object obj = ATTACH_TYPE_TO_PALLET_ID_TABLE[resourceType];
		if( obj == null ) {
			return PALLET_ID.INVALID;
		}

		if( obj.GetType() != typeof(PALLET_ID) ) {
			return PALLET_ID.INVALID;
		}

		return  (PALLET_ID)obj;
	}

	/// <summary>
	/// Inspector.init builds the MENU_TYPE-to-slot table, so it must come before hideInspector and
	/// before any getMenu call. _statuePrefabs is filled in the same order as statueDatas, so index
	/// i of each describes the same statue. If the table or its data array is null, _statuePrefabs
	/// stays null and getStatuePrefab returns null for every index.
	/// </summary>
	public void initUI() {
		// インスペクタの初期化 (getMenu needs it)
		_inspectorMenu.init();
		hideInspector();

		// 彫刻のプレハブ、彫刻データと同じ並び
		if( _statueDataTable != null && _statueDataTable.statueDatas != null ) {
			StatueDataTable.StatueData[] datas = _statueDataTable.statueDatas;
			_statuePrefabs = new GameObject[ datas.Length ];
			for( int i=0; i<datas.Length; ++i ) {
				_statuePrefabs[ i ] = EditorMapController.loadPrefab( datas[ i ].prefabName );
			}
		}
		}

	/// <summary>
	/// The output path comes from the same environment setting as saving. If the setting is empty,
	/// nothing is written.
	/// </summary>
	public void onClickOutputShapeDataButton() {
		string path = string.Empty;
		if (!selectSaveMapData(out path)) {
			return;
		}

		mapController.outputShapeData(path);
	}

	/// <summary>
	/// selectLoadMapData stores the chosen path in _mapFilePath before loadMapData reads it. If the
	/// environment setting is unset or names a missing file, the handler returns before anything is
	/// loaded.
	/// </summary>
	public void onClickLoadButton() {
		if( !selectLoadMapData() ) {
			return;
		}
		MapData mapData = EditorMapController.loadMapData( _mapFilePath );

		// マップが使うリソース: the one named by the map, next to it, else the resource setting
		string resourcePath = findMapResourceFile( _mapFilePath, mapData.mapResourceFileName );
		// If neither the map's own resource name nor the resource setting yields a path, no
		// resource is registered and the selector label keeps its old text. Renderer data and the
		// map are still built after that.
		if( !string.IsNullOrEmpty( resourcePath ) || selectLoadResourceData( out resourcePath ) ) {
			mapController.registerResourcePath( resourcePath );
			resourceSelectorText.text = System.IO.Path.GetFileNameWithoutExtension( resourcePath );
		}
		// Builds the renderer data from the resource registered above, so it must follow
		// registerResourcePath.
		mapController.createRendererDatas( null, _scene.blockCommonDataTable );

		createMap( mapData );
		_scene.focusToCenter();
		}

	/// <summary>
	/// Records the path only after a successful save request, so later onClickOverWrite calls write
	/// to the same file.
	/// </summary>
	public void onClickSaveButton() {
		string path = string.Empty;
		if( !selectSaveMapData( out path ) ) {
			return;
		}

		mapController.save( path, assetBundleName.text, mapItemDataId.text );
		_mapFilePath = path;
		}


	/// <summary>
	/// Reuses the path from the last load or save. After onClickNewButton clears _mapFilePath, this
	/// falls through to the save path.
	/// </summary>
	public void onClickOverWrite() {
		// 開いているファイルが無ければ保存先を選ぶ
		if( string.IsNullOrEmpty( _mapFilePath ) ) {
			onClickSaveButton();
			return;
		}

		mapController.save( _mapFilePath, assetBundleName.text, mapItemDataId.text );
		}

	/// <summary>
	/// The floor is laid by initMap only after createMap has built the empty map. Clearing
	/// _mapFilePath keeps a later overwrite from replacing the previously opened file.
	/// </summary>
	public void onClickNewButton() {
		// 空のマップデータから作り、床を敷く
		createMap( EditorMapController.loadMapData( string.Empty ) );
		_scene.initMap();
		_mapFilePath = string.Empty;
		}

	/// <summary>
	/// Tears down map, pallets, thumbnails and renderer data in one pass. _mapFilePath is left as
	/// it was, so onClickOverWrite still targets the last file.
	/// </summary>
	public void onClickClearButton() {
		// マップの削除
		_scene.destroyMap();

		// ブロックパレットの削除
		_blockPallet.destroy();

		// ユニットパレットの削除
		_unitPallet.destroy();

		// ギミックパレットの削除
		_gimmickPallet.destroy();

		// 彫刻パレットの削除
		_statuePallet.destroy();

		// サムネイル3Dの削除
		_thumbnail3d.destroy();

		// 描画リソースマネージャの削除
		mapController.destroyRendererDatas();

		// 描画用カメラの無効化
		_textureCamera.enabled = false;

		// 消しゴムの解除
		resetEraserToggle(true);

	}

	/// <summary>
	/// Order matters here. The resource must be registered and the renderer data rebuilt before
	/// createPallet, because the pallet builders fetch prefabs and sizes through getMapResource.
	/// createPallet(null) passes no statue names, so every statue slot falls back to the first
	/// statue data.
	/// </summary>
	public void onClickResourceButton() {
		string path = string.Empty;
		if( !selectLoadResourceData( out path ) ) {
			return;
		}

		// リソースの登録と描画用データの作成
		mapController.registerResourcePath( path );
		mapController.createRendererDatas( null, _scene.blockCommonDataTable );
		resourceSelectorText.text = System.IO.Path.GetFileNameWithoutExtension( path );

		// パレットを作り直し、配置済みのマップにも反映
		createPallet( null );
		// Already placed objects are rebuilt only when a map has been created, so an empty editor
		// just gets new pallets.
		if( _isCreated ) {
			_scene.recreateMap();
		}
		}

	/// <summary>
	/// The scene applies the toggle state; setDispArea and setDispCamTarget below go the other way,
	/// from the scene to the toggle.
	/// </summary>
	public void onClickDispArea( Toggle toggle ) {
		_scene.setDispArea( toggle.isOn );
	}
	public void onClickDispCamTarget( Toggle toggle ) {
		_scene.setDispCamTarget( toggle.isOn );
	}

	/// <summary>
	/// Both guards return silently. mapController itself throws if _scene is unset (see its
	/// getter).
	/// </summary>
	public void onClickClassic( Toggle toggle ) {
		if( toggle == null ) { return; }
		if( mapController == null ) { return; }
		mapController.isClassic = toggle.isOn;
	}



	/// <summary>
	/// palletId is a PALLET_ID value sent as int by the pallet toggle. When the toggle of the
	/// current brush turns off, the brush is cleared and the method returns early, leaving the
	/// inspector and the eraser alone. resetEraserToggle turns the eraser off only when isOn is
	/// true.
	/// </summary>
	public void onClickBlock( bool isOn, int palletId ) {
		PALLET_ID id = (PALLET_ID)palletId;
		if( _scene.brushPalletId == id && !isOn ) {
			_scene.selectBrush( PALLET_ID.INVALID );
			return;
		}

		_scene.selectBrush( id );
		hideInspector();
		resetEraserToggle( isOn );
	}

	/// <summary>
	/// Same flow as onClickBlock but for attach gimmicks. It compares against brushPalletId and
	/// uses selectAttachBrush to set or clear it.
	/// </summary>
	public void onClickAttachBlock( bool isOn, int palletId ) {
		PALLET_ID id = (PALLET_ID)palletId;
		if( _scene.brushPalletId == id && !isOn ) {
			_scene.selectAttachBrush( PALLET_ID.INVALID );
			return;
		}

		_scene.selectAttachBrush( id );
		hideInspector();
		resetEraserToggle( isOn );
	}

	/// <summary>
	/// The scene is told about both on and off. Only switching on clears the five pallet toggle
	/// groups and hides the inspector, so the eraser and a pallet are never both highlighted.
	/// </summary>
	public void onClickEraser( Toggle toggle ) {
		_scene.selectCommonPallet( MapEditorScene.DEFAULT_PALLET_STATE_INDEX.ERASER, toggle.isOn );
		
		// 消しゴムがOFFになっている場合はパレットの選択更新をしない
		if (!toggle.isOn) {
			return;
		}

		// 他のパレットの選択状態を更新
		_unitToggleGroup.SetAllTogglesOff();
		_gimmickToggleGroup.SetAllTogglesOff();
		_palletToggleGroup.SetAllTogglesOff();
		_statueToggleGroup.SetAllTogglesOff();
		_conveyorToggleGroup.SetAllTogglesOff();

		hideInspector();
	}

	/// <summary>
	/// This and the seven handlers below pick the scene state with a fixed
	/// DEFAULT_PALLET_STATE_INDEX rather than with palletId. Their signature matches
	/// PalletInfo.onClick so that createUnitPallet can register them.
	/// </summary>
	public void onClickPlayer( bool isOn, int palletId ) {
		_scene.selectCommonPallet( MapEditorScene.DEFAULT_PALLET_STATE_INDEX.PLAYER, isOn );
		hideInspector();
		resetEraserToggle( isOn );
	}

	public void onClickEnemy( bool isOn, int palletId ) {
		_scene.selectCommonPallet( MapEditorScene.DEFAULT_PALLET_STATE_INDEX.ENEMY, isOn );
		hideInspector();
		resetEraserToggle( isOn );
	}

	public void onClickBoss( bool isOn, int palletId ) {
		_scene.selectCommonPallet( MapEditorScene.DEFAULT_PALLET_STATE_INDEX.BOSS, isOn );
		hideInspector();
		resetEraserToggle( isOn );
	}

	public void onClickGoal( bool isOn, int palletId ) {
		_scene.selectCommonPallet( MapEditorScene.DEFAULT_PALLET_STATE_INDEX.GOAL, isOn );
		hideInspector();
		resetEraserToggle( isOn );
	}

	public void onClickArea( bool isOn, int palletId ) {
		_scene.selectCommonPallet( MapEditorScene.DEFAULT_PALLET_STATE_INDEX.AREA, isOn );
		hideInspector();
		resetEraserToggle( isOn );
	}

	public void onClickCamTarget( bool isOn, int palletId ) {
		_scene.selectCommonPallet( MapEditorScene.DEFAULT_PALLET_STATE_INDEX.CAM_TARGET, isOn );
		hideInspector();
		resetEraserToggle( isOn );
	}

	public void onClickEscortTarget( bool isOn, int palletId ) {
		_scene.selectCommonPallet( MapEditorScene.DEFAULT_PALLET_STATE_INDEX.ESCORT_TARGET, isOn );
		hideInspector();
		resetEraserToggle( isOn );
	}

	public void onClickItemBox( bool isOn, int palletId ) {
		_scene.selectCommonPallet( MapEditorScene.DEFAULT_PALLET_STATE_INDEX.ITEM_BOX, isOn );
		hideInspector();
		resetEraserToggle( isOn );
	}

	/// <summary>
	/// The dropdown index is cast straight to ItemTypedef.TYPE, so the option order must match the
	/// enum. showInspectorItemSelector performs the reverse cast.
	/// </summary>
	public void onSelectItem() {
		Dropdown d = _inspectorMenu.getMenu<Dropdown>( Inspector.MENU_TYPE.ITEM_SELECTOR );
		if( d == null ) { return; }
		_scene.setItemType( (ItemTypedef.TYPE)d.value );
	}

	/// <summary>
	/// The enemy model is identified by the option's display text. showInspectorEnemySelector
	/// matches the same text to pick the index back.
	/// </summary>
	public void onSelectEnemy() {
		Dropdown d = _inspectorMenu.getMenu<Dropdown>( Inspector.MENU_TYPE.ENEMY_SELECTOR );
		if( d == null ) { return; }
		Dropdown.OptionData optionData = d.options[d.value];
		_scene.changeEnemyModel( optionData.text );
	}

	/// <summary>
	/// The interval is parsed from the option text: "2.5" becomes 2.5f. An option whose text isn't
	/// a number changes nothing.
	/// </summary>
	public void onSelectEnemyGateInterval() {
		Dropdown d = _inspectorMenu.getMenu<Dropdown>( Inspector.MENU_TYPE.ENEMY_GATE_INTERVAL );
		if( d == null ) { return; }
		Dropdown.OptionData optionData = d.options[d.value];
		float interval = 0.0f;
		if( !float.TryParse( optionData.text, out interval ) ) { return; }
		_scene.changeEnemyGateInterval( interval );
	}

	/// <summary>
	/// As with onSelectEnemy, the option text itself is the enemy name passed to the scene.
	/// </summary>
	public void onSelectEnemyGateEnemy() {
		Dropdown d = _inspectorMenu.getMenu<Dropdown>( Inspector.MENU_TYPE.ENEMY_GATE_KIND );
		if( d == null ) { return; }
		Dropdown.OptionData optionData = d.options[d.value];
		_scene.changeEnemyGateEnemy( optionData.text );
	}

	/// <summary>
	/// Index-to-enum cast; the option order must follow MOVE_FLOOR_ROUTE_DIR_TYPE, as in
	/// showInspectorMoveFloorRouteDirSelector.
	/// </summary>
	public void onSelectMoveFloorRouteDir() {
		Dropdown d = _inspectorMenu.getMenu<Dropdown>( Inspector.MENU_TYPE.MOVE_FLOOR_ROUTE_DIR_SELECTOR );
		if( d == null ) { return; }
		_scene.setMoveFloorRouteDir( (EditorMapController.MOVE_FLOOR_ROUTE_DIR_TYPE)d.value );
	}

	public void onSelectStatue( Dropdown dropdown ) {
		// The slot is found by matching the dropdown reference against _statueInfos. The dropdown
		// must be one of those selectors for index to point at a valid STATUE_PALLET_TABLE entry.
		int index = System.Array.FindIndex( _statueInfos, statueInfo => statueInfo.statueSelector == dropdown );

		// Placed blocks of this slot's resource type are removed first, because after the swap
		// that resource type refers to a different statue model.
		if( _isCreated ) {
			// 表示中の彫刻を削除
			PALLET_ID palletId = STATUE_PALLET_TABLE[index];
			string resourceType = palletIdToResourceType( palletId );
			mapController.removeByResourceType( resourceType );
		}

		// パレットの更新
		int dataIndex = dropdown.value;
		refleshStatuePallet( index, dataIndex );
	}

	/// <summary>
	/// Writes to the scene only when the field holds an integer. Partial input such as "-" is
	/// ignored.
	/// </summary>
	public void onChangeMoveFloorRouteMovement() {
		InputField f = _inspectorMenu.getMenu<InputField >( Inspector.MENU_TYPE.MOVE_FLOOR_ROUTE_MOVEMENT_INPUT );
		if( f == null ) { return; }
		int movement = 0;
		if( !int.TryParse( f.text, out movement ) ) {
			return; 
		}
		_scene.setMoveFloorRouteMovement( movement );
	}

	/// <summary>
	/// Only the field text changes here; nothing is sent to _scene directly. Example: text "3" with
	/// addValue -1 becomes "2". Non-integer text leaves the field as it is.
	/// </summary>
	public void onClickAddMoveFloorRouteMovement( int addValue ) {
		InputField f = _inspectorMenu.getMenu<InputField >( Inspector.MENU_TYPE.MOVE_FLOOR_ROUTE_MOVEMENT_INPUT );
		if( f == null ) { return; }
		int movement = 0;
		if( !int.TryParse( f.text, out movement ) ) {
			return; 
		}
		movement += addValue;
		f.text = movement.ToString();
	}

	public void onClickAddMoveFloorRouteIndex( int addValue ) {
		_scene.addMoveFloorRouteIndex( addValue );
	}

	public void onClickRemoveLastMoveFloorRoute() {
		_scene.removeLastMoveFloorRoute();
	}

	/// <summary>
	/// Empty or non-integer text leaves revengeCartIndexY unchanged rather than resetting it.
	/// </summary>
	public void onChangeRevengeCartIndexY( InputField field ) {
		if( mapController == null ) { return; }
		if( field == null ) { return; }

		string text = field.text;
		if( string.IsNullOrEmpty( text ) ) { return; }

		int indexY = 0;
		if( !int.TryParse( text, out indexY ) ) { return; }
		
		mapController.revengeCartIndexY = indexY;
	}

	/// <summary>
	/// Wrappers 01 through 05 pass slots 0 through 4, the same order as
	/// Inspector.CAM_TARGET_AREA_TBL, which showInspectorCamTargetArea walks with getArea(i).
	/// </summary>
	public void onSelectCamTargetArea01() {
		onSelectCamTargetArea( 0, Inspector.MENU_TYPE.CAM_TARGET_AREA_01 );
	}

	public void onSelectCamTargetArea02() {
		onSelectCamTargetArea( 1, Inspector.MENU_TYPE.CAM_TARGET_AREA_02 );
	}

	public void onSelectCamTargetArea03() {
		onSelectCamTargetArea( 2, Inspector.MENU_TYPE.CAM_TARGET_AREA_03 );
	}

	public void onSelectCamTargetArea04() {
		onSelectCamTargetArea( 3, Inspector.MENU_TYPE.CAM_TARGET_AREA_04 );
	}

	public void onSelectCamTargetArea05() {
		onSelectCamTargetArea( 4, Inspector.MENU_TYPE.CAM_TARGET_AREA_05 );
	}

	/// <summary>
	/// Index-to-enum cast, mirrored by showInspectorArea, which writes (int)area.type into this
	/// dropdown.
	/// </summary>
	public void onSelectAreaType() {
		Dropdown d = _inspectorMenu.getMenu<Dropdown>( Inspector.MENU_TYPE.AREA_TYPE );
		if( d == null ) { return; }
		_scene.setAreaType( (MapEditorArea.TYPE)d.value );
	}

	public void onClickRotation() {
		_scene.rotationMapObject();
		}

	/// <summary>
	/// The three toggles below are the inspector controls that showInspectorItemExclude,
	/// showInspectorDispScopeByRidden and showInspectorShaftBlock fill from the selected map
	/// object.
	/// </summary>
	public void onClickItemExclude( Toggle toggle ) {
		_scene.setItemExclude( toggle.isOn );
		}

	public void onClickDispScopeByRidden( Toggle toggle ) {
		_scene.setDispScopeByRidden( toggle.isOn );
		}
	
	public void onClickShaftExtend( Toggle toggle ) {
		_scene.setShaftExtend( toggle.isOn );
	}

	/// <summary>
	/// Both help handlers do nothing when no help panel is assigned.
	/// </summary>
	public void onClickHelp() {
		if( _helpMenu == null ) { return; }
		_helpMenu.SetActive( true );
	}

	public void onClickHelpClose() {
		if( _helpMenu == null ) { return; }
		_helpMenu.SetActive( false );
	}

	/// <summary>
	/// Slides the panel in when at least one inspector entry applies, and out otherwise. setSate
	/// ignores a request for the state it is already in.
	/// </summary>
	public void showInspector( MapEditorScene.SelectionInfo selection ) {
		if( refleshInspector( selection ) ) {
			_inspectorMenu.setSate( Inspector.STATE.IN );
		}else {
			_inspectorMenu.setSate( Inspector.STATE.OUT );
		}
	}
	/// <summary>
	/// Bits 0 to INSPECTOR_MAP_OBJ.Length-1 stand for the map-object entries; the INSPECTOR_OBJECT
	/// entries follow, so 13+2 = 15 bits are used. Every bit starts up and is dropped as soon as
	/// any selected item fails that entry's isShow, so an entry stays active only if it suits the
	/// whole selection. Values are then filled from the first selected item. With nothing selected,
	/// no bit is dropped and the method returns true.
	/// </summary>
	public bool refleshInspector( MapEditorScene.SelectionInfo selection ) {
		IntVector3[] mapObjIndices = selection.createMapObjIndices();
		AbstractMapEditorObject[] objs = selection.createObjectArray();
		Bit32 bit = new Bit32();

		// 全部対象外に設定しておく
		for( int i=0; i<INSPECTOR_MAP_OBJ.Length; i++ ) {
			bit.up( i );
		}
		// Object entries are offset by INSPECTOR_MAP_OBJ.Length. Example: with 13 map-object
		// entries, the area entry (object index 1) uses bit 14.
		for( int i=0; i<INSPECTOR_OBJECT.Length; i++ ) {
			bit.up( i + INSPECTOR_MAP_OBJ.Length );
		}


		// 範囲選択したマップオブジェクトを全て対象に検証
		if( 0 < mapObjIndices.Length ) {

			// Example: two blocks are selected, one with blockProperty bit 0 and one without.
			// ITEM_EXCLUDE is dropped, and ITEM_SELECTOR is dropped too unless the second block is
			// an ITEM_BOX. A position with no object gives a null info, and every map-object
			// isShow rejects null.
			for( int i=0; i<mapObjIndices.Length; i++ ) {
				IntVector3 pos = mapObjIndices[i];
				EditorMapController.AbstractMapObjectInfo mapObj = mapController.getMapObjectInfo( pos );
				for( int j=0; j<INSPECTOR_MAP_OBJ.Length; j++ ) {
					if( INSPECTOR_MAP_OBJ[j].isShow( mapObj ) ) continue;
					bit.drop( j );
				}
			}

			// Both object predicates return false for null, so any map-object selection drops
			// every object entry.
			for( int i=0; i<INSPECTOR_OBJECT.Length; i++ ) {
				if( INSPECTOR_OBJECT[i].isShow( null ) ) continue;
				bit.drop( i + INSPECTOR_MAP_OBJ.Length );
			}
		}

		// 範囲選択したオブジェクトを全て対象に検証
		if( 0 < objs.Length ) {
			// 全部ダメにする
			for( int i=0; i<INSPECTOR_MAP_OBJ.Length; i++ ) {
				// Every map-object predicate returns false for null, so selecting any object drops
				// all map-object bits. A mixed selection therefore leaves no entry active.
				if( INSPECTOR_MAP_OBJ[i].isShow( null ) ) continue;
				bit.drop( i );
			}

			for( int i=0; i<objs.Length; i++ ) {
				AbstractMapEditorObject obj = objs[i];
				for( int j=0; j<INSPECTOR_OBJECT.Length; j++ ) {
					if( INSPECTOR_OBJECT[j].isShow( obj ) ) continue;
					bit.drop( j + INSPECTOR_MAP_OBJ.Length );
				}
			}
		}


		// 単一選択したマップオブジェクトに合わせて表示更新
		EditorMapController.AbstractMapObjectInfo mapObjFirst = mapController.getMapObjectInfo( selection.mapObjFirst );
		// The updaters are called for every entry, including inactive ones, because an updater
		// hides its controls when enable is false. mapObjFirst is non-null here, which is what the
		// updaters rely on when they read it without a check.
		if( mapObjFirst != null ) {
			for( int i=0; i<INSPECTOR_MAP_OBJ.Length; i++ ) {
				bool active = bit.isUp( i );
				INSPECTOR_MAP_OBJ[i].show( _inspectorMenu, mapObjFirst, active );
			}
		}

		// 単一選択したオブジェクトに合わせて表示更新
		AbstractMapEditorObject objFirst = selection.objectFirst;
		// Same pattern for editor objects. Their active flags are read from the offset bits.
		if( objFirst != null ) {
			for( int i=0; i<INSPECTOR_OBJECT.Length; i++ ) {
				bool active = bit.isUp( i + INSPECTOR_MAP_OBJ.Length );
				INSPECTOR_OBJECT[i].show( _inspectorMenu, objFirst, active );
			}
		}

		
		// 一つでも当てはまっていたらtrue
		return bit.isUpAnyBit();
	}

	/// <summary>
	/// Deactivates every menu before sliding out, so the next showInspector starts from hidden
	/// controls.
	/// </summary>
	public void hideInspector() {
		_inspectorMenu.setActiveAll( false );
		_inspectorMenu.setSate( Inspector.STATE.OUT );
	}


	/// <summary>
	/// Sets the toggle value from code, while setDispAreaActive below only changes whether the user
	/// can click it.
	/// </summary>
	public void setDispArea( bool disp) {
		if( _dispArea == null ) { return; }
		_dispArea.isOn = disp;
	}

	public void setDispCamTarget( bool disp ) {
		if( _dispCamTarget == null ){ return; }
		_dispCamTarget.isOn = disp;
	}

	public void setDispAreaActive( bool enable) {
		if( _dispArea == null ) { return; }
		_dispArea.interactable = enable;
	}

	public void setDispCamTargetActive( bool enable ) {
		if( _dispCamTarget == null ){ return; }
		_dispCamTarget.interactable = enable;
	}

	/// <summary>
	/// Each guard returns before any trigger changes. All five triggers are reset before the
	/// requested one is set, so a trigger left pending from an earlier click cannot start a second
	/// transition. scrollViewName must match one of the five trigger names.
	/// </summary>
	public void changeScrollView( string scrollViewName ) {
		if( _scene == null ) { return; }
		if( _scrollViewsAnimator == null ) { return; }
		if( _blockPallet == null ) { return; }
		if( _unitPallet == null ) { return; }
		if( _gimmickPallet == null ) { return; }
		if( _statuePallet == null ) { return; }
		if( _conveyorToggleGroup == null ) { return; }

		_scrollViewsAnimator.ResetTrigger( "Block" );
		_scrollViewsAnimator.ResetTrigger( "Unit" );
		_scrollViewsAnimator.ResetTrigger( "Gimmick" );
		_scrollViewsAnimator.ResetTrigger( "Statue" );
		_scrollViewsAnimator.ResetTrigger( "Conveyor" );
		_scrollViewsAnimator.SetTrigger( scrollViewName );

		// 他のパレットの選択状態を更新
		_unitToggleGroup.SetAllTogglesOff();
		// Switching views clears every pallet selection and the brush, so nothing stays armed from
		// a view that is no longer shown.
		_gimmickToggleGroup.SetAllTogglesOff();
		_palletToggleGroup.SetAllTogglesOff();
		_statueToggleGroup.SetAllTogglesOff();
		_conveyorToggleGroup.SetAllTogglesOff();

		// INVALID clears the brush, the same value onClickBlock uses when deselecting.
		_scene.selectBrush( PALLET_ID.INVALID );
	}



	// 1フレームに変動するインスペクタを関数群
	private delegate bool IsShowInspectorMapObj( EditorMapController.AbstractMapObjectInfo mapObj );
	/// <summary>
	/// Called with enable false as well, and must then hide its controls. refleshInspector passes a
	/// non-null map object.
	/// </summary>
	private delegate void ShowInspectorMapObj( Inspector inspector, EditorMapController.AbstractMapObjectInfo mapObj, bool enable );

	/// <summary>
	/// Pairs a per-object test, which refleshInspector combines across the whole selection, with an
	/// updater that shows or hides the controls and fills them.
	/// </summary>
	private struct ShowInspectorMapObjCalcs {
		public IsShowInspectorMapObj isShow;
		public ShowInspectorMapObj show;
	}

	/// <summary>
	/// The array position of an entry is its bit index in refleshInspector. The five move-floor
	/// entries share isShowInspectorMoveFloorMenu, so the route controls always appear or disappear
	/// together. Reordering entries is safe as long as each pair stays together.
	/// </summary>
	private readonly ShowInspectorMapObjCalcs[] INSPECTOR_MAP_OBJ = new ShowInspectorMapObjCalcs[] {
		new ShowInspectorMapObjCalcs() { isShow = isShowInspectorMapResourceTypeLabel, show = showInspectorMapResourceTypeLabel },
		new ShowInspectorMapObjCalcs() {	isShow=isShowInspectorObjRotation , show = showInspectorObjRotation 		},
		new ShowInspectorMapObjCalcs() {	isShow=isShowInspectorDispScopeByRidden , show = showInspectorDispScopeByRidden },
		new ShowInspectorMapObjCalcs() {	isShow=isShowInspectorItemExclude , show=showInspectorItemExclude },
		new ShowInspectorMapObjCalcs() {	isShow=isShowInspectorItemSelecter , show = showInspectorItemSelector },
		new ShowInspectorMapObjCalcs() {	isShow=isShowInspectorEnemySelector , show = showInspectorEnemySelector },
		new ShowInspectorMapObjCalcs() {	isShow=isShowInspectorEnemyGate , show = showInspectorEnemyGate },
		new ShowInspectorMapObjCalcs() {	isShow=isShowInspectorShaftBlock , show=showInspectorShaftBlock },
		new ShowInspectorMapObjCalcs() {	isShow=isShowInspectorMoveFloorMenu , show = showInspectorMoveFloorRouteDirSelector },
		new ShowInspectorMapObjCalcs() {	isShow=isShowInspectorMoveFloorMenu , show = showInspectorMoveFloorRoutePosInput },
		new ShowInspectorMapObjCalcs() {	isShow=isShowInspectorMoveFloorMenu , show = showInspectorMoveFloorRouteNext },
		new ShowInspectorMapObjCalcs() {	isShow=isShowInspectorMoveFloorMenu , show = showInspectorMoveFloorRoutePrev },
		new ShowInspectorMapObjCalcs() {	isShow=isShowInspectorMoveFloorMenu , show = showInspectorMoveFloorRouteRemove },
	};

	/// <summary>
	/// Any existing map object qualifies, so the label shows whenever every selected cell holds
	/// something.
	/// </summary>
	private static bool isShowInspectorMapResourceTypeLabel( EditorMapController.AbstractMapObjectInfo mapObj )
	{
		return mapObj != null;
	}

	/// <summary>
	/// The label shows the enum name of palletId, e.g. "HARD_B_1". The Text is taken from the same
	/// GameObject as the Button.
	/// </summary>
	private static void showInspectorMapResourceTypeLabel( Inspector inspector, EditorMapController.AbstractMapObjectInfo mapObj, bool enable ) {
		if( mapObj == null ) { return; }
		if( inspector == null ) { return; }
		inspector.setActive( Inspector.MENU_TYPE.MAP_RESOURCE_TYPE_LABEL, enable );

		// 無効な場合は処理終了
		if( !enable ) { return; }

		Button b = inspector.getMenu<Button>( Inspector.MENU_TYPE.MAP_RESOURCE_TYPE_LABEL );
		Text text = b.GetComponent<Text>();
		if( text == null ) { return; }
		text.text = mapObj.palletId.ToString();
	}

	/// <summary>
	/// Rotation is offered for any selection in which every cell holds a map object.
	/// </summary>
	private static bool isShowInspectorObjRotation( EditorMapController.AbstractMapObjectInfo mapObj  ) {
		return mapObj != null;
	}

	/// <summary>
	/// Visibility only; the rotation itself is done by onClickRotation through the scene.
	/// </summary>
	private static void showInspectorObjRotation( Inspector inspector, EditorMapController.AbstractMapObjectInfo mapObj, bool enable ) {
		if( inspector == null ) { return; }
		inspector.setActive( Inspector.MENU_TYPE.OBJ_ROTATION, enable );
	}


	/// <summary>
	/// blockProperty bit 0 gates item exclusion. The same bit also enables the item selector below,
	/// so the two controls appear together for such blocks.
	/// </summary>
	private static bool isShowInspectorItemExclude( EditorMapController.AbstractMapObjectInfo mapObj  ) {
		if( mapObj == null ) { return false; }
		return mapObj.blockProperty.isUp( 0 );
	}

	/// <summary>
	/// Reads mapObj without a null check. This is valid because refleshInspector calls updaters
	/// only with a non-null first map object.
	/// </summary>
	private static void showInspectorItemExclude( Inspector inspector, EditorMapController.AbstractMapObjectInfo mapObj, bool enable ) {
		if( inspector == null ) { return; }

		inspector.setActive( Inspector.MENU_TYPE.ITEM_EXCLUDE, enable );
		// 無効な場合は処理終了
		if( !enable ) { return; }

		Toggle toggle = inspector.getMenu<Toggle>( Inspector.MENU_TYPE.ITEM_EXCLUDE );
		toggle.isOn = mapObj.mapObjParams.isItemExclude;
	}



	/// <summary>
	/// blockProperty bit 1 gates this toggle, independently of bit 0.
	/// </summary>
	private static bool isShowInspectorDispScopeByRidden( EditorMapController.AbstractMapObjectInfo mapObj  ) {
		if( mapObj == null ) { return false; }
		return mapObj.blockProperty.isUp( 1 );
	}

	private static void showInspectorDispScopeByRidden( Inspector inspector, EditorMapController.AbstractMapObjectInfo mapObj, bool enable ) {
		if( inspector == null ) { return; }

		inspector.setActive( Inspector.MENU_TYPE.DISP_SCOPE_BY_RIDDEN, enable );
		// 無効な場合は処理終了
		if( !enable ) { return; }

		Toggle toggle = inspector.getMenu<Toggle>( Inspector.MENU_TYPE.DISP_SCOPE_BY_RIDDEN );
		toggle.isOn = mapObj.mapObjParams.isDispScopeByRidden;
	}



	/// <summary>
	/// Item boxes get the selector even without blockProperty bit 0.
	/// </summary>
	private static bool isShowInspectorItemSelecter( EditorMapController.AbstractMapObjectInfo mapObj ) {
		if( mapObj == null ) { return false; }
		return mapObj.blockProperty.isUp( 0 ) || mapObj.palletId == PALLET_ID.ITEM_BOX;
	}

	/// <summary>
	/// The inverse of onSelectItem: the enum value is used directly as the dropdown index.
	/// RefreshShownValue makes sure the caption text matches the new value.
	/// </summary>
	private static void showInspectorItemSelector( Inspector inspector, EditorMapController.AbstractMapObjectInfo mapObj, bool enable ) {
		if( inspector == null ) { return; }

		inspector.setActive( Inspector.MENU_TYPE.ITEM_SELECTOR, enable );

		// 無効な場合は処理終了
		if( !enable ) { return; }

		Dropdown pulldown = inspector.getMenu<Dropdown>( Inspector.MENU_TYPE.ITEM_SELECTOR );
		if( pulldown == null ) { return; }

		int value = (int)mapObj.itemType;
		pulldown.value = value;
		pulldown.RefreshShownValue();
	}

	/// <summary>
	/// Only objects that carry an enemy name get the selector.
	/// </summary>
	private static bool isShowInspectorEnemySelector( EditorMapController.AbstractMapObjectInfo mapObj ) {
		if( mapObj == null ) { return false; }
		return !string.IsNullOrEmpty( mapObj.mapObjParams.enemyName );
	}

	/// <summary>
	/// Linear search by option text, mirroring onSelectEnemy. If no option matches, value ends up
	/// equal to options.Count.
	/// </summary>
	private static void showInspectorEnemySelector( Inspector inspector, EditorMapController.AbstractMapObjectInfo mapObj, bool enable ) {
		if( inspector == null ) { return; }

		inspector.setActive( Inspector.MENU_TYPE.ENEMY_SELECTOR, enable );

		// 無効な場合は処理終了
		if( !enable ) { return; }

		Dropdown pulldown = inspector.getMenu<Dropdown>( Inspector.MENU_TYPE.ENEMY_SELECTOR );
		if( pulldown == null ) { return; }

		int value = 0;
		foreach( Dropdown.OptionData option in pulldown.options ) {
			if( option.text == mapObj.mapObjParams.enemyName ) {
				break;
			}
			++value;
		}
		pulldown.value = value;
		pulldown.RefreshShownValue();
	}

	/// <summary>
	/// Matches both size variants of the enemy gate by resource string rather than by pallet ID.
	/// </summary>
	private static bool isShowInspectorEnemyGate( EditorMapController.AbstractMapObjectInfo mapObj ) {
		if( mapObj == null ) { return false; }
		return !string.IsNullOrEmpty( mapObj.resourceType ) 
			&& ( mapObj.resourceType == "ENEMY_GATE_A_0_5" || mapObj.resourceType == "ENEMY_GATE_A_1" );
	}

	/// <summary>
	/// Both dropdowns are shown or hidden together, so the gate's interval and kind are always
	/// edited as a pair.
	/// </summary>
	private static void showInspectorEnemyGate( Inspector inspector, EditorMapController.AbstractMapObjectInfo mapObj, bool enable ) {
		if( inspector == null ) { return; }

		inspector.setActive( Inspector.MENU_TYPE.ENEMY_GATE_INTERVAL, enable );
		inspector.setActive( Inspector.MENU_TYPE.ENEMY_GATE_KIND, enable );

		// 無効な場合は処理終了
		if( !enable ) { return; }

		Dropdown intervalPulldown = inspector.getMenu<Dropdown>( Inspector.MENU_TYPE.ENEMY_GATE_INTERVAL );
		Dropdown kindPulldown = inspector.getMenu<Dropdown>( Inspector.MENU_TYPE.ENEMY_GATE_KIND );
		if( intervalPulldown == null ) { return; }
		if( kindPulldown == null ) { return; }

		// 実際の値と一致するプルダウンのインデックス
		string enemyGateEnemyName = mapObj.mapObjParams.enemyGateEnemyName;
		// Same text search as the enemy selector; no match leaves the index at options.Count.
		int kindPulldownIndex = 0;
		foreach( Dropdown.OptionData option in kindPulldown.options ) {
			if( option.text == enemyGateEnemyName ) {
				break;
			}
			++kindPulldownIndex;
		}
		float enemyGateSpawnInterval = mapObj.mapObjParams.enemyGateSpawnInterval;


		// 実際の値と一致するプルダウンのインデックス
		int intervalPulldownIndex = 0;
		foreach( Dropdown.OptionData option in intervalPulldown.options ) {
			float interval = 0;
			if( !float.TryParse( option.text, out interval ) ) {
				++intervalPulldownIndex;
				continue;
			}

			if( interval == enemyGateSpawnInterval ) {
				break;
			}
			++intervalPulldownIndex;
		}

		intervalPulldown.value = intervalPulldownIndex;
		kindPulldown.value = kindPulldownIndex;
		kindPulldown.RefreshShownValue();
	}


	/// <summary>
	/// Matches by resource string, covering both horizontal and vertical shaft blocks of variants A
	/// to C.
	/// </summary>
	private static bool isShowInspectorShaftBlock( EditorMapController.AbstractMapObjectInfo mapObj ) {
		if( mapObj == null ) { return false; }
		return !string.IsNullOrEmpty( mapObj.resourceType ) 
			&& (  mapObj.resourceType == "SHAFT_BLOCK_HORIZONTAL_A" 
				|| mapObj.resourceType == "SHAFT_BLOCK_HORIZONTAL_B" 
				|| mapObj.resourceType == "SHAFT_BLOCK_HORIZONTAL_C" 
				|| mapObj.resourceType == "SHAFT_BLOCK_VERTICAL_A" 
				|| mapObj.resourceType == "SHAFT_BLOCK_VERTICAL_B" 
				|| mapObj.resourceType == "SHAFT_BLOCK_VERTICAL_C" );
	}

	/// <summary>
	/// Fills the extend toggle from the first selected shaft block, which onClickShaftExtend then
	/// writes back through the scene.
	/// </summary>
	private static void showInspectorShaftBlock( Inspector inspector, EditorMapController.AbstractMapObjectInfo mapObj, bool enable ) {
		if( inspector == null ) { return; }

		inspector.setActive( Inspector.MENU_TYPE.SHAFT_EXTEND, enable );

		// 無効な場合は処理終了
		if( !enable ) { return; }

		Toggle toggle = inspector.getMenu<Toggle>( Inspector.MENU_TYPE.SHAFT_EXTEND );
		toggle.isOn = mapObj.mapObjParams.isShaftExtend;
	}


	/// <summary>
	/// Counterparts of the map-object delegates for editor objects such as areas and camera
	/// targets. They receive null when only map objects are selected.
	/// </summary>
	private delegate bool IsShowInspectorObject( AbstractMapEditorObject obj );
	private delegate void ShowInspectorObject( Inspector inspector, AbstractMapEditorObject obj, bool enable );

	private struct ShowInspectorObjectCalcs {
		public IsShowInspectorObject isShow;
		public ShowInspectorObject show;
	}

	/// <summary>
	/// Two entries, at bits INSPECTOR_MAP_OBJ.Length and INSPECTOR_MAP_OBJ.Length+1 of
	/// refleshInspector's mask.
	/// </summary>
	private readonly ShowInspectorObjectCalcs[] INSPECTOR_OBJECT = new ShowInspectorObjectCalcs[] {
		new ShowInspectorObjectCalcs() {	isShow = isShowInspectorCamTargetArea , show = showInspectorCamTargetArea },
		new ShowInspectorObjectCalcs() {	isShow = isShowInspectorArea , show = showInspectorArea },
	};

	/// <summary>
	/// A type test, so null and every non-camera-target object give false.
	/// </summary>
	private static bool isShowInspectorCamTargetArea( AbstractMapEditorObject obj ) {
		MapEditorCameraTarget t = obj as MapEditorCameraTarget;
		return  t != null;
	}

	/// <summary>
	/// All five area dropdowns are shown or hidden together. Example: getArea returning 2 selects
	/// option 3, and -1 selects option 0. onSelectCamTargetArea subtracts 1 back.
	/// </summary>
	private static void showInspectorCamTargetArea( Inspector inspector, AbstractMapEditorObject obj, bool enable ) {
		if( inspector == null ) { return; }
		
		// カメラ対象のエリアプルダウン
		for( int i=0; i<Inspector.CAM_TARGET_AREA_TBL.Length; ++i ) {
			Inspector.MENU_TYPE menuType = Inspector.CAM_TARGET_AREA_TBL[i];
			inspector.setActive( menuType, enable );
		}

		// 無効な場合は処理終了
		if( !enable ) { return; }

		MapEditorCameraTarget camTarget = obj as MapEditorCameraTarget;
		if( camTarget == null ){ return; }
		for( int i=0; i<Inspector.CAM_TARGET_AREA_TBL.Length; ++i ) {
			Inspector.MENU_TYPE menuType = Inspector.CAM_TARGET_AREA_TBL[i];

			// プルダウン取得
			Dropdown d = inspector.getMenu<Dropdown>( menuType );
			if( d == null ) { continue; }

			// エリア取得（-1が無し）
			int area = camTarget.getArea(i);

			// リスト上のインデックスはエリアの番号に1を足す
			d.value = area + 1;
			
			d.RefreshShownValue();
		}
	}


	/// <summary>
	/// A type test, like isShowInspectorCamTargetArea.
	/// </summary>
	private static bool isShowInspectorArea( AbstractMapEditorObject obj ) {
		MapEditorArea a = obj as MapEditorArea;
		return a != null;
	}

	/// <summary>
	/// Writes (int)area.type as the index, the inverse of onSelectAreaType.
	/// </summary>
	private static void showInspectorArea( Inspector inspector, AbstractMapEditorObject obj, bool enable ) {
		if( inspector == null ) { return; }

		inspector.setActive( Inspector.MENU_TYPE.AREA_TYPE, enable );

		// 無効な場合は処理終了
		if( !enable ) { return; }

		MapEditorArea area = obj as MapEditorArea;
		if( area == null ) { return; }

		Dropdown d = inspector.getMenu<Dropdown>( Inspector.MENU_TYPE.AREA_TYPE );
		if( d == null ) { return; }
		d.value = (int)area.type;
	}

	/// <summary>
	/// Only MOVE_FLOOR objects get the route menus.
	/// </summary>
	private static bool isShowInspectorMoveFloorMenu( EditorMapController.AbstractMapObjectInfo mapObj ) {
		if( mapObj == null ) { return false; }
		return mapObj.resourceType == "MOVE_FLOOR";
	}

	/// <summary>
	/// The route index can point past the list. In that case the dropdown is shown but keeps its
	/// previous value.
	/// </summary>
	private static void showInspectorMoveFloorRouteDirSelector( Inspector inspector, EditorMapController.AbstractMapObjectInfo mapObj, bool enable ) {
		if( inspector == null ) { return; }

		inspector.setActive( Inspector.MENU_TYPE.MOVE_FLOOR_ROUTE_DIR_SELECTOR, enable );

		// 無効な場合は処理終了
		if( !enable ) { return; }

		Dropdown pulldown = inspector.getMenu<Dropdown>( Inspector.MENU_TYPE.MOVE_FLOOR_ROUTE_DIR_SELECTOR );
		List<EditorMapController.MoveFloorRoute> routes = mapObj.mapObjParams.moveFloorRoutes;
		if( routes.Count <= mapObj.mapObjParams.moveFloorRouteIndex ) { return; }

		pulldown.value = (int)routes[mapObj.mapObjParams.moveFloorRouteIndex].dir;
		pulldown.RefreshShownValue();
	}

	/// <summary>
	/// Shows the movement of the route at moveFloorRouteIndex; out-of-range indices leave the field
	/// text unchanged.
	/// </summary>
	private static void showInspectorMoveFloorRoutePosInput( Inspector inspector, EditorMapController.AbstractMapObjectInfo mapObj, bool enable ) {
		if( inspector == null ) { return; }

		inspector.setActive( Inspector.MENU_TYPE.MOVE_FLOOR_ROUTE_MOVEMENT_INPUT, enable );

		// 無効な場合は処理終了
		if( !enable ) { return; }

		InputField f = inspector.getMenu<InputField>( Inspector.MENU_TYPE.MOVE_FLOOR_ROUTE_MOVEMENT_INPUT );
		List<EditorMapController.MoveFloorRoute> routes = mapObj.mapObjParams.moveFloorRoutes;
		if( routes.Count <= mapObj.mapObjParams.moveFloorRouteIndex ) { return; }
		f.text = routes[mapObj.mapObjParams.moveFloorRouteIndex].movement.ToString();
	}

	/// <summary>
	/// The prev, next and remove buttons only need visibility; their clicks go to
	/// onClickAddMoveFloorRouteIndex and onClickRemoveLastMoveFloorRoute.
	/// </summary>
	private static void showInspectorMoveFloorRoutePrev( Inspector inspector, EditorMapController.AbstractMapObjectInfo mapObj, bool enable ) {
		if( inspector == null ) { return; }
		inspector.setActive( Inspector.MENU_TYPE.MOVE_FLOOR_ROUTE_PREV, enable );
	}

	private static void showInspectorMoveFloorRouteNext( Inspector inspector, EditorMapController.AbstractMapObjectInfo mapObj, bool enable ) {
		if( inspector == null ) { return; }
		inspector.setActive( Inspector.MENU_TYPE.MOVE_FLOOR_ROUTE_NEXT, enable );
	}

	private static void showInspectorMoveFloorRouteRemove( Inspector inspector, EditorMapController.AbstractMapObjectInfo mapObj, bool enable ) {
		if( inspector == null ) { return; }
		inspector.setActive( Inspector.MENU_TYPE.MOVE_FLOOR_ROUTE_REMOVE, enable );
	}


	/// <summary>
	/// Each frame the size fields are rewritten through the parsing getters, clamped only from
	/// above by MapDef.MAX_SIZE. Non-numeric text becomes "0", values over the maximum become the
	/// maximum, and negative numbers pass through unchanged. _thumbnail3d.update then runs per
	/// frame.
	/// </summary>
	private void Update() {

		// 表示ウィンドウの更新
		_xSize.text = System.Math.Min(xSize, MapDef.MAX_SIZE.x).ToString();
		_zSize.text = System.Math.Min(zSize, MapDef.MAX_SIZE.z).ToString();

		_thumbnail3d.update();
	}


	//////////////////////////////
	// MapEditor内で使用する関数

	private void createPallet(MapData mapData) {

		// 消しゴムを解除
		resetEraserToggle( true );

		// サムネイル3Dの削除
		_thumbnail3d.destroy();

		// サムネイル3Dの初期化(このタイミングでやってOK)
		_thumbnail3d.init((int)PALLET_ID.MAX, THUMBNAIL_3D_SIZE,
										THUMBNAIL_SIZE,
										_textureCamera,
										16);

		// ユニットパレット
		createUnitPallet();

		// ブロックパレット
		createBlockPallet();

		// ギミックパレット
		createGimmickPallet();

		// 彫刻パレット
		createStatuePallet( mapData );

		// コンベアパレット
		createConveyorPallet();
	}

	/// <summary>
	/// The ids 0 to 7 are written as literals and must match PLAYER through ITEM_BOX in PALLET_ID.
	/// Each placement function is registered with mapController before its pallet entry is added.
	/// Area and camera target entries have no placement function registered here. Unit entries get
	/// no thumbnail (null texture).
	/// </summary>
	private void createUnitPallet() {
		if(_unitPallet == null) {
			return;
		}

		if (_thumbnail3d == null) {
			return;
		}


		// 作成済みのパレットを削除
		_unitPallet.destroy();

		// ユニットパレットの初期化
		_unitPallet.init(UNIT_PALLET_TABLE.Length, _unitToggleGroup, _palletPrefab);

		// プレイヤー出現地点の関数登録
		mapController.registerPlayerStartPointFunc( PALLET_ID.PLAYER );
		// プレイヤー出現地点のパレットを登録
		MapEditorPallet.PalletInfo playerPalletInfo;
		playerPalletInfo.name = PLAYER_PALLET_NAME;
		playerPalletInfo.texture = null;
		playerPalletInfo.uvRect = default(Rect);
		playerPalletInfo.palletId = (int)0;
		playerPalletInfo.onClick = onClickPlayer;
		_unitPallet.addPallet(playerPalletInfo);


		// エネミー出現地点の関数登録
		{
			// The enemy entry exists only if the inspector's enemy dropdown has options. The first
			// option becomes the default enemy for newly placed start points. With no options,
			// neither the placement function nor the pallet entry is created.
			Dropdown enemyDropDown = _inspectorMenu.getMenu<Dropdown>( Inspector.MENU_TYPE.ENEMY_SELECTOR );
			if( enemyDropDown != null && enemyDropDown.options.Count > 0 ) {
				string enemyName = enemyDropDown.options[0].text;
				mapController.registerEnemyStartPointFunc( PALLET_ID.ENEMY, enemyName );

				// エネミー出現地点のパレットを登録
				MapEditorPallet.PalletInfo enemyPalletInfo;
				enemyPalletInfo.name = ENEMY_PALLET_NAME;
				enemyPalletInfo.texture = null;
				enemyPalletInfo.uvRect = default(Rect);
				enemyPalletInfo.palletId = (int)1;
				enemyPalletInfo.onClick = onClickEnemy;
				_unitPallet.addPallet(enemyPalletInfo);
			}
		}


		// ボス出現地点の関数登録
		mapController.registerBossStartPointFunc( PALLET_ID.BOSS );

		// ボス出現地点のパレットを登録
		MapEditorPallet.PalletInfo bossPalletInfo;
		bossPalletInfo.name = BOSS_PALLET_NAME;
		bossPalletInfo.texture = null;
		bossPalletInfo.uvRect = default(Rect);
		bossPalletInfo.palletId = (int)2;
		bossPalletInfo.onClick = onClickBoss;
		_unitPallet.addPallet(bossPalletInfo);


		//ゴール出現地点
		mapController.registerGoalPointFunc( PALLET_ID.GOAL );

		// ゴール地点のパレットを登録
		MapEditorPallet.PalletInfo goalPalletInfo;
		goalPalletInfo.name = GOAL_PALLET_NAME;
		goalPalletInfo.texture = null;
		goalPalletInfo.uvRect = default(Rect);
		goalPalletInfo.palletId = (int)3;
		goalPalletInfo.onClick = onClickGoal;
		_unitPallet.addPallet(goalPalletInfo);
		
		// エリアパレットを登録
		MapEditorPallet.PalletInfo areaPalletInfo;
		areaPalletInfo.name = AREA_PALLET_NAME;
		areaPalletInfo.texture = null;
		areaPalletInfo.uvRect = default(Rect);
		areaPalletInfo.palletId = (int)4;
		areaPalletInfo.onClick = onClickArea;
		_unitPallet.addPallet(areaPalletInfo);

		// カメラターゲットパレットを登録
		MapEditorPallet.PalletInfo camTargetPalletInfo;
		camTargetPalletInfo.name = CAM_TARGET_PALLET_NAME;
		camTargetPalletInfo.texture = null;
		camTargetPalletInfo.uvRect = default(Rect);
		camTargetPalletInfo.palletId = (int)5;
		camTargetPalletInfo.onClick = onClickCamTarget;
		_unitPallet.addPallet(camTargetPalletInfo);

		// 護衛対象
		mapController.registerEscortTargetPointFunc( PALLET_ID.ESCORT_TARGET );
		// Object-initializer form; equivalent to the field-by-field assignments above.
		MapEditorPallet.PalletInfo escortTargetPalletInfo = new MapEditorPallet.PalletInfo() {
			name = ESCORT_TARGET_NAME,
			texture = null,
			uvRect = default(Rect),
			palletId = (int)6,
			onClick = onClickEscortTarget,
		};
		_unitPallet.addPallet(escortTargetPalletInfo);

		// アイテムボックス
		mapController.registerItemBoxFunc( PALLET_ID.ITEM_BOX );
		MapEditorPallet.PalletInfo itemBoxPalletInfo = new MapEditorPallet.PalletInfo() {
			name = ITEM_BOX_NAME,
			texture = null,
			uvRect = default(Rect),
			palletId = (int)7,
			onClick = onClickItemBox,
		};
		_unitPallet.addPallet(itemBoxPalletInfo);
	}

	/// <summary>
	/// Capacity is 16 regular blocks plus 2 random ones, i.e. 18. A block whose resource type is
	/// missing in the loaded resource is skipped, so fewer entries than the capacity can appear.
	/// All entries share _thumbnail3d.texture and differ only in their uvRect.
	/// </summary>
	private void createBlockPallet() {
		if(_blockPallet == null) {
			return;
		}

		if (_thumbnail3d == null) {
			return;
		}
		
		// 作成済みのパレットを削除
		_blockPallet.destroy();

		// ブロックパレットの初期化
		_blockPallet.init(BLOCK_PALLET_TABLE.Length + RANDOM_BLOCK_PALLET_TABLE.Length, _palletToggleGroup, _palletPrefab);

		// ブロックパレットを登録
		for (int i = 0; i < BLOCK_PALLET_TABLE.Length; ++i) {
			PALLET_ID palletId = BLOCK_PALLET_TABLE[i];

			// リソースのタイプ
			string resourceType = palletIdToResourceType( palletId );
			if( string.IsNullOrEmpty( resourceType ) ) { continue; }


			// ブロックデータ取得
			GameObject obj = mapController.getMapResource( resourceType );
			if( obj == null ) { continue; }

			// ブロックを配置するための関数と、プレハブを登録
			mapController.registerBlockFunc(palletId, resourceType, obj);

			// ブロックのサイズ取得
			IntVector3 size = mapController.getMapResourceSize(resourceType);

			// 3Dサムネイルのマネージャに登録
			BlockThumbnail blockThumbnail = new BlockThumbnail(obj,
																					_textureCamera.transform,
																					size);
			// The handle identifies this block's cell in the thumbnail atlas; getUV turns it into
			// the rect the pallet button samples.
			IHandle handle = _thumbnail3d.addThumbnail(blockThumbnail);

			// アトラス画像の使用範囲取得
			Rect uvRect = _thumbnail3d.getUV(handle);

			// ブロックパレットにパレットを登録
			MapEditorPallet.PalletInfo palletInfo;
			palletInfo.name = resourceType.ToString();
			palletInfo.texture = _thumbnail3d.texture;
			palletInfo.uvRect = uvRect;
			palletInfo.palletId = (int)palletId;
			palletInfo.onClick = onClickBlock;
			_blockPallet.addPallet(palletInfo);
		}



		// ランダムブロックを登録
		{
			// Random blocks use their own thumbnail prefab and a fixed size rather than a resource
			// lookup. Through PALLET_ID_TO_RESOURCE_TYPE_TABLE they resolve to the soft-block
			// resource strings.
			PALLET_ID id = PALLET_ID.RANDOM_SOFT_BLOCK_0_5;

			// ブロックを配置するための関数と、プレハブを登録
			mapController.registerRandomBlockFunc(id, _random0_5BlockThumbnailPrefab);

			// 3Dサムネイルのマネージャに登録
			BlockThumbnail blockThumbnail = new BlockThumbnail(_random0_5BlockThumbnailPrefab,
																					_textureCamera.transform,
																					 MapDef.MINIMUM_BOX_INT_SIZE);
			IHandle handle = _thumbnail3d.addThumbnail(blockThumbnail);

			// アトラス画像の使用範囲取得
			Rect uvRect = _thumbnail3d.getUV(handle);

			// ブロックパレットにパレットを登録
			MapEditorPallet.PalletInfo palletInfo;
			palletInfo.name = RANDOM_0_5_BLOCK_PALLET_NAME;
			palletInfo.texture = _thumbnail3d.texture;
			palletInfo.uvRect = uvRect;
			palletInfo.palletId = (int)id;
			palletInfo.onClick = onClickBlock;
			_blockPallet.addPallet(palletInfo);
		}


		{
			// Same steps as the 0.5 block, with the 1.0 prefab and MapDef.NORMAL_BOX_INT_SIZE.
			PALLET_ID id = PALLET_ID.RANDOM_SOFT_BLOCK_1;

			// ブロックを配置するための関数と、プレハブを登録
			mapController.registerRandomBlockFunc(id, _random1_0BlockThumbnailPrefab);

			// 3Dサムネイルのマネージャに登録
			BlockThumbnail blockThumbnail = new BlockThumbnail(_random1_0BlockThumbnailPrefab,
																					_textureCamera.transform,
																					 MapDef.NORMAL_BOX_INT_SIZE);
			IHandle handle = _thumbnail3d.addThumbnail(blockThumbnail);

			// アトラス画像の使用範囲取得
			Rect uvRect = _thumbnail3d.getUV(handle);

			// ブロックパレットにパレットを登録
			MapEditorPallet.PalletInfo palletInfo;
			palletInfo.name = RANDOM_1_0_BLOCK_PALLET_NAME;
			palletInfo.texture = _thumbnail3d.texture;
			palletInfo.uvRect = uvRect;
			palletInfo.palletId = (int)id;
			palletInfo.onClick = onClickBlock;
			_blockPallet.addPallet(palletInfo);
		}



	}


	/// <summary>
	/// Capacity is 8 block gimmicks + 7 attach gimmicks + EXTENSION_GIMMICK_COUNT (1) = 16, the
	/// extra slot holding MOVE_FLOOR. Block gimmicks and the moving floor select through
	/// onClickBlock, and attach gimmicks through onClickAttachBlock.
	/// </summary>
	private void createGimmickPallet() {
		if(_gimmickPallet == null) {
			return;
		}

		if (_thumbnail3d == null) {
			return;
		}

		
		// 作成済みのパレットを削除
		_gimmickPallet.destroy();

		// ギミックパレットの初期化
		_gimmickPallet.init(BLOCK_GIMMICK_PALLET_TABLE.Length + ATTACH_GIMMICK_PALLET_TABLE.Length + EXTENSION_GIMMICK_COUNT, _gimmickToggleGroup, _palletPrefab);

		// ブロックギミックパレットを登録
		for (int i = 0; i < BLOCK_GIMMICK_PALLET_TABLE.Length; ++i) {
			PALLET_ID palletId = BLOCK_GIMMICK_PALLET_TABLE[i];

			// リソースのタイプ
			string resourceType = palletIdToResourceType( palletId );
			if( string.IsNullOrEmpty( resourceType ) ) { continue; }


			// ブロックデータ取得
			GameObject obj = mapController.getMapResource( resourceType );
			if( obj == null ) { continue; }

			// ブロックを配置するための関数と、プレハブを登録
			mapController.registerBlockFunc(palletId, resourceType, obj);

			// ブロックのサイズ取得
			IntVector3 size = mapController.getMapResourceSize(resourceType);

			// 3Dサムネイルのマネージャに登録
			BlockThumbnail blockThumbnail = new BlockThumbnail(obj,
																					_textureCamera.transform,
																					size);
			IHandle handle = _thumbnail3d.addThumbnail(blockThumbnail);

			// アトラス画像の使用範囲取得
			Rect uvRect = _thumbnail3d.getUV(handle);

			// ブロックパレットにパレットを登録
			MapEditorPallet.PalletInfo palletInfo;
			palletInfo.name = resourceType;
			palletInfo.texture = _thumbnail3d.texture;
			palletInfo.uvRect = uvRect;
			palletInfo.palletId = (int)palletId;
			palletInfo.onClick = onClickBlock;
			_gimmickPallet.addPallet(palletInfo);
		}

		// 動く床パレットを登録
		{
			// The moving floor is registered with registerMoveFloorFunc rather than
			// registerBlockFunc. If its resource is absent, no entry is added.
			GameObject obj = mapController.getMapResource( PALLET_ID_TO_RESOURCE_TYPE_TABLE[ PALLET_ID.MOVE_FLOOR ] as string );
			if( obj != null ) {

				// ブロックを配置するための関数と、プレハブを登録
				mapController.registerMoveFloorFunc( PALLET_ID.MOVE_FLOOR, obj );

				// ブロックのサイズ取得
				IntVector3 size = mapController.getMapResourceSize( PALLET_ID_TO_RESOURCE_TYPE_TABLE[ PALLET_ID.MOVE_FLOOR ] as string );

				// 3Dサムネイルのマネージャに登録
				BlockThumbnail blockThumbnail = new BlockThumbnail(obj,
																						_textureCamera.transform,
																						size);
				IHandle handle = _thumbnail3d.addThumbnail(blockThumbnail);

				// アトラス画像の使用範囲取得
				Rect uvRect = _thumbnail3d.getUV(handle);

				// ブロックパレットにパレットを登録
				MapEditorPallet.PalletInfo palletInfo;
				palletInfo.name = PALLET_ID_TO_RESOURCE_TYPE_TABLE[PALLET_ID.MOVE_FLOOR] as string;
				palletInfo.texture = _thumbnail3d.texture;
				palletInfo.uvRect = uvRect;
				palletInfo.palletId = (int)PALLET_ID.MOVE_FLOOR;
				palletInfo.onClick = onClickBlock;
				_gimmickPallet.addPallet(palletInfo);
			}
		}



		// アタッチブロックギミックパレットを登録
		for (int i = 0; i < ATTACH_GIMMICK_PALLET_TABLE.Length; ++i) {
			// Both the base block and the attached object are fetched using the 0.5 name only. If
			// either is missing, the gimmick is skipped.
			PALLET_ID palletId = ATTACH_GIMMICK_PALLET_TABLE[i];

			string[] resourceType = palletIdToAttachResourceType( palletId );
			if( resourceType == null ) { continue; }


			// ブロックデータ取得
			GameObject parent = mapController.getMapResource( resourceType[0] );
			GameObject child = mapController.getAttachResource( resourceType[0] );

			if( parent == null || child == null ) { continue; }

			// 「置物」を配置するための関数と、プレハブを登録(0.5だけでOK)
			mapController.registerAttachBlockFunc( palletId, resourceType, parent, child );


			// 「置物」のサイズ取得(決めうで固定サイズ)

			// 3Dサムネイルのマネージャに登録
			BlockThumbnail  blockThumbnail = new BlockThumbnail( child,
																				_textureCamera.transform,
																				IntVector3.ONE);
			// The thumbnail shows only the attached object, sized as a single cell
			// (IntVector3.ONE).
			IHandle handle = _thumbnail3d.addThumbnail(blockThumbnail);

			// アトラス画像の使用範囲取得
			Rect uvRect = _thumbnail3d.getUV(handle);

			// ブロックパレットにパレットを登録
			MapEditorPallet.PalletInfo palletInfo;
			palletInfo.name = resourceType[0];
			palletInfo.texture = _thumbnail3d.texture;
			palletInfo.uvRect = uvRect;
			palletInfo.palletId = (int)palletId;
			palletInfo.onClick = onClickAttachBlock;
			_gimmickPallet.addPallet(palletInfo);
		}



	}


	/// <summary>
	/// Slot i takes its statue by name from mapData.useStatueNames[i]. With no map data, no names,
	/// a slot beyond the names list, or a name not found, the slot falls back to statue data 0.
	/// Example: names ["A","B"] over four slots leave slots 2 and 3 on data 0. _statueInfos must
	/// have exactly one entry per STATUE_PALLET_TABLE slot, or nothing is built.
	/// </summary>
	private void createStatuePallet( MapData mapData ) {
		// 彫刻リストを取得
		string[] statueNames = null;
		if( mapData != null ) {
			statueNames = mapData.useStatueNames;
		}

		if( _statueInfos == null ) { return; }
		if( _statuePallet == null ) { return; }
		if( _statueInfos.Length != STATUE_PALLET_TABLE.Length ) { return; }
		if (_thumbnail3d == null) { return; }

		
		// 作成済みのパレットを削除
		_statuePallet.destroy();

		// 彫刻パレットの初期化
		_statuePallet.init( STATUE_PALLET_TABLE.Length, _statueToggleGroup, _palletPrefab);

		// 彫刻パレットを登録
		for (int palletIndex = 0; palletIndex<STATUE_PALLET_TABLE.Length; ++palletIndex) {
			PALLET_ID palletId = STATUE_PALLET_TABLE[palletIndex];

			// リソースのタイプ
			string resourceType = palletIdToResourceType( palletId );
			if( string.IsNullOrEmpty( resourceType ) ) { continue; }

			// 彫刻のドロップダウン
			Dropdown d = _statueInfos[palletIndex].statueSelector;
			if( d == null ) { continue; }

			// 3Dサムネイルのマネージャに登録
			// 彫刻のサムネイルを入れる枠。読み込み中は中の画像がnullになる。
			BlockThumbnail blockThumbnail = new BlockThumbnail( null,
																				_textureCamera.transform,
																				MapDef.INVALID_SIZE );
			// The slot starts empty, because changeModel returns early for a null prefab. Its
			// handle is kept so refleshStatuePallet can swap the model in later.
			IHandle handle = _thumbnail3d.addThumbnail(blockThumbnail);
			_statueInfos[palletIndex].thumbnailHandle = handle;

			// do/while(false) allows an early break. With statue data, every exit path leaves the
			// slot's thumbnail loaded with some statue model.
			do {
				// 彫刻の初期化
				if( _statueDataTable == null ) {  break; }

				StatueDataTable.StatueData[] datas = _statueDataTable.statueDatas;
				if( datas == null || datas.Length == 0 ) {
					break;
				}

				if( statueNames == null ) {
					// Loads data 0 explicitly, because the dropdown may already show 0 and setting
					// it again would not raise a change.
					refleshStatuePallet( palletIndex, 0 );
					break;
				}

				// 水増しされているのは過去のデータに新規のスロットの設定がないため

				if( !statueNames.isValidIndex( palletIndex ) ) {
					refleshStatuePallet( palletIndex, 0 );
					break;
				}

				// 彫刻データ配列の中から合致する彫刻のインデックスを探す
				int dataIndex = System.Array.FindIndex( datas, statueData => statueData.statueName == statueNames[palletIndex] );

				// When the dropdown already shows the wanted statue, assigning the value would
				// raise no change, so the refresh is done directly.
				if( dataIndex == d.value ) {
					refleshStatuePallet( palletIndex, dataIndex );
					break;
				}

				if( !datas.isValidIndex(dataIndex) ) {	// 配列溢れも想定して有効なインデックスかどうかチェック
					refleshStatuePallet( palletIndex, 0 );
					break;
				}

				// ドロップダウンの値を変えて、選択時のイベント関数を自動的に呼ばせる
				d.value = dataIndex;
				// The value assignment above is what loads the model, by way of onSelectStatue;
				// this call only updates the caption.
				d.RefreshShownValue();

			}while( false );

			// The prefab registered for placement follows the dropdown's current value. If no
			// prefab exists at that index (e.g. before initUI loaded them), the slot gets no
			// pallet entry.
			int idx = d.value; // 選択されている彫刻のインデックス

			// ブロックのプレハブ取得
			GameObject prefab = getStatuePrefab( idx );
			if( prefab == null ) { continue; }

			// ブロックを配置するための関数と、プレハブを登録
			mapController.registerBlockFunc(palletId, resourceType, prefab);

			// アトラス画像の使用範囲取得
			Rect uvRect = _thumbnail3d.getUV(handle);


			// ブロックパレットにパレットを登録
			MapEditorPallet.PalletInfo palletInfo;
			palletInfo.name = resourceType.ToString();
			palletInfo.texture = _thumbnail3d.texture;
			palletInfo.uvRect = uvRect;
			palletInfo.palletId = (int)palletId;
			palletInfo.onClick = onClickBlock;
			_statuePallet.addPallet(palletInfo);
		}
	}

	/// <summary>
	/// Same steps as the block gimmicks, for the 15 conveyor pieces. An empty resource string skips
	/// the piece; palletIdToResourceType never returns null, so the equality test is enough.
	/// </summary>
	private void createConveyorPallet() {
		if(_conveyorPallet == null) {
			return;
		}

		if (_thumbnail3d == null) {
			return;
		}

		
		// 作成済みのパレットを削除
		_conveyorPallet.destroy();

		// ギミックパレットの初期化
		_conveyorPallet.init(CONVEYOR_GIMMICK_PALLET_TABLE.Length, _conveyorToggleGroup, _palletPrefab);

		// ブロックギミックパレットを登録
		for (int i = 0; i < CONVEYOR_GIMMICK_PALLET_TABLE.Length; ++i) {
			PALLET_ID palletId = CONVEYOR_GIMMICK_PALLET_TABLE[i];

			// リソースのタイプ
			string resourceType = palletIdToResourceType( palletId );
			if( resourceType == string.Empty ) { continue; }


			// ブロックデータ取得
			GameObject obj = mapController.getMapResource( resourceType );
			if( obj == null ) { continue; }

			// ブロックを配置するための関数と、プレハブを登録
			mapController.registerBlockFunc(palletId, resourceType, obj);

			// ブロックのサイズ取得
			IntVector3 size = mapController.getMapResourceSize(resourceType);

			// 3Dサムネイルのマネージャに登録
			BlockThumbnail blockThumbnail = new BlockThumbnail(obj,
																					_textureCamera.transform,
																					size);
			IHandle handle = _thumbnail3d.addThumbnail(blockThumbnail);

			// アトラス画像の使用範囲取得
			Rect uvRect = _thumbnail3d.getUV(handle);

			// ブロックパレットにパレットを登録
			MapEditorPallet.PalletInfo palletInfo;
			palletInfo.name = resourceType;
			palletInfo.texture = _thumbnail3d.texture;
			palletInfo.uvRect = uvRect;
			palletInfo.palletId = (int)palletId;
			palletInfo.onClick = onClickBlock;
			_conveyorPallet.addPallet(palletInfo);
		}
	}

	/// <summary>
	/// Swaps the model inside the slot's existing thumbnail cell instead of allocating a new one,
	/// then points the slot's resource type at the new statue data and prefab. dataIndex must be
	/// valid for _statueDataTable.statueDatas, which is indexed without a check. A null prefab
	/// leaves the old model in the thumbnail.
	/// </summary>
	private void refleshStatuePallet( int palletIndex, int dataIndex ) {
		if( _statueInfos == null ) { return; }
		if( _thumbnail3d == null ) { return; }
		if( !_statueInfos.isValidIndex( palletIndex ) ) { return; }

		// サムネイルの枠を取得
		IHandle handle = _statueInfos[palletIndex].thumbnailHandle;
		if( !_thumbnail3d.isValidHandle( handle ) ) { return; }

		BlockThumbnail blockThumbnail = _thumbnail3d.getOverrideObject( handle ) as BlockThumbnail;
		if( blockThumbnail == null ) { return; }

		// 選択された彫刻にモデルを取り替える
		GameObject prefab = getStatuePrefab( dataIndex );
		IntVector3 size = getStatueSize( dataIndex );
		blockThumbnail.changeModel( prefab, size );

		// 彫刻データとプレハブを登録
		PALLET_ID palletId = STATUE_PALLET_TABLE[palletIndex];
		string resourceType = palletIdToResourceType( palletId );
		mapController.setStatueData( resourceType, _statueDataTable.statueDatas[dataIndex], prefab );
		mapController.registerBlockFunc( palletId, resourceType, prefab );
	}



	/// <summary>
	/// _mapFilePath changes only on success. Loading and saving read the same variable, so a save
	/// writes back to the file that would be loaded.
	/// </summary>
	private bool selectLoadMapData() {
		// The setting names the file in place of a file dialog; it must exist.
		string path = System.Environment.GetEnvironmentVariable( MAP_FILE_SETTING );
		if( string.IsNullOrEmpty( path ) || !System.IO.File.Exists( path ) ) { return false; }
		_mapFilePath = path;
		return true;
	}

	/// <summary>
	/// Unlike loading, the file need not exist yet. The ?? turns an unset variable into "", which
	/// makes the method return false.
	/// </summary>
	private bool selectSaveMapData(out string path) {
		// The setting names the file in place of a file dialog.
		path = System.Environment.GetEnvironmentVariable( MAP_FILE_SETTING ) ?? string.Empty;
		return !string.IsNullOrEmpty( path );
	}


	/// <summary>
	/// File.Exists returns false for an empty path, so an unset variable fails here.
	/// </summary>
	private bool selectLoadResourceData(out string path) {
		// The setting names the file in place of a file dialog; it must exist.
		path = System.Environment.GetEnvironmentVariable( RESOURCE_FILE_SETTING ) ?? string.Empty;
		return System.IO.File.Exists( path );
	}

	/// <summary>
	/// Example: option 0 gives area -1 (none), and option 3 gives area 2.
	/// </summary>
	private void onSelectCamTargetArea( int index, Inspector.MENU_TYPE menuType ) {
		Dropdown d = _inspectorMenu.getMenu<Dropdown>( menuType );
		if( d == null ) { return; }
		// エリア取得（-1が無し）
		int area = d.value - 1;
		_scene.setAreaToSelectionCamTarget( index, area );
	}

	/// <summary>
	/// Only clears the eraser; it is never turned on from here. Called with isOn, so switching a
	/// pallet off leaves the eraser alone.
	/// </summary>
	private void resetEraserToggle( bool otherPalletOn ) {
		if( _eraserToggle == null ) { return; }
		if( !otherPalletOn ) { return; }
		_eraserToggle.isOn = false;
	}


	/// <summary>
	/// Set through the scene property; almost every handler depends on it.
	/// </summary>
	private MapEditorScene _scene;
	/// <summary>
	/// Filled by initUI in statueDatas order and read by getStatuePrefab.
	/// </summary>
	private GameObject[] _statuePrefabs;
	/// <summary>
	/// Gates the map rebuild in onClickResourceButton and the removal of placed statues in
	/// onSelectStatue.
	/// </summary>
	private bool _isCreated;

	/// <summary>
	/// Thumbnail models are parented under this camera's transform. onClickClearButton disables the
	/// camera.
	/// </summary>
	[SerializeField]
	private Camera _textureCamera;
	[SerializeField]
	private GameObject _palletPrefab;
	/// <summary>
	/// Thumbnail and placement prefabs for the two random-block entries.
	/// </summary>
	[SerializeField]
	private GameObject _random0_5BlockThumbnailPrefab;
	[SerializeField]
	private GameObject _random1_0BlockThumbnailPrefab;
	/// <summary>
	/// Driven by the trigger names "Block", "Unit", "Gimmick", "Statue" and "Conveyor" in
	/// changeScrollView.
	/// </summary>
	[SerializeField]
	private Animator _scrollViewsAnimator;
	[SerializeField]
	private ToggleGroup _palletToggleGroup;
	[SerializeField]
	private ToggleGroup _unitToggleGroup;
	[SerializeField]
	private ToggleGroup _gimmickToggleGroup;
	[SerializeField]
	private ToggleGroup _statueToggleGroup;
	[SerializeField]
	private ToggleGroup _conveyorToggleGroup;
	[SerializeField]
	private Text _resourceSelectorText;
	[SerializeField]
	private InputField _assetBundleName;
	[SerializeField]
	private InputField _mapItemDataId;
	/// <summary>
	/// Both size fields are rewritten every frame by Update, clamped to MapDef.MAX_SIZE.
	/// </summary>
	[SerializeField]
	private InputField _xSize;
	[SerializeField]
	private InputField _zSize;
	[SerializeField]
	private InputField _revengeCartIndexY;
	[SerializeField]
	private Toggle _dispArea;
	[SerializeField]
	private Toggle _dispCamTarget;
	/// <summary>
	/// Switched off by resetEraserToggle whenever another pallet turns on.
	/// </summary>
	[SerializeField]
	private Toggle _eraserToggle;
	[SerializeField]
	private GameObject _helpMenu;
	/// <summary>
	/// Source of statue names, shapes and prefab names; its statueDatas order defines the statue
	/// indices used everywhere in this class.
	/// </summary>
	[SerializeField]
	private StatueDataTable _statueDataTable;
	[SerializeField]
	private Toggle _classicStageToggle;

	/// <summary>
	/// The extra gimmick slot taken by the moving floor in createGimmickPallet.
	/// </summary>
	private int EXTENSION_GIMMICK_COUNT = 1;
	/// <summary>
	/// A single atlas shared by all pallets. createPallet destroys and re-initializes it, so every
	/// handle from an earlier build belongs to the old atlas.
	/// </summary>
	private Thumbnail3d _thumbnail3d = new Thumbnail3d();
	private MapEditorPallet _blockPallet = new MapEditorPallet();
	private MapEditorPallet _unitPallet = new MapEditorPallet();
	private MapEditorPallet _gimmickPallet = new MapEditorPallet();
	private MapEditorPallet _statuePallet = new MapEditorPallet();
	private MapEditorPallet _conveyorPallet = new MapEditorPallet();

	[SerializeField]
	private Inspector _inspectorMenu = new Inspector();
	/// <summary>
	/// One entry per statue slot, parallel to STATUE_PALLET_TABLE. thumbnailHandle is filled at
	/// runtime by createStatuePallet.
	/// </summary>
	[SerializeField]
	private StatueInfo[] _statueInfos = new StatueInfo[STATUE_PALLET_TABLE.Length];




	/// <summary>
	/// Returns null before initUI has loaded prefabs and for any index outside the array.
	/// </summary>
	public GameObject getStatuePrefab( int index ) {
		if( _statuePrefabs == null ) { return null; }
		if( !_statuePrefabs.isValidIndex( index ) ) { return null; }
		return _statuePrefabs[ index ];
	}

	/// <summary>
	/// x counts the 2D layers of the shape, y is the length of the first layer, and z is the length
	/// of that layer's first row. Example: 2 layers of 3 rows by 4 cells give (2,3,4). A missing
	/// table, data or shape gives ZERO. An empty first dimension stops early with that axis at 0.
	/// </summary>
	public IntVector3 getStatueSize( int index ) {
		if( _statueDataTable == null ) { return IntVector3.ZERO; }
		StatueDataTable.StatueData[] datas = _statueDataTable.statueDatas;
		if( datas == null ) { return IntVector3.ZERO; }
		if( !datas.isValidIndex( index ) ) { return IntVector3.ZERO; }
		BlockShapeData shapeData = datas[index].blockShapeData;
		if( shapeData == null ) { return IntVector3.ZERO; }
		BlockShapeData.BoolArray2D[] boolshapes = shapeData.shapeDatas;
		if( boolshapes == null ) { return IntVector3.ZERO; }

		IntVector3 size = IntVector3.ZERO;
		size.x = boolshapes.Length;
		if( size.x <= 0 ) { return  size; };
		size.y = boolshapes[0].length;
		if( size.y <= 0 ) { return  size; }
		size.z = boolshapes[0][0].length;
		return size;
	}





	/// <summary>
	/// Thumbnail3d calls onCreate with the handle of the cell this object occupies, then onUpdate,
	/// then onDestroy when the cell goes away. The class keeps exactly one live instance of its
	/// model and places it inside that cell. changeModel can swap the model at any time and reuses
	/// the stored center.
	/// </summary>
	public class BlockThumbnail : Thumbnail3d.IOverrideObject {
		/// <summary>
		/// The live instance; destroyed before a new model is instantiated and again in onDestroy.
		/// </summary>
		private GameObject _obj;
		private Transform _root;
		/// <summary>
		/// Offset from the cell center that centres the scaled model; recomputed for each model.
		/// </summary>
		private Vector3 _centerOffset = Vector3.zero;
		/// <summary>
		/// The cell center given by onCreate; zero until then.
		/// </summary>
		private Vector3 _center = Vector3.zero;

		// --------------------
		// コンストラクタ
		
		public BlockThumbnail(GameObject prefab, Transform root, IntVector3 size) {
			_root = root;
			// A null prefab leaves the thumbnail empty, as used for statue slots before their data
			// is chosen.
			changeModel( prefab, size );
		}
		
		// --------------------
		// 議事公開関数

		// サイズを変えて取り替える
		public void changeModel( GameObject prefab, IntVector3 size ) {
			// A null prefab or missing root returns before the old instance is destroyed, so the
			// current model stays.
			if( prefab == null ) { return; }
			if( _root == null ) { return; }

			// サイズに合わせてスケールを調整（過剰にデカくならないようにする)
			Vector3 prefabSize = MapUtility.indexToPos( size );
			// The model is scaled so its largest extent becomes 1. Example: an extent of (2,1,1)
			// gives rates (0.5,1,1) and a scale of 0.5, and the offset is
			// -((2,1,1)-(1,0,1))*0.5*0.5 = (-0.25,-0.25,0). A zero extent gives a rate of 0 rather
			// than infinity, so Min returns 0 and the model is scaled to nothing.
			Vector3 sizeRate = new Vector3( prefabSize.x == 0 ? 0.0f : 1.0f / prefabSize.x, prefabSize.y == 0 ? 0.0f : 1.0f / prefabSize.y, prefabSize.z == 0 ? 0.0f : 1.0f / prefabSize.z );
			float scale = Mathf.Min( sizeRate.x, Mathf.Min( sizeRate.y, sizeRate.z ) );// 全く無いサイズだとInfとなるのでMinFUNC

			// 中心位置も求める
			_centerOffset = -1 * (prefabSize - new Vector3(1.0f, 0, 1.0f) ) * 0.5f * scale;

			// Only one instance per thumbnail: the previous model is destroyed before the new one
			// is instantiated.
			if(_obj != null) {
				Destroy(_obj);
			}
			_obj = (GameObject)Instantiate(prefab);
			if(_obj == null) {
				return;
			}

			// ポーズ切り替え中はカメラにあわせてHDRの0.3以上を受け取って発光したりするので0.3以上にならない色を受け取る
			_obj.transform.SetParent( _root );

			// Renderer.materials hands out per-renderer material instances, so switching materials
			// that use one specific custom shader to the built-in Standard shader affects only
			// this thumbnail copy. If Standard can't be found, the shaders are left unchanged.
			Renderer[] rs = _obj.GetComponentsInChildren<Renderer>();
			Shader standardShader = Shader.Find( "Standard" );
			if( rs != null && standardShader != null ) {
				for( int i=0; i<rs.Length; ++i ) {
					Renderer r = rs[i];
					if( r == null ) { continue; }
					Material[] ms = r.materials;
					if( ms == null ) { continue; }
					for( int j=0; j<ms.Length; ++j ) {
						Material m = ms[j];
						if( m == null ) { continue; }
						Shader shader = m.shader;
						if( shader == null ) { continue; }
						if( shader.name != "Fuse/Custom/BatchingStandard" ) { continue; }
						ms[j].shader = standardShader;
					}
				}
			}

			// The instance and all its children are moved to the layer named "RT".
			_obj.setLayerRecursively(LayerMask.NameToLayer("RT"));
			_obj.transform.localScale = Vector3.one * scale;
			// Before onCreate, _center is zero, so the model sits near the origin until the
			// thumbnail manager supplies its cell center.
			_obj.transform.position = _center + _centerOffset;

			// 斜視用に回転
			_obj.transform.RotateAround( _center, Vector3.one, THUMBNAIL_OBJ_ROTATION );
		}

		/// <summary>
		/// Stores the cell center for later changeModel calls. A model that already exists is moved
		/// and rotated around the new center; an invalid handle changes nothing.
		/// </summary>
		public void onCreate(Thumbnail3d thumbnail3d, IHandle handle) {
			if( thumbnail3d == null ) { return; }
			if( !thumbnail3d.isValidHandle( handle ) ) { return; }
			_center = thumbnail3d.getCenterPos(handle);

			if(_obj == null) { return; }
			_obj.transform.position =  _center + _centerOffset;
			// 斜視用に回転
			_obj.transform.RotateAround( _center, Vector3.one, THUMBNAIL_OBJ_ROTATION );
		}

		public void onUpdate(Thumbnail3d thumbnail3d, IHandle handle) {
		}

		/// <summary>
		/// Destroys the instance and clears the reference, so a later changeModel starts fresh.
		/// </summary>
		public void onDestroy(Thumbnail3d thumbnail3d, IHandle handle) {
			if(_obj == null) {
				return;
			}
			Destroy(_obj);
			_obj = null;
		}

	}

	// 彫刻情報
	[System.Serializable]
	private struct StatueInfo {
		/// <summary>
		/// The dropdown whose value is this slot's statue data index; onSelectStatue finds the slot
		/// by this reference.
		/// </summary>
		public Dropdown statueSelector;
		/// <summary>
		/// The slot's cell in the thumbnail atlas, assigned in createStatuePallet and used by
		/// refleshStatuePallet.
		/// </summary>
		public IHandle thumbnailHandle;

		public StatueInfo( Dropdown statueSelector, IHandle thumbnailHandle ) {
			this.statueSelector = statueSelector;
			this.thumbnailHandle = thumbnailHandle;
		}
	};

	// インスペクタ
	[System.Serializable]
	private partial class Inspector {

		/// <summary>
		/// Binds a MENU_TYPE to the UI control that implements it; the array is filled in the Unity
		/// inspector.
		/// </summary>
		[System.Serializable]
		public struct Menu {
			public MENU_TYPE type;
			public Selectable menu;

			public Menu( MENU_TYPE type, Selectable menu ) {
				this.type = type;
				this.menu = menu;
			}
		}

		/// <summary>
		/// Cast to int, these values are the keys of _indexTbl, so each type should appear at most
		/// once in _menus.
		/// </summary>
		public enum MENU_TYPE {
			OBJ_ROTATION,
			ITEM_EXCLUDE,
			ITEM_SELECTOR,
			ENEMY_SELECTOR,
			ENEMY_GATE_INTERVAL,
			ENEMY_GATE_KIND,
			CAM_TARGET_AREA_01,
			CAM_TARGET_AREA_02,
			CAM_TARGET_AREA_03,
			CAM_TARGET_AREA_04,
			CAM_TARGET_AREA_05,
			AREA_TYPE,
			SHAFT_EXTEND,
			MAP_RESOURCE_TYPE_LABEL,

			MOVE_FLOOR_ROUTE_DIR_SELECTOR,
			MOVE_FLOOR_ROUTE_MOVEMENT_INPUT,
			MOVE_FLOOR_ROUTE_PREV,
			MOVE_FLOOR_ROUTE_NEXT,
			MOVE_FLOOR_ROUTE_REMOVE,

			DISP_SCOPE_BY_RIDDEN,
		}

		/// <summary>
		/// OUT is 0, the default of _state.
		/// </summary>
		public enum STATE {
			OUT,
			IN
		}

		/// <summary>
		/// Position i holds the dropdown for camera target area slot i, matching getArea(i) and
		/// setAreaToSelectionCamTarget(i, ...).
		/// </summary>
		public static readonly MENU_TYPE[] CAM_TARGET_AREA_TBL = new MENU_TYPE[] {
			MENU_TYPE.CAM_TARGET_AREA_01,
			MENU_TYPE.CAM_TARGET_AREA_02,
			MENU_TYPE.CAM_TARGET_AREA_03,
			MENU_TYPE.CAM_TARGET_AREA_04,
			MENU_TYPE.CAM_TARGET_AREA_05,
		};



		/// <summary>
		/// Maps the enable flag to the alpha that setActive writes into every child graphic.
		/// </summary>
		private static readonly Hashtable ACTIVE_ALPHA = new Hashtable() {
			{ true, 1.0f },
			{ false, 0.0f },
		};

		/// <summary>
		/// Maps (int)MENU_TYPE to the position in _menus. Filled by init; empty before it.
		/// </summary>
		private Hashtable _indexTbl = new Hashtable();


		[SerializeField]
		private GameObject _root;
		[SerializeField]
		private Menu[] _menus;

		/// <summary>
		/// Taken from _root in init. When it is missing, setSate does nothing.
		/// </summary>
		private Animator _anim;
		/// <summary>
		/// Starts at OUT, so a first setSate(OUT) returns early without firing a trigger.
		/// </summary>
		private STATE _state;

		/// <summary>
		/// Animator trigger hashes keyed by (int)STATE, computed once.
		/// </summary>
		private static readonly Hashtable STATE_TRIGGER = new Hashtable() {
			{ (int)STATE.OUT, Animator.StringToHash( "GotoOut" ) },
			{ (int)STATE.IN, Animator.StringToHash( "GotoIn" ) },
		};

		/// <summary>
		/// If _menus lists a type twice, the later position overwrites the earlier one.
		/// </summary>
		public void init() {
			if( _menus != null ) {
				for( int i=0; i<_menus.Length; ++i ) {
					Menu menu = _menus[ i ];
					_indexTbl[ (int)menu.type ] = i;
				}
			}

			if( _root != null ) {
				_anim = _root.GetComponent<Animator>();
			}
		}

		/// <summary>
		/// State is recorded only after the trigger fires, so with no animator the request is
		/// dropped and a later call will try again.
		/// </summary>
		public void setSate( STATE state ) {
			if( _state == state ) {
				return;
			}
			
			if( _anim == null ) { return; }
			int state_index = (int)state;
			if( !STATE_TRIGGER.ContainsKey( state_index ) ) { return; }

			int trigger = (int)STATE_TRIGGER[state_index];
			_anim.SetTrigger( trigger );
			_state = state;
		}

		/// <summary>
		/// Goes through the menus directly rather than via the type table, so it works even for
		/// menus whose type is duplicated.
		/// </summary>
		public void setActiveAll( bool enable ) {
			if( _menus == null ) { return; }

			for( int i=0; i<_menus.Length; ++i ) {
				Selectable menu = _menus[i].menu;
				setActive( menu, enable );
			}
		}

		/// <summary>
		/// Resolves the control by type; an unknown type yields null, which the private overload
		/// ignores.
		/// </summary>
		public void setActive( Inspector.MENU_TYPE menuType, bool enable ) {
			Selectable menu = getMenu<Selectable>( menuType );
			setActive( menu, enable );
		}

		// 有効化、無効化
		private void setActive( Selectable menu, bool enable ) {
			// interactable doubles as the current visibility state. If it already equals enable,
			// alpha, layout and order are left alone, so the initial interactable flags must match
			// what is shown.
			if( menu == null ) { return; }
			if( menu.interactable == enable ) { return; }

			// ドロップダウンのみ特殊処理
			Dropdown d = menu as Dropdown;
			// Dropdowns also get Show or Hide called on their option list.
			if( d != null ) {
				if( enable ) {
					d.Show();
				}else {
					d.Hide();
				}
			}


			// 見た目を設定
			float a = (float)ACTIVE_ALPHA[enable];
			Graphic[] gs = menu.GetComponentsInChildren<Graphic>();
			foreach( Graphic g in gs ) {
				if( g == null ) { continue; }
				Color col = g.color;
				col.a = a;
				g.color = col;
			}

			// レイアウトシステムによる見た目設定を除外
			LayoutElement layoutElem = menu.GetComponent<LayoutElement>();
			// A disabled control leaves the layout, so hidden menus take no space in the panel.
			if( layoutElem != null ) {
				layoutElem.ignoreLayout = !enable;
			}

			// 子の中で最後に描画するように設定
			if( enable ) {
				// Moving an enabled control to the end of its siblings draws it over the others
				// and places it last in the layout.
				menu.transform.SetAsLastSibling();
			}

			// Set last, because the early-return check at the top compares against the previous
			// value.
			menu.interactable = enable;
		}
	}



}
