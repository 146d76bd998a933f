/*
 * Defines the condition objects an NPC uses to test its situation; each one answers a yes/no
 * question through isEnable(NPC). Most read the NPC's player cell index, the InfluenceMap node at
 * that index and the nodes linked to it by direction, or the per-direction summaries in curMapInfo
 * and aroundMapInfos that the NPC keeps. NPCConditionAnd and NPCConditionOr hold other conditions
 * and evaluate them in array order with short-circuiting, so conditions can be nested into trees.
 * Several conditions walk the influence map step by step along a direction, some also branching
 * right and left at each step. Most return false on a null NPC or when the player's cell has no
 * influence node; NPCConditionExistInRange is the one that writes to its own field during
 * evaluation.
 */
using UnityEngine;

/// <summary>
/// 条件式のANDクラス
/// </summary>
public class NPCConditionAnd : INPCCondition {

  //--------------------------------------------------------------------------------
  // 変数
  //--------------------------------------------------------------------------------

  /// <summary> 使用するNPC条件 </summary>
  private INPCCondition[] _conditions;


  //--------------------------------------------------------------------------------
  // 関数
  //--------------------------------------------------------------------------------

  /// <summary> コンストラクタ </summary>
  public NPCConditionAnd(INPCCondition[] conditions) {
    // The array reference is kept as given, so later changes the caller makes to that array's
    // entries change what this condition evaluates.
    _conditions = conditions;
  }

  /// <summary> 条件が成立するならTrue </summary>
  public bool isEnable(NPC npc) {
    // A null array fails, but an empty array passes because the loop never runs: {} gives true,
    // while null gives false.
    if (_conditions == null) {
      return false;
    }
    for (int i=0; i<_conditions.Length; i++) {
      INPCCondition condition = _conditions[i];
      // Null entries count as satisfied, so {null, A} with A true gives true. Evaluation stops at
      // the first failing entry, and later entries are never called; this matters for conditions
      // with side effects such as a random draw.
      if (condition == null || condition.isEnable(npc)) {
        // 条件なし、または成立しているなら次へ
        continue;
      }
      // 条件失敗
      return false;
    }
    return true;
  }
}

/// <summary>
/// NPCがマス目の中央近くならTrueを返す条件クラス
/// </summary>
public class NPCConditionAroundCenter : INPCCondition {

  //--------------------------------------------------------------------------------  
  // 変数
  //--------------------------------------------------------------------------------

  /// <summary> 中央から閾値 </summary>
  private float _thresholdSquare;


  // 演算子 ///////////////////////////////////////////////////////////////////////////

  /// <summary> コンストラクタ </summary>
  /// <params name="threshold"> 中央から閾値 </params>
  public NPCConditionAroundCenter(float threshold) {
    // The threshold is stored squared so isEnable can compare against sqrMagnitude without a
    // square root; a threshold of 0.5 is stored as 0.25, and a negative threshold squares to the
    // same value as its positive.
    _thresholdSquare = Mathf.Pow(threshold, 2);
  }
  
  /// <summary> 判定 </summary>
  /// <return> True=条件成立 </return>
  public bool isEnable(NPC npc) {
    // The world position is snapped to a cell index and mapped back to that cell's position
    // through indexToPos; the difference between the two is the offset from the cell's reference
    // point.
    Vector3     pos = npc.player.pos;
    IntVector3  vec = MapUtility.posToIndex(pos);
    Vector3     dis = MapUtility.indexToPos(vec) - pos;
    // All three axes take part in the distance, so a vertical offset also counts; with threshold
    // 0.5, an offset of (0.3, 0, 0.4) has sqrMagnitude 0.25 and passes exactly at the limit.
    return dis.sqrMagnitude <= _thresholdSquare;
  }
}

/// <summary>
/// BombのReachを1マスでも遮るブロックが存在するならTrueを返すクラス
/// </summary>
public class NPCConditionBlockInReachFire : INPCCondition {
  
  //--------------------------------------------------------------------------------
  // 列挙型
  //--------------------------------------------------------------------------------
  
  /// <summary> 検索オプション </summary>
  public enum SEARCH_OPTION {
    /// <summary>
    /// Used as a bit index into _searchOption; as the first enum member its value is 0, so it tests
    /// bit 0.
    /// </summary>
    VANISH,   // 爆風以外で消えるものを対象にする
  }


  //--------------------------------------------------------------------------------
  // 変数
  //--------------------------------------------------------------------------------
  
  /// <summary> 検索オプション </summary>
  private Bit32 _searchOption = new Bit32();
  
  
  //--------------------------------------------------------------------------------
  // 関数
  //--------------------------------------------------------------------------------
  
  /// <summary> コンストラクタ </summary>
  public NPCConditionBlockInReachFire(Bit32 searchOption=new Bit32()) {
    // Bit32 is a value type here, since a parameterless new Bit32() is accepted as a default
    // argument, so the condition keeps its own copy of the options.
    _searchOption       = searchOption;
  }
  
  /// <summary> 判定 </summary>
  /// <return> True=条件成立 </return>
  public bool isEnable(NPC npc) {
    // NPC操作が無効ならreturn
    if (npc == null) {
      return false;
    }

    InfluenceMap  map   = npc.influenceMap;
    Player        player= npc.player;
    // Firepower doubles as the blast length in cells, and it caps how many cells each direction
    // search examines.
    int           range = player.status.firepower; // 爆風の距離 = 火力
    IntVector3    pidx  = player.idx;              // プレイヤーの位置
    InfluenceMap.Node influNode = map.getNode(pidx);
    
    // InfluenceMap上にも存在しなければ
    if (influNode == null) {
      return false;
    }

    // Each direction in MapDef.DIRS is searched from the node next to the player, and the first
    // direction that finds a qualifying block ends the check with true.
    for (int i = 0; i < MapDef.DIRS.Length; ++i) {
      MapDef.DIR dir = MapDef.DIRS[i];
      if (isExistBreakableBlock(npc.map, pidx, influNode.getLinkedNode(dir), dir, range)) {
        return true;
      }
    }

    return false;
  }
  
  /// <summary> リーチを遮るブロックがあるか </summary>
  private bool isExistBreakableBlock(
    Map               map, 
    IntVector3        prevIdx,
    InfluenceMap.Node node,
    MapDef.DIR        dir,
    int               distance
  ) {
    // 距離0以下
    if (distance <= 0) {
      // The distance check comes before the null check, so with firepower 0 no cell at all is
      // examined, not even the fallback cell.
      return false;
    }
 
    // プレイヤーからみた直近の直線上を判定
    if (node == null) {
      // When the influence map has no node in this direction, the map cell one step past the last
      // examined index is still checked directly, and the search ends there. With firepower 3,
      // nodes at steps 1 and 2, and none at step 3, the cell at step 3 is read from the Map
      // instead of the influence map.
      return isExistBreakableBlock(map, prevIdx + MapDef.getVector(dir));
    }
    IntVector3 idx = node.idx;

    // 直下にブロックがあるか
    if (isExistBreakableBlock(map, idx)) {
      // A qualifying block ends the search at once; otherwise the walk continues to the next
      // linked node with one step less of distance. Firepower 2 therefore checks at most two cells
      // per direction.
      return true;
    }

    // 同じの方向を調べる
    return isExistBreakableBlock(map, idx, node.getLinkedNode(dir), dir, distance-1);
  }

  /// <summary> 引数座標に、破壊可能なブロックがあるか </summary>
  private bool isExistBreakableBlock(Map map, IntVector3 idx) {
    Map.MapElement  elem = map.getMapElement(idx);
    // A cell qualifies only if it exists, holds a block, and that block is breakable; a missing
    // cell or an empty one fails.
    if (elem == null || ! elem.isExistBlock || ! elem.block.breakable) {
      return false;
    }
    // 爆風以外で消えるものをビットが立っているのに、消えないブロックなら
    if (_searchOption.isUp((int)SEARCH_OPTION.VANISH) && ! elem.block.isVanishing) {
      return false;
    }
    return true;
  }
}

/// <summary> 
/// 爆弾を投げれる条件のクラス
/// </summary>
public class NPCConditionBombThrowable : INPCCondition {

  //--------------------------------------------------------------------------------
  // 関数
  //--------------------------------------------------------------------------------

  /// <summary> コンストラクタ </summary>
  public NPCConditionBombThrowable() {}

  /// <summary> 条件が成立するならTrue </summary>
  public bool isEnable(NPC npc) {
    if (npc == null) {
      return false;
    }
   
    // The result is the player's isLift flag as it stands, with no other check.
    return npc.player.isLift;
  }

}

/// <summary>
/// 危険条件クラス
/// </summary>
public class NPCConditionDanger : INPCCondition {

  //--------------------------------------------------------------------------------
  // 変数
  //--------------------------------------------------------------------------------

  /// <summary> 検出する座標までの距離 </summary>
  private int _distance;


  //--------------------------------------------------------------------------------
  // 関数
  //--------------------------------------------------------------------------------

  /// <summary> コンストラクタ </summary>
  public NPCConditionDanger(int distance) {
    // The distance sets how many steps the scan goes from each neighbouring node, counting the
    // neighbour itself as the first step.
    _distance = distance;
  }

  /// <summary> 判定 </summary>
  public bool isEnable(NPC npc) {
    if (npc == null) {
      return false;
    }
    // The player's own node is checked first, then a branching scan starts from each linked
    // neighbour; a missing start node gives false.
    InfluenceMap.Node startNode = npc.influenceMap.getNode(npc.player.idx);
    if (startNode == null) {
      return false;
    }
    // 自身の座標が危険地帯であるか
    if (isDanger(startNode)) {
      return true;
    }
    // 周囲が危険地帯であるか
    for (int i=0; i<MapDef.DIRS.Length; i++) {
      MapDef.DIR  dir   = MapDef.DIRS[i];
      if (! isDanger(startNode.getLinkedNode(dir), dir, _distance)) {
        continue;
      }
      return true;
    }
    return false;
  }


  //--------------------------------------------------------------------------------
  // 非公開関数
  //--------------------------------------------------------------------------------

  /// <summary> 危険地帯かどうか </summary>
  /// <params name="node"> 対象のノード </params>
  /// <return>   True=危険地帯 </return>
  private bool isDanger(InfluenceMap.Node node) {
    if (node == null) {
      return false;
    }

    // 影響の有無
    if (node.bomb != null) {
      // A bomb recorded on the influence node marks the cell as dangerous even if the map element
      // shows nothing.
      return true;
    }
   
    // 上する要素がなければ
    Map.MapElement elem = node.elem;
    if (elem == null) {
      return false;
    }
    // MapElement上に爆弾/爆風が存在しているかの判定、InfluenceMap上の影響を確認するのと同じこと
    return node.bomb != null || elem.isExistBomb()  || elem.isExplosion;
  }

  /// <summary> 指定した方向をdistance分走査し、危険地帯があるか </summary>
  /// <params name="node"> 対象のノード </params>
  /// <params name="dir"> 探索する方向 </params>
  /// <params name="distance"> 探索する距離 </params>
  /// <return>   True=危険地帯あり </return>
  private bool isDanger(InfluenceMap.Node node, MapDef.DIR dir, int distance) {
   
    // Reaching zero stops the scan before the node is looked at. With distance 1, only the
    // neighbour itself is checked; its onward calls arrive with 0 and return at once.
    if (node == null || distance <= 0) {
      return false;
    }
   
    // 自身が影響を受けているか
    if (isDanger(node)) {
      return true;
    }
   
    // targetDir方向を再帰探索
    int nextDistance = distance - 1;
    // Each visited node branches forward, right and left, so the work grows about threefold per
    // step: distance 3 checks up to 1 + 3 + 9 = 13 nodes per starting direction. A node can be
    // reached by more than one path and checked more than once.
    if (isDanger(node.getLinkedNode(dir), dir, nextDistance)) {
      return true;
    }
   
    // targetDir方向から見て、右側方向の探索
    MapDef.DIR right = MapDef.rotateRight(dir, 1);
    // rotateRight and rotateLeft with a count of 1 turn the scan direction by one step of MapDef's
    // direction order, and the turned branch then continues in its new direction.
    if (isDanger(node.getLinkedNode(right), right, nextDistance)) {
      return true;
    }

    // targetDir方向から見て、左側方向の探索
    MapDef.DIR left = MapDef.rotateLeft(dir, 1);
    if (isDanger(node.getLinkedNode(left), left, nextDistance)) {
      return true;
    }
    return false;
  }

}


/// <summary>
/// NPCが現在地のアイテムの取得が利便であるならTrueを返す条件クラス
/// </summary> 
public class NPCConditionEffectableItem : INPCCondition {

  //--------------------------------------------------------------------------------  
  // 関数
  //--------------------------------------------------------------------------------

  /// <summary> コンストラクタ </summary>
  public NPCConditionEffectableItem() {}

  /// <summary> 条件が成立するならTrue </summary>
  public bool isEnable(NPC npc) {
    if (npc == null) {
      return false;
    }
    // The current position's summary supplies the nearest item; a missing summary or no positive
    // item gives false.
    NPC.AbstractMapInfo mapInfo = npc.curMapInfo;
    if (mapInfo == null) {
      return false;
    }

    // 最も近い正の値のアイテムを取得する
    Item item = mapInfo.nearestPositiveItem;
    if (item == null) {
      return false;
    }
    // The final decision is left to the NPC's own preference for this item type, so a nearby item
    // the NPC does not want fails the condition.
    return npc.isWantAcquireItem(item.type);
  }

}

/// <summary>
/// 現在地が脱出可能ならTrueを返す条件クラス
/// </summary>
public class NPCConditionEscapable : INPCCondition {

  //--------------------------------------------------------------------------------
  // 関数
  //--------------------------------------------------------------------------------

  /// <summary> コンストラクタ </summary>
  public NPCConditionEscapable() {}

  /// <summary> 条件が成立するならTrue </summary>
  public bool isEnable(NPC npc) {
    if (npc == null) {
      return false;
    }
    // Reads the escapable flag precomputed for the current position.
    return npc.curMapInfo.escapable;
  }
}


/// <summary>
/// 指定の距離の範囲内に物体が存在するか
/// </summary>
public class NPCConditionExistInRange : INPCCondition {

  //-------------------------------------------
  // 列挙型
  //-------------------------------------------
  // 距離のタイプ
  public enum DISTANCE_TYPE {
    /// <summary>
    /// The constructor's distance argument is used as given.
    /// </summary>
    CONSTANT,       // 固定値
    /// <summary>
    /// The distance is replaced by the player's current firepower on every call.
    /// </summary>
    FIRE_POWER,     // firepowerの値
  }


  //--------------------------------------------------------------------------------
  // 変数
  //--------------------------------------------------------------------------------

  /// <summary> 距離のタイプ </summary>
  private DISTANCE_TYPE _distanceType     = DISTANCE_TYPE.CONSTANT;
  /// <summary> 指定距離 </summary>
  private int           _distance         = 0;
  /// <summary> 検出対象オプション </summary>
  private Bit32         _checkTarget      = new Bit32();


  //--------------------------------------------------------------------------------
  // 関数
  //--------------------------------------------------------------------------------

  /// <summary> コンストラクタ </summary>
  public NPCConditionExistInRange(DISTANCE_TYPE distanceType, Bit32 checkTarget, int distance) {
    _distanceType   = distanceType;
    _checkTarget    = checkTarget;
    _distance       = distance;
  }

  /// <summary> 判定 </summary>
  /// <return> True=条件成立 </return>
  public bool isEnable(NPC npc) {
    // NPC制御が無効ならreturn
    if (npc == null) {
      return false;
    }

    InfluenceMap.Node influNode = npc.influenceMap.getNode(npc.player.idx);
    // InfluenceMap上に自身がいなければreturn
    if (influNode == null) {
      return false;
    }
   
    // 自身の座標にターゲットが存在するなら
    if (MapDef.isExistsObj(influNode.elem, _checkTarget)) {
      return true;
    }

    if (_distanceType == DISTANCE_TYPE.FIRE_POWER) {
      // The field is overwritten on each evaluation, so for FIRE_POWER the constructor's distance
      // is never used, and the value tracks whichever NPC was evaluated last.
      _distance = npc.player.status.firepower;
    }

    // 各方向をループを処理
    for (int i=0;i<npc.aroundMapInfos.Length;++i) {
      NPC.AbstractMapInfo mapInfo = npc.aroundMapInfos[i];
      // The index passed on is the cell one step from the player in that summary's direction; only
      // the BLOCK test uses it, through isCross.
      IntVector3  idx =  npc.player.idx + MapDef.getVector(mapInfo.dir);
      if (isExist(idx, mapInfo)) {
        return true;
      }
    }

    return false;
  }
  

  //--------------------------------------------------------------------------------
  // 非公開関数
  //--------------------------------------------------------------------------------

  /// <summary> 指定の座標に目的の物体があるか </summary>
  private bool isExist(IntVector3 idx, NPC.AbstractMapInfo mapInfo) {
    if (mapInfo == null) {
      return false;
    }
    // Each selected target type has its own test, and any one passing is enough. With _distance 2
    // and only BLOCK set, a nearest breakable block 3 away fails, and one 2 away passes only if it
    // also lines up with the neighbouring cell. BOMB ignores distance and passes whenever the
    // summary holds a bomb.
    return 
     (_checkTarget.isUp((int)MapDef.OBJ_TYPE.BLOCK) && mapInfo.isValidBreakableBlockDistance  && mapInfo.breakableBlockDistance <= _distance && isCross(idx, mapInfo.nearestBreakableBlock))   ||
     (_checkTarget.isUp((int)MapDef.OBJ_TYPE.ITEM)  && mapInfo.isValidItemDistance            && mapInfo.positiveItemDistance <= _distance)                                                                                    ||
     (_checkTarget.isUp((int)MapDef.OBJ_TYPE.PLAYER)&& mapInfo.isValidOtherPlayerDistance     && mapInfo.otherPlayerDistance <= _distance)                                                                                     ||
     (_checkTarget.isUp((int)MapDef.OBJ_TYPE.BOMB)  && mapInfo.bomb != null);
  }

  /// <summary> 指定した方向にtargetがいるか、距離を考慮して再起的に探索する </summary>
  private bool isExistInRange(InfluenceMap.Node node, MapDef.DIR dir, int distance) {
    if (node == null || distance <= 0) {
      return false;
    }
    // 自身の座標にターゲットが存在するなら
    if (MapDef.isExistsObj(node.elem, _checkTarget)) {
      return true;
    }

    // dir方向の探索
    int nextDist = distance - 1;
    if (isExistInRange(node.getLinkedNode(dir), dir, nextDist)) {
      return true;
    }

    // dir方向から見て右の探索
    MapDef.DIR right = MapDef.rotateRight(dir, 1);
    if (isExistInRange(node.getLinkedNode(right), right, nextDist)) {
      return true;
    }
    // dir方向から見て左の探索
    MapDef.DIR left = MapDef.rotateLeft(dir, 1);
    if (isExistInRange(node.getLinkedNode(left), left, nextDist)) {
      return true;
    }

    return false;
  }

  /// <summary> 指定座標がblockの縦or横に十字に並んでいるなら </summary>
  /// <params name="idx"> 判定するIDX </params>
  /// <params name="block"> 判定するブロック </params>
  /// <return> True=並んでいる </return>
  private bool isCross(IntVector3 idx, Block block) {
    if (block == null) {
      return false;
    }
    // The index must lie in height between the block's base y and the block's top height at the
    // index's x and z, and share either the block's x or its z. For block index (3,0,5) and idx
    // (3,1,7), x matches, so the result depends on the top height at (3,7) being at least 1.
    return idx.y >= block.index.y && idx.y <= block.getTopHeihtIdxY(idx.x, idx.z) 
      &&  (idx.x == block.index.x || idx.z == block.index.z);
  }

}

/// <summary>
/// 別のプレイヤーが存在するならTrueを返す条件クラス
/// </summary>
public class NPCConditionExistOtherPlayer : INPCCondition {
  
  //--------------------------------------------------------------------------------
  // 関数
  //--------------------------------------------------------------------------------

  /// <summary> コンストラクタ </summary>
  public NPCConditionExistOtherPlayer() {}

  /// <summary> 条件が成立するならTrue </summary>
  public bool isEnable(NPC npc) {
    if (npc == null) {
      return false;
    }

    // Any direction reporting a valid distance to another player is enough, with no limit on that
    // distance; an empty array gives false.
    NPC.AbstractMapInfo[]   aroundMapInfos = npc.aroundMapInfos;
    if (aroundMapInfos == null) {
      return false;
    }
    for (int i=0; i<aroundMapInfos.Length; i++) {
      if (! aroundMapInfos[i].isValidOtherPlayerDistance) {
        continue;
      }
      return true;
    }
    return false;
  }
}


/// <summary>
/// 高さが指定の値かどうか
/// </summary>
public class NPCConditionHeight : INPCCondition {

  //--------------------------------------------------------------------------------
  // 変数
  //--------------------------------------------------------------------------------
  
  /// <summary> 対象の高さ </summary>
  private int                     _height;
  /// <summary> 比較方法 </summary>
  private NPCDef.COMPARISON_TYPE  _comparisonType = NPCDef.COMPARISON_TYPE.EQUAL;


  //--------------------------------------------------------------------------------
  // 関数
  //--------------------------------------------------------------------------------

  /// <summary> コンストラクタ </summary>
  /// <params name="height"> 対象の高さ </params>
  /// <params name="comparisonType"> 比較方法 </params>
  public NPCConditionHeight(int height, NPCDef.COMPARISON_TYPE comparisonType) {
    _height         = height;
    _comparisonType = comparisonType;
  }

  /// <summary> 現在地の高さが比較条件を満たすならTrue </summary>
  /// <params> NPCマネージャー </params>
  /// <return> 条件を満たすならTrue  </return>
  public bool isEnable(NPC npc) {
    // nullチェック
    if (npc == null || npc.influenceMap == null || npc.player == null) {
      return false;
    }

    InfluenceMap.Node node = npc.influenceMap.getNode(npc.player.idx);
    if (node == null) {
      return false;
    }
    // The node's height is compared with the configured value on the left. With _height 2 and
    // GREATER, height 3 passes and height 2 fails; a comparison type outside the six cases gives
    // false.
    int height = node.height;
    switch (_comparisonType) {
    case NPCDef.COMPARISON_TYPE.LESS:           return height <  _height;
    case NPCDef.COMPARISON_TYPE.LESS_EQUAL:     return height <= _height;
    case NPCDef.COMPARISON_TYPE.EQUAL:          return height == _height;
    case NPCDef.COMPARISON_TYPE.NOT_EQUAL:      return height != _height;
    case NPCDef.COMPARISON_TYPE.GREATER:        return height >  _height;
    case NPCDef.COMPARISON_TYPE.GREATER_EQUAL:  return height >= _height;
    };
    return false;
  }
}

/// <summary>
/// 上方のフロア存在するかを判定する
/// </summary>
public class NPCConditionInHigher : INPCCondition {

  //--------------------------------------------------------------------------------
  // 変数
  //--------------------------------------------------------------------------------
  
  /// <summary> 再起的に判定を行う大きさ </summary>
  private int _distance;

  //-------------------------------------------
  // 関数
  //-------------------------------------------
  
  /// <summary> コンストラクタ </summary>
  /// <params name="distance"> 再起的に判定を行う大きさ </params>
  public NPCConditionInHigher(int distance) {
    // The distance is how many nodes each direction walks when looking for a higher floor.
    _distance = distance;
  }

  /// <summary> 判定 </summary>
  /// <return> 成立しているならTrue </return>
  public bool isEnable(NPC npc) {
    // NPC操作が無効ならreturn
    if (npc == null) {
      return false;
    }
    InfluenceMap    map   = npc.influenceMap;
    IntVector3      pidx  = npc.player.idx;
    InfluenceMap.Node node = map.getNode(pidx);
    if (node == null) {
      return false;
    }

    // 各方向を判定
    for (int i=0; i<MapDef.DIRS.Length; ++i) {
      MapDef.DIR dir = MapDef.DIRS[i];
      // 指定の方向にさかのぼって高さの最高値を取得
      int heightMax = getHeightMax(node.getLinkedNode(dir), dir, _distance);
      // The result is false as soon as some direction reaches a node higher than the player's;
      // true means no scanned node in any direction stands higher.
      if (heightMax > node.height) {
        // 上方のフロアが見つかる
        return false;
      }
    }
    return true;
  }

  /// <summary> 指定方向にさかのぼって高さの最高値を取得する </summary>
  /// <params name="node"> 対象のノード </params>
  /// <params name="dir"> 判定する方向 </params>
  /// <params name="distance"> 判定する大きさ </params>
  /// <return> 指定距離内の最高の高さ </return>
  private int getHeightMax(InfluenceMap.Node node, MapDef.DIR dir, int distance) {
    // The maximum starts at 0, so a direction with no walkable node reports 0.
    int heightMax = 0;
    for (; distance > 0; distance--) {
      // The walk stops at a missing node, a missing element or a block, keeping what it has. With
      // distance 3 and heights 1, 2 and then a block, the result is 2.
      if (node == null || node.elem == null || node.elem.isExistBlock) {
        return heightMax;
      }
      heightMax = Mathf.Max(heightMax, node.height);
      node      = node.getLinkedNode(dir);
    }
    return heightMax;
  }

}

/// <summary>
/// NPCが現在地が交差点であるならTrueを返す条件クラス
/// </summary>
public class NPCConditionInJunction : INPCCondition {

  //--------------------------------------------------------------------------------
  // 演算子
  //--------------------------------------------------------------------------------
 
  /// <summary> コンストラクタ </summary>
  public NPCConditionInJunction() {}

  /// <summary> 条件が成立するならTrue </summary>
  public bool isEnable(NPC npc) {
    if (npc == null) {
      return false;
    }
    Player player = npc.player;
    if (player == null) {
      return false;
    }
    InfluenceMap  map = npc.influenceMap;
    if (map == null) {
      return false;
    }
    InfluenceMap.Node influNode = map.getNode(player.idx);
    if (influNode == null) {
      return false;
    }

    // XZ方向に別れ道があるか
    return (
      isEntryable(influNode.getLinkedNode(MapDef.DIR.AXIS_X_MINUS)) || 
      isEntryable(influNode.getLinkedNode(MapDef.DIR.AXIS_X_PLUS))
    ) && (
      isEntryable(influNode.getLinkedNode(MapDef.DIR.AXIS_Z_MINUS)) || 
      isEntryable(influNode.getLinkedNode(MapDef.DIR.AXIS_Z_PLUS))
    );
  }

  /// <summary> 進入可能か判定 </summary>
  private bool isEntryable(InfluenceMap.Node node) {
    // A neighbour is enterable only if its node and element exist and it holds neither a block nor
    // a bomb.
    return node != null && node.elem != null && !node.elem.isExistBlock && !node.elem.isExistBomb();
  }
}

/// <summary>
/// 現在地が開けたエリアであるならTrueを返す条件クラス
/// </summary>
public class NPCConditionInWideLocation : INPCCondition {
  
  //--------------------------------------------------------------------------------
  // 関数
  //--------------------------------------------------------------------------------

  /// <summary> コンストラクタ </summary>
  public NPCConditionInWideLocation() {}

  /// <summary> 条件が成立するならTrue </summary>
  public bool isEnable(NPC npc) {
    if (npc == null) {
      return false;
    }
    InfluenceMap    map     = npc.influenceMap;
    IntVector3      pidx    = npc.player.idx;
    InfluenceMap.Node node  = map.getNode(pidx);
    if (node == null) {
      return false;
    }

    // 現在地の遮蔽スコア
    float curShieldFactor = node.shieldFactor;

    // 周りよりも現在地の遮蔽スコアが高いかどうか
    for (int i=0; i<MapDef.DIRS.Length; i++) {
      InfluenceMap.Node tgtNode = node.getLinkedNode(MapDef.DIRS[i]);
      // Missing neighbours are skipped, so a node with no linked neighbours passes.
      if (tgtNode == null) {
        continue;
      }
      // Only a strictly higher neighbour fails the check, so ties pass: current 2.0 with
      // neighbours 2.0 and 1.5 gives true.
      if (curShieldFactor < tgtNode.shieldFactor) {
        return false;
      }
    }
    return true;
  }
}


/// <summary>
/// リベンジのクールタイムが終わっているかどうか
/// </summary>
public class NPCConditionIsReloadedBomb : INPCCondition {

  //-------------------------------------------
  // 関数
  //-------------------------------------------
  
  /// <summary> コンストラクタ </summary>
  public NPCConditionIsReloadedBomb() {}
  
  /// <summary> 条件が成立するならTrue </summary>
  public bool isEnable(NPC npc) {
    if (npc == null || npc.revengeCart == null) {
      return false;
    }
    
    // The result is the revenge cart's reload state; a missing cart gives false.
    return npc.revengeCart.isReloaded;
  }

}
/// <summary>
/// 現在地の火力範囲内の破壊可能ブロック数が周囲のどの方向以上かを判定するクラス
/// </summary>
public class NPCConditionManyMoreBreakableBlock : INPCCondition {

  //--------------------------------------------------------------------------------
  // 関数
  //--------------------------------------------------------------------------------
  
  /// <summary> コンストラクタ </summary>
  public NPCConditionManyMoreBreakableBlock() {}

  /// <summary> 判定 </summary>
  /// <return> 成立していたらTrueを返す </return>
  public bool isEnable(NPC npc) {
    // 現在地の火力範囲内に破壊可能ブロックがないならreturn
    int breakableBlockCount = npc.curMapInfo.breakableBlockCountInFirepower;
    // No breakable blocks within firepower at the current position gives false before the
    // neighbours are compared.
    if (breakableBlockCount == 0) {
      return false;
    }

    // 各方向を判定
    for (int i=0;i<npc.aroundMapInfos.Length;i++) {
      NPC.AbstractMapInfo mapInfo =  npc.aroundMapInfos[i];
      // Null entries and directions with an equal or lower count are skipped. With a current count
      // of 2 and neighbour counts 1, 2 and 2, the result is true; a neighbour with 3 makes it
      // false.
      if (mapInfo == null ||  mapInfo.breakableBlockCountInFirepower <= breakableBlockCount) {
        continue;
      }
      return false;
    }
    return true;
  }
}

/// <summary>
/// NPCの周りのマップ情報の値に基づいて計算するクラス
/// </summary>
public class NPCConditionMapValue : INPCCondition {


  //--------------------------------------------------------------------------------
  // 列挙型
  //--------------------------------------------------------------------------------

  /// <summary> 処理のタイプ </summary>
  public enum TYPE {
    /// <summary>
    /// Passes when the coefficient evaluated at the current position is strictly positive.
    /// </summary>
    VALID_CUR_VAL,
    /// <summary>
    /// Passes when no neighbour evaluates higher than the current position; ties pass.
    /// </summary>
    LARGER_THEN_AROUND,
    /// <summary>
    /// Passes when any neighbour evaluates strictly positive.
    /// </summary>
    VALID_AROUND_VAL,
  }
  
  //--------------------------------------------------------------------------------
  // 変数
  //--------------------------------------------------------------------------------

  /// <summary> 処理のタイプ </summary>
  private TYPE                     _type           = 0;
  /// <summary> 計算式 </summary>
  private NPCDef.MapCoefficient    _mapCoefficient = new NPCDef.MapCoefficient();


  //--------------------------------------------------------------------------------
  // 関数
  //--------------------------------------------------------------------------------
  
  /// <summary> コンストラクタ </summary>
  /// <params name="mapCoefficient"> 評価式 </params>
  /// <params name="type"> 処理するタイプ </params>
  public NPCConditionMapValue(NPCDef.MapCoefficient mapCoefficient, TYPE type) {
    _mapCoefficient = mapCoefficient;
    _type     = type;
  }

  /// <summary> 判定 </summary>
  /// <params> NPCマネージャー </params>
  /// <return> 成立していたらtrue </return>
  public bool isEnable(NPC npc) {
    InfluenceMap.Node  node = npc.influenceMap.getNode(npc.player.idx);
    if (node == null) {
      return false;
    }
    // 現在地の値
    float curVal  = _mapCoefficient.calc(npc, npc.curMapInfo, node);
    switch ((int)_type) {
    // 現在地が有効なら
    case (int)TYPE.VALID_CUR_VAL:
      return curVal > 0f;
    // 現在地の値が周囲より大きければ
    case (int)TYPE.LARGER_THEN_AROUND:
      for (int i=0; i<npc.aroundMapInfos.Length; i++) {
        NPC.AbstractMapInfo mapInfo = npc.aroundMapInfos[i];
        // The neighbour's node comes from the link in the summary's direction and may be null; it
        // is passed to calc as it is. An empty aroundMapInfos makes this branch true.
        float       aroundVal = _mapCoefficient.calc(npc, mapInfo, node.getLinkedNode(mapInfo.dir));
        if (aroundVal > curVal) {
          return false;
        }
      }
      return true;
    // 周囲の値が有効なら
    case (int)TYPE.VALID_AROUND_VAL:
      for (int i=0; i<npc.aroundMapInfos.Length; i++) {
        NPC.AbstractMapInfo mapInfo = npc.aroundMapInfos[i];
        float       aroundVal = _mapCoefficient.calc(npc, mapInfo, node.getLinkedNode(mapInfo.dir));
        // The first strictly positive neighbour decides; an empty aroundMapInfos gives false.
        if (aroundVal > 0f) {
          return true;
        }
      }
      return false;
    }
    return false;
  }
}

/// <summary>
/// 条件式のORクラス
/// </summary>
public class NPCConditionOr : INPCCondition {

  //--------------------------------------------------------------------------------
  // 変数
  //--------------------------------------------------------------------------------

  /// <summary> 使用するNPC条件 </summary>
  private INPCCondition[] _conditions;


  //--------------------------------------------------------------------------------
  // 関数
  //--------------------------------------------------------------------------------

  /// <summary> コンストラクタ </summary>
  public NPCConditionOr(INPCCondition[] conditions) {
    _conditions = conditions;
  }

  /// <summary> 条件が成立するならTrue </summary>
  public bool isEnable(NPC npc) {
    // A null array fails, and so does an empty one, since the loop never finds a passing entry.
    if (_conditions == null) {
      return false;
    }
    for (int i=0; i<_conditions.Length; i++) {
      INPCCondition condition = _conditions[i];
      // Null entries and failing conditions are skipped, and the first passing condition ends
      // evaluation, so later entries are not called.
      if (condition == null || !condition.isEnable(npc)) {
        // 条件なし、または不成立なら次へ
        continue;
      }
      // 条件成立
      return true;
    }
    return false;
  }
}
/// <summary>
///   その他のプレイヤーでBombの火力遮られずに攻撃可能かどうか
/// </summary> 
public class NPCConditionPlayerInReachFire : INPCCondition {

  //--------------------------------------------------------------------------------
  // 列挙型
  //--------------------------------------------------------------------------------

  /// <summary>
  ///   攻撃対象配下の種類
  /// </summary>
  public enum TYPE {
    /// <summary>
    /// No extra filter: every other player counts.
    /// </summary>
    ALL_PLAYERS,                        // すべてのプレイヤー
    /// <summary>
    /// Keeps only other players who are also in the NPC's team bits.
    /// </summary>
    MEMBERS_OF_THE_SAME_TEAM_ONLY,      // 味方プレイヤーのみ
    /// <summary>
    /// Removes the NPC's team bits, leaving players outside the team.
    /// </summary>
    MEMBERS_OF_A_DIFFERENT_TEAM_ONLY,   // 敵プレイヤーのみ
  }

  //--------------------------------------------------------------------------------
  // 変数
  //--------------------------------------------------------------------------------

  /// <summary>
  ///   攻撃対象とするプレイヤーの行
  /// </summary>
  private TYPE _type;


  //--------------------------------------------------------------------------------
  // 関数
  //--------------------------------------------------------------------------------
 
  /// <summary> コンストラクタ </summary>
  public NPCConditionPlayerInReachFire(TYPE type) {
    _type = type;
  }

  /// <summary> 判定 </summary>
  /// <return> 成立していたらTrueを返す </return>
  public bool isEnable(NPC npc) {
    // NPC操作が無効ならreturn
    if (npc == null) {
      return false;
    }

    InfluenceMap  map   = npc.influenceMap;
    Player        player= npc.player;
    int           range = player.status.firepower; // 爆風の距離 = 火力
    // Bit32 is a value type, so this local copy can be narrowed without changing BattleDef's
    // shared value; the NPC's own index is dropped first.
    Bit32         otherPlayerBits = BattleDef.ALL_PLAYER_BITS32;
    otherPlayerBits.drop(player.playerIndex);
    switch (_type) {
    case TYPE.ALL_PLAYERS:
      break;
    case TYPE.MEMBERS_OF_THE_SAME_TEAM_ONLY:
      // The intersection with the team bits keeps only teammates, since the NPC itself is already
      // dropped.
      otherPlayerBits = Bit32.and(otherPlayerBits, npc.teamMemberPlayerBits);
      break;
    case TYPE.MEMBERS_OF_A_DIFFERENT_TEAM_ONLY:
      otherPlayerBits.drop(npc.teamMemberPlayerBits);
      break;
    default:
      break;
    }

    InfluenceMap.Node  influNode  = map.getNode(player.idx);  // プレイヤーの位置
    // InfluenceMap上にも存在しなければ
    if (influNode == null) {
      return false;
    }
    // 自分の要素にいるなら
    if (influNode.elem != null) {
      Map.MapElement mapElem = influNode.elem;
      // Player indices 0 to 7 are scanned for a wanted player standing on the NPC's own cell,
      // which counts as in reach at distance 0.
      for (int playerIndex=0; playerIndex<8; ++playerIndex) {
        // 自分自身ならスルー
        if (playerIndex == player.playerIndex) {
          continue;
        }
        // 探しているプレイヤーではなかったら
        if (! otherPlayerBits.isUp(playerIndex)) {
          continue;
        }
        // 自分の要素にいるなら
        if (mapElem.isExist(playerIndex)) {
          return true;
        }
      }
    }


    // 各方向を判定
    for (int i = 0;i < npc.aroundMapInfos.Length;++i) {
      NPC.AbstractMapInfo mapInfo = npc.aroundMapInfos[i];
      if (mapInfo == null) {
        continue;
      }
      // A direction qualifies when its nearest other player is within firepower, a filtered
      // nearest player shares the NPC's x or z, and the straight line in that direction is open up
      // to an occupied cell.
      if (mapInfo.isValidOtherPlayerDistance
       && mapInfo.otherPlayerDistance <= range
       && isCross(npc, Bit32.and(mapInfo.nearestOtherPlayerBits, otherPlayerBits))
       && isReachable(influNode, mapInfo.dir, range))
      {
        return true;
      }
    }
    return false;
  }


  /// <summary> 指定したプレイヤーが引数の他のプレイヤーのいずれかと縦横に一致しているかを調べる </summary>
  private bool isCross(NPC npc, Bit32 otherPlayerBits) {
    PlayerController  playerCtrl = npc.playerCtrl;
    if (playerCtrl == null) {
      return false;
    }
    IntVector3        pIdx = npc.player.idx;
    for (int i=0; i<playerCtrl.playerMax; i++) {
      if (! otherPlayerBits.isUp(i)) {
        continue;
      }
      Player  player  = playerCtrl.getPlayer(i);
      if (player == null) {
        continue;
      }
      // Only x and z are compared, so a player on a different floor in the same column or row
      // still counts as lined up.
      if (player.idx.x != pIdx.x && player.idx.z != pIdx.z) {
        continue;
      }
      return true;
    }
    return false;
  }

  /// <summary> 指定したノードからdir方向に対して、距離distance以内かつちゃんとつながっているか </summary>
  private bool isReachable(InfluenceMap.Node node, MapDef.DIR dir, int distance) {
    if (node == null) {
      return false;
    }

    // The walk steps up to distance nodes from the starting node, which itself is not examined.
    // With range 3, an empty cell and then a player cell gives true; a bomb or block first gives
    // false.
    for (int i=0; i<distance; ++i) {
      node = node.getLinkedNode(dir);
      // モブの進行方向にノードがなければ
      if (node == null) {
        return false;
      }
      // ノードから取得できるセルがなければ
      Map.MapElement  mapElem = node.elem;
      if (mapElem == null || mapElem.isExistBlock || mapElem.isExistBomb()) {
        return false;
      }
      // Any player in the cell ends the walk with true, without checking that player's index
      // against the filter bits.
      if (mapElem.isExistPlayer) {
        return true;
      }
    }
    return false;
  }
}

/// <summary>
/// プレイヤーの能力値がNPCの能力値よりも高いかを判定するクラス
/// </summary>
public class NPCConditionPlayerStatus : INPCCondition {

  //--------------------------------------------------------------------------------
  // 変数
  //--------------------------------------------------------------------------------

  /// <summary> 計算式 </summary>
  private NPCDef.PlayerStatusCoefficient  _playerStatusCoefficient  =  new NPCDef.PlayerStatusCoefficient();


  //--------------------------------------------------------------------------------
  // 関数
  //--------------------------------------------------------------------------------
  
  /// <summary> コンストラクタ </summary>
  /// <params name="playerStatusCoefficient"> 評価式 </params>
  public NPCConditionPlayerStatus(NPCDef.PlayerStatusCoefficient  playerStatusCoefficient) {
    _playerStatusCoefficient = playerStatusCoefficient;
  }

  /// <summary> 判定 </summary>
  public bool isEnable(NPC npc) {
    // nullチェック
    if (npc == null || npc.player == null) {
      return false;
    }

    // The coefficient is evaluated on the NPC's own player, and 1 is the cut-off: 1.0 passes and
    // 0.99 fails.
    float  val = _playerStatusCoefficient.calc(npc.player);
    // 敵の能力値のほうが大きい（逆嬲りをする）
    if (val >= 1f) {
      return true;
    }
    return false;
  }
}

/// <summary>
/// ランダムで起動するクラス
/// </summary>
public class NPCConditionRandom : INPCCondition {

  //--------------------------------------------------------------------------------
  // 変数
  //--------------------------------------------------------------------------------

  /// <summary> 判定を行う上限値 </summary>
  private float _percent;
  
  
  //--------------------------------------------------------------------------------
  // 関数
  //--------------------------------------------------------------------------------
  
  /// <summary> コンストラクタ </summary>
  public NPCConditionRandom(float percent) {
    _percent = percent;
  }

  /// <summary> 判定 </summary>
  public bool isEnable(NPC npc) {
    // Each call draws a fresh value from the shared RandomManager between -float.Epsilon and 1.
    // _percent therefore works as a fraction, not a 0–100 figure: 0.3 passes when the draw is at
    // most 0.3, and values of 1 or more pass for any draw in that range.
    float  val = SingletonBase<RandomManager>.getInstance().range(-float.Epsilon, 1f);
    return val <= _percent;
  }
}

/// <summary>
/// 色んな状況で使うための、必ずTrueを返す条件クラス
/// </summary>
public class NPCConditionTrue : INPCCondition {

  //--------------------------------------------------------------------------------
  // 関数
  //--------------------------------------------------------------------------------

  /// <summary> コンストラクタ </summary>
  public NPCConditionTrue() {}

  /// <summary> 条件が成立するならTrue </summary>
  public bool isEnable(NPC npc) {
    // The NPC is ignored, so this passes even for null, and it can serve as a fallback leaf in And
    // and Or trees.
    return true;
  }
}
