/*
 * Populates the battle stage from RuntimeMapData through a fixed sequence of time-sliced states:
 * blocks, items on those blocks, pressure blocks, smoke objects, then fixed-count and random
 * items, ending with _block.onCreatedStage(). setControllersAndMapData must be called first. Each
 * execute step works until Time.realtimeSinceStartup reaches timeLimit and keeps its position in a
 * field, so the next call resumes from there. _blocksIdx is reset in each entry that uses it,
 * because three states share it.
 */
using UnityEngine;

// ステージの作成
public class CreateBattleStageState : AbstractCreateBattleState
{
  // ステートの名前リスト
  private struct STATE
  {
    public const string INIT = "init";
    public const string CREATE_BLOCK = "createBlock";
    public const string CREATE_ITEM = "createItem";
    public const string CREATE_PRESSURE = "createPressure";
    public const string CREATE_SMOKE = "createSmoke";
    public const string PUT_RANDOM_ITEM = "putRandomItem";
    public const string PUT_RANDOM_ITEM_2ND = "putRandomItem2nd";
    public const string END = "end";
  }

  // ステートの名前
  public const string DEFAULT_STATE_NAME = "createBattleStage";


  // マップデータ
  private RuntimeMapData _mapData;

  // マップコントローラ
  private Map _map;

  // ブロックコントローラ
  private BlockController _block;

  // アイテムコントローラ
  private ItemController _item;

  //==============================================================

  // スカルを使用するかどうか
  private bool _useSkull = false;
  // ブロックのインデックス
  private int _blocksIdx = 0;
  // ゲームオブジェクトのインデックス
  private int _smokesIdx = 0;
  // 配置するアイテムの絶対数リストのインデックス
  private int _putAbsItemIdx = 0;
  // 配置したランダムアイテム数
  private int _putRandomItemCount = 0;
  // ランダムアイテム数
  private int _randomItemCount = 0;

  //==============================================================
  // パブリック関数
  //==============================================================

  // コンストラクタ
  public CreateBattleStageState()
  {
  }

  //--------------------------------------------------------------

  // 管理クラスの登録
  public void setControllersAndMapData(RuntimeMapData mapData, Map map, BlockController block, ItemController item)
  {
    // The states use these references without null checks, so all four must be set before the
    // machine runs.
    _mapData = mapData;
    _map = map;
    _block = block;
    _item = item;
  }

  //==============================================================
  // プロテクトオーバーライド関数
  //==============================================================

  // ステート配列の取得
  protected override IFsmState[] getStates()
  {
    // fsm.next() moves through the states in this array order, so items are placed only after
    // blocks exist.
    return new IFsmState[] {
      new FsmState(
        AbstractFsmState.INIT_STATE_NAME
      ),
      new FsmState(
        STATE.CREATE_BLOCK,
        new FsmState.Entry(entryCreateBlock),
        new FsmState.Execute(execCreateBlock)
      ),
      new FsmState(
        STATE.CREATE_ITEM,
        new FsmState.Entry(entryCreateItem),
        new FsmState.Execute(execCreateItem)
      ),
      new FsmState(
        STATE.CREATE_PRESSURE,
        new FsmState.Entry(entryCreatePressure),
        new FsmState.Execute(execCreatePressure)
      ),
      new FsmState(
        STATE.CREATE_SMOKE,
        new FsmState.Entry(entryCreateSmoke),
        new FsmState.Execute(execCreateSmoke)
      ),
      new FsmState(
        STATE.PUT_RANDOM_ITEM,
        new FsmState.Entry(entryPutRandomItem),
        new FsmState.Execute(execPutRandomItem)
      ),
      new FsmState(
        STATE.PUT_RANDOM_ITEM_2ND,
        null,
        new FsmState.Execute(execPutRandomItem2nd)
      ),
      new FsmState(
        AbstractFsmState.END_STATE_NAME,
        new FsmState.Entry(entryEnd)
      ),
    };
  }

  //--------------------------------------------------------------

  // ブロックを生成する
  private void entryCreateBlock(FsmSystem fsm)
  {
    RuntimeMapData.BlockData[] blocks = _mapData.blocks;
    // The pass walks blocks from the last entry to the first. Because the index is a field, an
    // interrupted pass resumes at the next lower entry.
    _blocksIdx = blocks.Length - 1;
  }

  // ブロックを生成する
  private FsmSystem.ACTION execCreateBlock(FsmSystem fsm)
  {
    // ブロック生成
    RuntimeMapData.BlockData[] blocks = _mapData.blocks;
    // The rate is a percentage. A random block is kept when range(0, 100) returns a value below
    // the rate; for example, a rate of 30 keeps it for values 0 to 29.
    int randomBlockPlacementRate = SingletonBase<DefineManager>.getInstance().battleDef.randomBlockPlacementRate; // ランダムブロック配置率(%)
    for (; _blocksIdx >= 0; _blocksIdx--) {
      IntVector3 idx = blocks[_blocksIdx].index;
      Map.MapElement mapElem = _map.getMapElement(idx);
      // Cells outside the map are skipped. A skipped entry also skips the time check below.
      if (mapElem == null) continue;
      if (blocks[_blocksIdx].isRandom) {
        // ランダムブロック配置率分のブロックをランダム配置
        int random = SingletonBase<RandomManager>.getInstance().range(0, 100);
        if (random >= randomBlockPlacementRate) continue; // 配置対象外
      }
      // Entries with an invalid handle or an empty resource type name create nothing.
      if (!blocks[_blocksIdx].resourceTypeHandle.isValid()) continue;
      string resourceType = MapResourceData.getResourceType(blocks[_blocksIdx].resourceTypeHandle);
      if (!string.IsNullOrEmpty(resourceType)) {
        Block.BlockInfo blockInfo = new Block.BlockInfo {
          isActive = true,
          resourceType = resourceType,
          blockData = blocks[_blocksIdx]
        };
        _block.createBlock(blockInfo, idx);
      }
      // 生成に掛かっても一定時間を超えたら中断
      if (Time.realtimeSinceStartup >= timeLimit) {
        // The decrement is done by hand because returning bypasses the loop's own decrement.
        // Without it, the block just created would be created again on resume.
        _blocksIdx--;
        return FsmSystem.ACTION.END;
      }
    }
    fsm.next();
    return FsmSystem.ACTION.END;
  }

  // アイテムを生成する
  private void entryCreateItem(FsmSystem fsm)
  {
    RuntimeMapData.BlockData[] blocks = _mapData.blocks;
    // This restarts the same last-to-first walk over blocks for the item pass.
    _blocksIdx = blocks.Length - 1;
  }

  // アイテムを生成する
  private FsmSystem.ACTION execCreateItem(FsmSystem fsm)
  {
    RuntimeMapData.BlockData[] blocks = _mapData.blocks;
    int randomBlockPlacementRate = SingletonBase<DefineManager>.getInstance().battleDef.randomBlockPlacementRate; // ランダムブロック配置率(%)
    for (; _blocksIdx >= 0; _blocksIdx--) {
      IntVector3 idx = blocks[_blocksIdx].index;
      Map.MapElement mapElem = _map.getMapElement(idx);
      if (mapElem == null) continue;
      // A random entry gets its item only if its map element now reports a block, so no item is
      // put where the placement roll failed.
      if (blocks[_blocksIdx].isRandom == true) {
        // ブロックが作成されていない場所は対象外
        Map.MapElement blockIdx = _map.getMapElement(blocks[_blocksIdx].index);
        if (blockIdx == null || !blockIdx.isExistBlock) continue;
      }
      // アイテム生成
      if (blocks[_blocksIdx].itemType != ItemTypedef.TYPE.NONE && blocks[_blocksIdx].isItemExclude == false) {
        int putItemId = -1;
        _item.put(blocks[_blocksIdx].itemType, idx, out putItemId);
      }
      // 生成に掛かっても一定時間を超えたら中断
      if (Time.realtimeSinceStartup >= timeLimit) {
        // This matches the manual decrement in the block pass, so the current entry is not handled
        // twice.
        _blocksIdx--;
        return FsmSystem.ACTION.END;
      }
    }
    fsm.next();
    return FsmSystem.ACTION.END;
  }

  // 圧力ブロックを用意する
  private void entryCreatePressure(FsmSystem fsm)
  {
    // The pressure pass counts upward from zero instead of walking the block list.
    _blocksIdx = 0;
  }

  // 圧力ブロックを用意する
  private FsmSystem.ACTION execCreatePressure(FsmSystem fsm)
  {
    // プールの作成は圧力オブジェクト存在の有無に関わらず行われる
    if (_block.isUsePressure) {
      // One pressure block is made per x-z column; for example, a 13 by 11 map creates 143. When
      // isUsePressure is false, nothing is created and the state moves on.
      IntVector3 mapSize = _mapData.mapSize;
      int mapArea = mapSize.x * mapSize.z;
      for (; _blocksIdx < mapArea; _blocksIdx++) {
        _block.createPressureBlock();
        // 生成に掛かっても一定時間を超えたら中断
        if (Time.realtimeSinceStartup >= timeLimit) {
          _blocksIdx++;
          return FsmSystem.ACTION.END;
        }
      }
    }
    fsm.next();
    return FsmSystem.ACTION.END;
  }

  // 煙を生成する
  private void entryCreateSmoke(FsmSystem fsm)
  {
    _smokesIdx = 0;
  }

  // 煙を生成する
  private FsmSystem.ACTION execCreateSmoke(FsmSystem fsm)
  {
    // Creates smoke for indices 0 through 31. The time check comes before each creation, so no
    // extra increment is needed on an early return.
    while (_smokesIdx < 32) {
      // 生成に掛かっても一定時間を超えたら中断
      if (Time.realtimeSinceStartup >= timeLimit) {
        return FsmSystem.ACTION.END;
      }
      _block.createSmoke(_smokesIdx);
      _smokesIdx++;
    }
    fsm.next();
    return FsmSystem.ACTION.END;
  }

  // ランダムアイテムを置く
  private void entryPutRandomItem(FsmSystem fsm)
  {
    MoveSceneParam param = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param;
    MoveSceneParam.RuleParam ruleParam = param.ruleParam;
    // Skull items in the fixed-count list are placed only when the rule's SKULL_ENABLE flag is
    // set.
    _useSkull = ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.SKULL_ENABLE);

    _putAbsItemIdx = 0;

    _putRandomItemCount = 0;
    // randomItemMax + 1 is passed as the upper bound; for example, min 2 and max 4 call range(2,
    // 5). This target counts every item placed, including the fixed-count ones.
    _randomItemCount = SingletonBase<RandomManager>.getInstance().range((int)_mapData.randomItemMin, (int)_mapData.randomItemMax + 1);
  }

  // ランダムアイテムを置く
  private FsmSystem.ACTION execPutRandomItem(FsmSystem fsm)
  {
    // 企画要件が配置しないに変更
    bool success = true;

    // データテーブルの絶対数を置く
    for (; _putAbsItemIdx < _mapData.absItemCounts.Length; _putAbsItemIdx++) {
      // 生成に掛かっても一定時間を超えたら中断
      if (Time.realtimeSinceStartup >= timeLimit) {
        // The check runs before a pair is started, so returning leaves _putAbsItemIdx on an
        // untouched pair. Once a pair's inner loop begins, it runs to the end.
        return FsmSystem.ACTION.END;
      }
      // ペア取得
      RuntimeMapData.AbsItemCountPair absItemCountPair = _mapData.absItemCounts[_putAbsItemIdx];
      // Null pairs are skipped.
      if (absItemCountPair == null) {
        continue;
      }
      for (int count = 0; count < absItemCountPair.value; ++count) {
        // A block is selected before the skull check, so skull items with the rule off still call
        // selectItemAssignableBlock each time.
        Block usedBlock = _block.selectItemAssignableBlock();
        if (usedBlock == null) {
            // 企画要件が配置しないに変更
            success = false;
            // Running out of assignable blocks, or a failed put, ends the whole fixed-count pass,
            // not just this pair.
            break;
        }

        if (!_useSkull && absItemCountPair.key == ItemTypedef.TYPE.SKULL) {
          continue;
        }
        // アイテム配置
        int itemId = -1;
        if (_item.put(absItemCountPair.key, usedBlock.index, out itemId)) {
          // Each fixed-count item raises _putRandomItemCount, so the second pass only tops up the
          // remainder.
          _putRandomItemCount++;
        }
        else {
            // 企画要件が配置しないに変更
            success = false;
            break;
        }
      }
      // 企画要件が配置しないに変更
      if (!success) {
          break;
      }
    }
    // The machine moves on whether or not every fixed-count item was placed.
    fsm.next();
    return FsmSystem.ACTION.END;
  }

  // ランダムアイテムを置く（2回目）
  private FsmSystem.ACTION execPutRandomItem2nd(FsmSystem fsm)
  {
    // 決められた数に達するまでアイテムを置く
    for (; _putRandomItemCount < _randomItemCount; ) {
      // 生成に掛かっても一定時間を超えたら中断
      if (Time.realtimeSinceStartup >= timeLimit) {
        // The loop has no increment clause. The count rises only when a put succeeds, so a
        // timed-out call resumes toward the same target.
        return FsmSystem.ACTION.END;
      }
      Block usedBlock = _block.selectItemAssignableBlock();
      if (usedBlock == null) {
        // The pass stops short of the target when no assignable block is left or putRandom fails.
        break;
      }
      // アイテム配置
      int itemId = -1;
      if (_item.putRandom(usedBlock.index, out itemId)) {
        // 置けたら１つ完了
        _putRandomItemCount++;
      }
      else {
        break;
      }
    }
    fsm.next();
    return FsmSystem.ACTION.END;
  }

  // 終了
  private void entryEnd(FsmSystem fsm)
  {
    // Runs on entering END, after every placement state has finished.
    _block.onCreatedStage();
  }
}
