/*
 * Defines the fixed list of map resource type names. A name's position in MAP_RESOURCE_TYPE_TABLE
 * is the number stored in a ResourceTypeHandle, and matching string constants let code compare
 * names without spelling them out. ResourceTypeHandle pairs that number with a flag that chooses
 * between this list and the statue list in StatueDataTable. getResourceType turns a handle back
 * into a name and gives an empty string when the chosen list rejects the number. The asset itself
 * serializes block pack names and an array of string-keyed ResourceInfo pairs (pack index, prefab
 * paths, UV animation entries, flag bits), exposed through getter-only properties.
 */
using UnityEngine;

/// <summary>
/// マップ用リソースを扱うScriptableObjectデータ
/// </summary>
public class MapResourceData : ScriptableObject
{
	//====================================================================================================
	// 情報定義
	//====================================================================================================
	/// <summary>
	/// 無効なリソースタイプインデックス
	/// </summary>
	public const int INVALID_RESOURCE_TYPE_INDEX = -1;
	//--------------------------------------------------
	/// <summary>
	/// マップリソースの種類
	/// 【重要】
	///この内容を変更する場合は、新しいタイプを最後尾に追加するだけにしてください。
	///中間あたりに挿入すると、今まで登録していたデータがずれるので使い物になりません。
	///どうしても中間あたりに挿入しなければならない場合は、各プレハブのmapResourceTypeを再度アサインしなければなりません。
	/// </summary>
	public static readonly string[] MAP_RESOURCE_TYPE_TABLE =
	{
		/*|| [因果システム：効果発生] ||*/
			"PRESSURE",					// PRESSURE...感圧板	
			"END_0_5",					// END_0_5...終止岩1/2
			"END_1",					// END_1...終止岩
			"HARD_A_0_5",				// HARD_A_0_5...硬質チューブ1/2
			"HARD_A_1",					// HARD_A_1...硬質チューブ
			"HARD_B_0_5",				// HARD_B_0_5...硬質ブロック1/2
			"HARD_B_1",					// HARD_B_1...硬質ブロック
			"HARD_C_0_5",				// HARD_C_0_5...硬質ブロック1/2・穴あり
			"HARD_C_1",					// HARD_C_1...硬質ブロック・穴あり
			"PILLAR_A_0_5",				// PILLAR_A_0_5...円柱1/2
			"PILLAR_A_1",				// PILLAR_A_1...円柱
			"SOFT_FLOOR_0_5",			// SOFT_FLOOR_0_5...緩床1/2
			"SOFT_FLOOR_1",				// SOFT_FLOOR_1...緩床
			"SOFT_BLOCK_0_5",			// SOFT_BLOCK_0_5...緩ブロック1/2
			"SOFT_BLOCK_1",				// SOFT_BLOCK_1...緩ブロック
			"FLOATING_A_0_5",			// FLOATING_A_0_5...浮床1/2
			"FLOATING_A_1",				// FLOATING_A_1...浮床
			"SLOPE",					// SLOPE...傾斜
			"MAGNET",					// MAGNET...磁石
			"TRAMPOLINE_A_0_5",			// TRAMPOLINE_A_0_5...跳躍板1/2
			"TRAMPOLINE_A_1",			// TRAMPOLINE_A_1...跳躍板
			"ENEMY_GATE_A_0_5",			// ENEMY_GATE_A_0_5...敵ゲート1/2
			"ENEMY_GATE_A_1",			// ENEMY_GATE_A_1...敵ゲート
			"OPEN_GOAL_SWITCH_0_5",		// OPEN_GOAL_SWITCH_0_5...解除スイッチ1/2
			"OPEN_GOAL_SWITCH_1",		// OPEN_GOAL_SWITCH_1...解除スイッチ
			"SHAFT_SWITCH_A_0_5",		// SHAFT_SWITCH_A_0_5...シャフトスイッチ1/2
			"SHAFT_SWITCH_A_1",			// SHAFT_SWITCH_A_1...シャフトスイッチ
			"SHAFT_BLOCK_HORIZONTAL_A",	// SHAFT_BLOCK_HORIZONTAL_A...シャフトブロック(横
			"SHAFT_BLOCK_VERTICAL_A",	// SHAFT_BLOCK_VERTICAL_A...シャフトブロック(縦
			"SHAFT_SWITCH_B_0_5",		// SHAFT_SWITCH_B_0_5...シャフトスイッチ1/2
			"SHAFT_SWITCH_B_1",			// SHAFT_SWITCH_B_1...シャフトスイッチ
			"SHAFT_BLOCK_HORIZONTAL_B",	// SHAFT_BLOCK_HORIZONTAL_B...シャフトブロック(横
			"SHAFT_BLOCK_VERTICAL_B",	// SHAFT_BLOCK_VERTICAL_B...シャフトブロック(縦
			"SHAFT_SWITCH_C_0_5",		// SHAFT_SWITCH_C_0_5...シャフトスイッチ1/2
			"SHAFT_SWITCH_C_1",			// SHAFT_SWITCH_C_1...シャフトスイッチ
			"SHAFT_BLOCK_HORIZONTAL_C",	// SHAFT_BLOCK_HORIZONTAL_C...シャフトブロック(横
			"SHAFT_BLOCK_VERTICAL_C",	// SHAFT_BLOCK_VERTICAL_C...シャフトブロック(縦
			"SLIPPERY_FLOOR_A_0_5",		// SLIPPERY_FLOOR_A_0_5...滑床1/2
			"SLIPPERY_FLOOR_A_1",		// SLIPPERY_FLOOR_A_1...滑床
			"MOVE_FLOOR",				// MOVE_FLOOR...動床
		/*|| [因果システム：オブジェクト生成] ||*/
			"BELT_CONVEYOR_BEGIN_A",		// BELT_CONVEYOR_BEGIN_A...ベルトコンベア始点A
			"BELT_CONVEYOR_A",				// BELT_CONVEYOR_A...ベルトコンベアA
			"BELT_CONVEYOR_END_A",			// BELT_CONVEYOR_END_A...ベルトコンベア終点A
			"BELT_CONVEYOR_CORNER_L_A",		// BELT_CONVEYOR_CORNER_L_A...ベルトコンベアL角A
			"BELT_CONVEYOR_CORNER_R_A",		// BELT_CONVEYOR_CORNER_R_A...ベルトコンベアR角A
			"BELT_CONVEYOR_BEGIN_B",			// BELT_CONVEYOR_BEGIN_B...ベルトコンベア始点B
			"BELT_CONVEYOR_B",				// BELT_CONVEYOR_B...ベルトコンベアB
			"BELT_CONVEYOR_END_B",			// BELT_CONVEYOR_END_B...ベルトコンベア終点B
			"BELT_CONVEYOR_CORNER_L_B",		// BELT_CONVEYOR_CORNER_L_B...ベルトコンベアL角B
			"BELT_CONVEYOR_CORNER_R_B",		// BELT_CONVEYOR_CORNER_R_B...ベルトコンベアR角B
			"BELT_CONVEYOR_BEGIN_C",		// BELT_CONVEYOR_BEGIN_C...ベルトコンベア始点C
			"BELT_CONVEYOR_C",				// BELT_CONVEYOR_C...ベルトコンベアC
			"BELT_CONVEYOR_END_C",			// BELT_CONVEYOR_END_C...ベルトコンベア終点C
			"BELT_CONVEYOR_CORNER_L_C",		// BELT_CONVEYOR_CORNER_L_C...ベルトコンベアL角C
			"BELT_CONVEYOR_CORNER_R_C",		// BELT_CONVEYOR_CORNER_R_C...ベルトコンベアR角C
	};
	/// <summary>
	/// 必ずMAP_RESOURCE_TYPE_TABLEの指定のインデックス番号と同じにしてください
	/// 【重要】
	///この内容を変更する場合は、新しいタイプを最後尾に追加するだけにしてください。
	///中間あたりに挿入すると、今まで登録していたデータがずれるので使い物になりません。
	///どうしても中間あたりに挿入しなければならない場合は、各プレハブのmapResourceTypeを再度アサインしなければなりません。
	/// </summary>
	public struct MAP_RESOURCE_TYPE
	{
		/*|| [因果システム：効果発生] ||*/
		public const string PRESSURE 							= "PRESSURE";					// PRESSURE...感圧板	
		/// <summary>
		/// These constants hold the same strings in the same order as MAP_RESOURCE_TYPE_TABLE, so
		/// PRESSURE is index 0 and END_0_5 is index 1. getResourceType on a non-statue handle with
		/// index 1 returns a string equal to this constant.
		/// </summary>
		public const string END_0_5 							= "END_0_5";					// END_0_5...終止岩1/2
		public const string END_1 								= "END_1";						// END_1...終止岩
		public const string HARD_A_0_5 							= "HARD_A_0_5";					// HARD_A_0_5...硬質チューブ1/2
		public const string HARD_A_1 							= "HARD_A_1";					// HARD_A_1...硬質チューブ
		public const string HARD_B_0_5 							= "HARD_B_0_5";					// HARD_B_0_5...硬質ブロック1/2
		public const string HARD_B_1 							= "HARD_B_1";					// HARD_B_1...硬質ブロック
		public const string HARD_C_0_5 							= "HARD_C_0_5";					// HARD_C_0_5...硬質ブロック1/2・穴あり
		public const string HARD_C_1 							= "HARD_C_1";					// HARD_C_1...硬質ブロック・穴あり
		public const string PILLAR_A_0_5 						= "PILLAR_A_0_5";				// PILLAR_A_0_5...円柱1/2
		public const string PILLAR_A_1							= "PILLAR_A_1";					// PILLAR_A_1...円柱
		/// <summary>
		/// The SOFT_FLOOR and SOFT_BLOCK constant names carry an A that their values do not.
		/// SOFT_FLOOR_A_0_5 holds "SOFT_FLOOR_0_5", the entry at table index 11, so comparisons
		/// with getResourceType results still match the table strings.
		/// </summary>
		public const string SOFT_FLOOR_A_0_5 					= "SOFT_FLOOR_0_5";				// SOFT_FLOOR_0_5...緩床1/2
		public const string SOFT_FLOOR_A_1 						= "SOFT_FLOOR_1";				// SOFT_FLOOR_1...緩床
		public const string SOFT_BLOCK_A_0_5 					= "SOFT_BLOCK_0_5";				// SOFT_BLOCK_0_5...緩ブロック1/2
		public const string SOFT_BLOCK_A_1 						= "SOFT_BLOCK_1";				// SOFT_BLOCK_1...緩ブロック
		public const string FLOATING_A_0_5 						= "FLOATING_A_0_5";				// FLOATING_A_0_5...浮床1/2
		public const string FLOATING_A_1 						= "FLOATING_A_1";				// FLOATING_A_1...浮床
		public const string SLOPE 								= "SLOPE";						// SLOPE...傾斜
		public const string MAGNET 								= "MAGNET";						// MAGNET...磁石
		public const string TRAMPOLINE_A_0_5 					= "TRAMPOLINE_A_0_5";			// TRAMPOLINE_A_0_5...跳躍板1/2
		public const string TRAMPOLINE_A_1 						= "TRAMPOLINE_A_1";				// TRAMPOLINE_A_1...跳躍板
		public const string ENEMY_GATE_A_0_5 					= "ENEMY_GATE_A_0_5";			// ENEMY_GATE_A_0_5...敵ゲート1/2
		public const string ENEMY_GATE_A_1 						= "ENEMY_GATE_A_1";				// ENEMY_GATE_A_1...敵ゲート
		public const string OPEN_GOAL_SWITCH_0_5 				= "OPEN_GOAL_SWITCH_0_5";		// OPEN_GOAL_SWITCH_0_5...解除スイッチ1/2
		public const string OPEN_GOAL_SWITCH_1					= "OPEN_GOAL_SWITCH_1";			// OPEN_GOAL_SWITCH_1...解除スイッチ
		public const string SHAFT_SWITCH_A_0_5 					= "SHAFT_SWITCH_A_0_5";			// SHAFT_SWITH_A_0_5...シャフトスイッチ1/2
		public const string SHAFT_SWITCH_A_1 					= "SHAFT_SWITCH_A_1";			// SHAFT_SWITH_A_1...シャフトスイッチ
		public const string SHAFT_BLOCK_HORIZONTAL_A 			= "SHAFT_BLOCK_HORIZONTAL_A";	// SHAFT_BLOCK_HORIZONTAL_A...シャフトブロック(横
		public const string SHAFT_BLOCK_VERTICAL_A 				= "SHAFT_BLOCK_VERTICAL_A";		// SHAFT_BLOCK_VERTICAL_A...シャフトブロック(縦
		public const string SHAFT_SWITCH_B_0_5 					= "SHAFT_SWITCH_B_0_5";			// SHAFT_SWITH_B_0_5...シャフトスイッチ1/2
		public const string SHAFT_SWITCH_B_1 					= "SHAFT_SWITCH_B_1";			// SHAFT_SWITH_B_1...シャフトスイッチ
		public const string SHAFT_BLOCK_HORIZONTAL_B 			= "SHAFT_BLOCK_HORIZONTAL_B";	// SHAFT_BLOCK_HORIZONTAL_B...シャフトブロック(横
		public const string SHAFT_BLOCK_VERTICAL_B 				= "SHAFT_BLOCK_VERTICAL_B";		// SHAFT_BLOCK_VERTICAL_B...シャフトブロック(縦
		public const string SHAFT_SWITCH_C_0_5 					= "SHAFT_SWITCH_C_0_5";			// SHAFT_SWITH_C_0_5...シャフトスイッチ1/2
		public const string SHAFT_SWITCH_C_1 					= "SHAFT_SWITCH_C_1";			// SHAFT_SWITH_C_1...シャフトスイッチ
		public const string SHAFT_BLOCK_HORIZONTAL_C 			= "SHAFT_BLOCK_HORIZONTAL_C";	// SHAFT_BLOCK_HORIZONTAL_C...シャフトブロック(横
		public const string SHAFT_BLOCK_VERTICAL_C 				= "SHAFT_BLOCK_VERTICAL_C";		// SHAFT_BLOCK_VERTICAL_C...シャフトブロック(縦
		public const string SLIPPERY_FLOOR_A_0_5 				= "SLIPPERY_FLOOR_A_0_5";		// SLIPPERY_FLOOR_A_0_5...滑床1/2
		public const string SLIPPERY_FLOOR_A_1 					= "SLIPPERY_FLOOR_A_1";			// SLIPPERY_FLOOR_A_1...滑床
		/// <summary>
		/// MOVE_FLOOR is index 39, the last of the effect group. The object-generation group that
		/// follows starts at index 40 with BELT_CONVEYOR_BEGIN_A.
		/// </summary>
		public const string MOVE_FLOOR 							= "MOVE_FLOOR";					// MOVE_FLOOR...動床
		/*|| [因果システム：オブジェクト生成] ||*/
		public const string BELT_CONVEYOR_BEGIN_A 				= "BELT_CONVEYOR_BEGIN_A";		// BELT_CONVEYOR_BEGIN_A...ベルトコンベア始点A
		/// <summary>
		/// BELT_CONVEYOR_A is index 41; each conveyor set A, B and C takes five consecutive
		/// indices: begin, straight, end, left corner, right corner.
		/// </summary>
		public const string BELT_CONVEYOR_A 					= "BELT_CONVEYOR_A";			// BELT_CONVEYOR_A...ベルトコンベアA
		public const string BELT_CONVEYOR_END_A 				= "BELT_CONVEYOR_END_A";		// BELT_CONVEYOR_END_A...ベルトコンベア終点A
		public const string BELT_CONVEYOR_CORNER_L_A 			= "BELT_CONVEYOR_CORNER_L_A";	// BELT_CONVEYOR_CORNER_L_A...ベルトコンベアL角A
		public const string BELT_CONVEYOR_CORNER_R_A 			= "BELT_CONVEYOR_CORNER_R_A";	// BELT_CONVEYOR_CORNER_R_A...ベルトコンベアR角A
		public const string BELT_CONVEYOR_BEGIN_B 				= "BELT_CONVEYOR_BEGIN_B";		// BELT_CONVEYOR_BEGIN_B...ベルトコンベア始点B
		public const string BELT_CONVEYOR_B 					= "BELT_CONVEYOR_B";			// BELT_CONVEYOR_B...ベルトコンベアB
		public const string BELT_CONVEYOR_END_B 				= "BELT_CONVEYOR_END_B";		// BELT_CONVEYOR_END_B...ベルトコンベア終点B
		public const string BELT_CONVEYOR_CORNER_L_B 			= "BELT_CONVEYOR_CORNER_L_B";	// BELT_CONVEYOR_CORNER_L_B...ベルトコンベアL角B
		public const string BELT_CONVEYOR_CORNER_R_B 			= "BELT_CONVEYOR_CORNER_R_B";	// BELT_CONVEYOR_CORNER_R_B...ベルトコンベアR角B
		public const string BELT_CONVEYOR_BEGIN_C 				= "BELT_CONVEYOR_BEGIN_C";		// BELT_CONVEYOR_BEGIN_C...ベルトコンベア始点C
		public const string BELT_CONVEYOR_C 					= "BELT_CONVEYOR_C";			// BELT_CONVEYOR_C...ベルトコンベアC
		public const string BELT_CONVEYOR_END_C 				= "BELT_CONVEYOR_END_C";		// BELT_CONVEYOR_END_C...ベルトコンベア終点C
		public const string BELT_CONVEYOR_CORNER_L_C 			= "BELT_CONVEYOR_CORNER_L_C";	// BELT_CONVEYOR_CORNER_L_C...ベルトコンベアL角C
		/// <summary>
		/// BELT_CONVEYOR_CORNER_R_C is index 54, the last of 55 entries, so a type appended to both
		/// lists would receive index 55.
		/// </summary>
		public const string BELT_CONVEYOR_CORNER_R_C 			= "BELT_CONVEYOR_CORNER_R_C";	// BELT_CONVEYOR_CORNER_R_C...ベルトコンベアR角C
	}
	/// <summary>
	/// マップに関するフラグ  
	/// </summary>
	public enum MAP_RES_FLG
	{
		/// <summary>
		/// The only member, with the value 0.
		/// </summary>
		IS_VISIBLE	,	// 0 : 表示ON/OFF
	}
	//--------------------------------------------------
	/// <summary>
	/// リソースインデックスペア  
	/// </summary>
	[System.Serializable]
	public class MapObjectPair : InspectorSerializeUtility.AbstractKeyValuePair<string, ResourceInfo>{}
	/// <summary>
	/// 情報  
	/// </summary>
	[System.Serializable]
	public struct ResourceTypeHandle
	{
		/// <summary>
		/// Position in MAP_RESOURCE_TYPE_TABLE when isStatue is false, or in
		/// StatueDataTable.STATUE_RESOURCE_TYPE_TABLE when it is true; INVALID_RESOURCE_TYPE_INDEX
		/// (-1) marks no resource.
		/// </summary>
		public int	index;			//種類
		/// <summary>
		/// Chooses which of the two name lists index refers to, so the same number names different
		/// types depending on this flag.
		/// </summary>
		public bool	isStatue;		//true:銅像かどうか
		/// <summary>
		/// INVALID_RESOURCE_TYPE_HANDLE is built through this constructor with (-1, false).
		/// </summary>
		public ResourceTypeHandle(int index, bool isStatue)
		{
			this.index		= index;
			this.isStatue	= isStatue;
		}
		/// <summary>
		/// 有効であるかどうか
		/// </summary>
		public bool isValid()
		{
			// Only -1 counts as invalid, so an index such as 55 or -2 passes here even though it
			// lies outside MAP_RESOURCE_TYPE_TABLE's 55 entries. A zero-initialised handle, such
			// as a default struct, has index 0 and isStatue false, so it is valid and names
			// PRESSURE. An empty slot has to be set to INVALID_RESOURCE_TYPE_HANDLE explicitly.
			return index != INVALID_RESOURCE_TYPE_INDEX;
		}
	}
	/// <summary>
	/// データ情報  
	/// </summary>
	[System.Serializable]
	public struct ResourceInfo
	{
		// パックインデックス
		// ※マップ編集時にbpckパスを検索しやすくするため、MapResourceDataに直に追加
		public int		packIndex;
		
		// ブロックモデルパスPrefabPath
		public string	prefabPath;

		// アタッチするプレハブパス
		public string	attachPrefabPath;

		//UV値を動かすアニメーションの情報
		public UVAnimationData[] uvAnimData;

		// マップリソースのフラグ群
		public Bit32	mapResFlgs;
	}
	/// <summary>
	/// UVアニメーションする材質と速度  
	/// </summary>
	[System.Serializable]
	public struct UVAnimationData
	{
		/// <summary>
		/// Names the material the UV animation applies to; speed beside it holds one value per UV
		/// axis.
		/// </summary>
		public string		materialName;
		public Vector2		speed;
	}
	//--------------------------------------------------
	//====================================================================================================
	// フィールド変数
	//====================================================================================================
	// パック情報
	[SerializeField]
	private string[]				_blockPackNames;
		
	// マップリソース情報
	[SerializeField]
	private MapResourceData.MapObjectPair[]	_mapResources;
	//====================================================================================================
	// プロパティ
	//====================================================================================================
	public string[]					blockPackNames	{get{ return _blockPackNames;}}
	/// <summary>
	/// This property and blockPackNames return the serialized arrays themselves, not copies, so a
	/// change to an element through them changes this asset's data.
	/// </summary>
	public MapObjectPair[]			mapResources	{get{ return _mapResources;}}
	//====================================================================================================
	// クラスメソッド
	//====================================================================================================
	/// <summary>
	/// 指定のインデックスの種類名を返す  
	/// </summary>
	public static string getResourceType( ResourceTypeHandle handle )
	{
		// Reads the index once and picks the list by isStatue. Example: (2, false) gives "END_1",
		// while INVALID_RESOURCE_TYPE_HANDLE, with index -1, is rejected by isValidIndex and gives
		// an empty string.
		int index = handle.index;
		if ( handle.isStatue )
		{
			// For statue handles the check and the lookup use StatueDataTable's list, so an index
			// that is valid for the map list can still fail here, and the reverse.
			if ( StatueDataTable.STATUE_RESOURCE_TYPE_TABLE.isValidIndex( index ) )
				return StatueDataTable.STATUE_RESOURCE_TYPE_TABLE[index];
		}
		else
		{
			if ( MAP_RESOURCE_TYPE_TABLE.isValidIndex( index ) )
				return MAP_RESOURCE_TYPE_TABLE[index];
		}
		// An empty string is returned for any index the chosen list rejects; no exception is
		// thrown.
		return string.Empty;
	}
	
	/// <summary>
	/// 無効なハンドル情報
	/// </summary>
	public static readonly ResourceTypeHandle INVALID_RESOURCE_TYPE_HANDLE = new ResourceTypeHandle( INVALID_RESOURCE_TYPE_INDEX, false );
}
