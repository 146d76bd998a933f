/*
 * Drives scene transitions in the story mode from story-flow data. initToNext can first advance
 * the flow. It then reads the current flow entry for the current world through getStoryFlowData,
 * fills the scene parameters held by the GameSceneManager according to the entry's event type, and
 * returns the next scene name. A battle entry goes through initToBattle, which rebuilds the
 * character list when the boss is an NPC. releaseReward tries fixed ranges of reward IDs through
 * releaseRewardInternal, which checks each reward's condition and unlocks a character or an
 * accessory. An empty string means no transition is possible.
 */
using UnityEngine;


/// <summary>ストーリーのUtilityクラス.</summary>
public static class StoryUtility
{ 
  /// <summary>
  /// ストーリーを初期化し、次のシーン名を取得する.
  /// </summary>
  /// <param name="gsMgr">ゲームシーンマネージャー.</param>
  /// <param name="strMgr">ストーリーマネージャー.</param>
  /// <param name="mdMgr">マップデータマネージャー.</param>
  /// <param name="cdMgr">キャラクターデータマネージャー.</param>
  /// <param name="incStoryFlow">進行度を進めるか.</param>
  /// <returns>次のシーン名</returns>
  public static string initToNext(
    GameSceneManager gsMgr,
    StoryManager strMgr,
    MapDataManager mdMgr,
    CharacterDataManager cdMgr,
    bool incStoryFlow)
  {
    // If any manager is missing, an empty scene name is returned and the flow is left untouched.
    if (gsMgr == null || strMgr == null || mdMgr == null || cdMgr == null)
    {
      return string.Empty;
    }

    if (incStoryFlow)
    {
      // The flow is advanced before the lookup, so the entry read below is the one after the
      // advance.
      strMgr.incStoryFlow();
    }

    int worldId = strMgr.worldId;

    StoryFlowDataTable.StoryFlowData storyFlowInfo = null;
    storyFlowInfo = getStoryFlowData(strMgr, worldId);
    if (storyFlowInfo == null)
    {
      // 無いと遷移できない
      return string.Empty;
    }

    string nextScene = string.Empty;

    // An event type not listed here leaves nextScene empty.
    switch (storyFlowInfo.eventType)
    {
      case StoryFlowTypedef.EVENT_TYPE.WORLD_MAP:
        // ワールドマップ
        gsMgr.param.storyParam.set(storyFlowInfo);
        nextScene = "WorldMap";
        break;

      case StoryFlowTypedef.EVENT_TYPE.STAGE_SETUP:
        // ステージセットアップ
        gsMgr.param.storyParam.set(storyFlowInfo);
        // The flow is advanced again after the entry is stored, so a later lookup reads the entry
        // that follows the stage setup.
        strMgr.incStoryFlow();

        nextScene = "StageSetup";
        break;

      case StoryFlowTypedef.EVENT_TYPE.BATTLE:
        // バトル.
        nextScene = initToBattle(gsMgr, strMgr, mdMgr, cdMgr, storyFlowInfo);
        break;

      case StoryFlowTypedef.EVENT_TYPE.WORLD_RESULT:
        // ワールドリザルト
        gsMgr.param.storyParam.set(storyFlowInfo);
        nextScene = "WorldResult";
        break;

      case StoryFlowTypedef.EVENT_TYPE.INTERLUDE:
        // インタールード.
        gsMgr.param.movieParam.setKey(storyFlowInfo.movieKey);
        // Playback starts at index 0 of the movie named by the flow entry, and the flow moves past
        // the interlude right away.
        gsMgr.param.movieParam.setIndex(0);
        strMgr.incStoryFlow();
        nextScene = SceneNames.MoviePlayScene();
        break;

      case StoryFlowTypedef.EVENT_TYPE.END:
        // エンド.
        nextScene = "MainMenu";
        break;

      case StoryFlowTypedef.EVENT_TYPE.NEXT_WORLD:
        // 次のワールドへ
        strMgr.setNextWorld();
        ++worldId;
        // worldId is a local copy, so it is incremented by hand to match setNextWorld. The lookup
        // uses whatever storyFlowId the StoryManager holds after setNextWorld.
        storyFlowInfo = getStoryFlowData(strMgr, worldId);
        gsMgr.param.storyParam.set(storyFlowInfo);
        nextScene = "WorldMap";
        break;
    }

    return nextScene;
  }

  /// <summary>
  /// 報酬を解放する.
  /// </summary>
  /// <param name="gsMgr">ゲームシーンマネージャー.</param>
  /// <param name="strMgr">ストーリーマネージャー.</param>
  /// <param name="cdMgr">キャラクターマネージャー.</param>
  /// <param name="sdMgr">セーブデータマネージャー.</param>
  /// <param name="resMgr">リソースマネージャー.</param>
  /// <param name="defResHdl">デフォルトリソースハンドル.</param>
  /// <returns>報酬を解放したか.</returns>
  /// <remarks>本来ならリザルト画面で、まとめて解放やポップアップとかをするのだろうけど途中で抜けると面倒ので先に解放してしまう.</remarks>
  public static bool releaseReward(
    GameSceneManager gsMgr,
    StoryManager strMgr,
    CharacterDataManager cdMgr,
    SaveDataManager sdMgr,
    ResourceManager resMgr,
    IHandle defResHdl
  )
  {
    StoryRewardDataTable storyRewards = strMgr.storyRewards;

    if (storyRewards == null)
    {
      return false;
    }

    // These bytes are widened to uint when they are passed to releaseRewardInternal.
    byte worldId = gsMgr.param.storyParam.worldId;
    byte stageId = gsMgr.param.storyParam.stageId;

    bool isRelease = false;

    // 共通報酬.
    for (uint worldStageRewardId = 0; worldStageRewardId < 10u; ++worldStageRewardId)
    {
      // Reward IDs 0 to 9 at world 0, stage 0 are the shared rewards. Every ID is tried and the
      // loop never stops early, so one call can release several rewards.
      if (!releaseRewardInternal(
        strMgr, cdMgr, sdMgr, storyRewards, 0, 0, worldStageRewardId
        )
      )
      {
        continue;
      }
      isRelease = true;
    }

    // ステージクリア報酬.
    for (uint worldStageRewardId = 0; worldStageRewardId < 10u; ++worldStageRewardId)
    {
      // The same ten IDs are tried for the world and stage held in the story parameters.
      if (!releaseRewardInternal(
        strMgr, cdMgr, sdMgr, storyRewards, worldId, stageId, worldStageRewardId
        )
      )
      {
        continue;
      }
      isRelease = true;
    }

    // Returns true when at least one reward from either loop was released.
    return isRelease;
  }

  /// <summary>
  /// バトルへの遷移準備をする.
  /// </summary>
  /// <param name="gsMgr">ゲームシーンマネージャー.</param>
  /// <param name="strMgr">ストーリーマネージャー.</param>
  /// <param name="mdMgr">マップデータマネージャー.</param>
  /// <param name="cdMgr">キャラクターデータマネージャー.</param>
  /// <param name="storyFlowInfo">ストーリーの進行度情報.</param>
  /// <returns>次のシーン名</returns>
  private static string initToBattle(
    GameSceneManager gsMgr,
    StoryManager strMgr,
    MapDataManager mdMgr,
    CharacterDataManager cdMgr,
    StoryFlowDataTable.StoryFlowData storyFlowInfo
  )
  {
    if (storyFlowInfo == null)
    {
      return string.Empty;
    }

    // The map ID is built from the flow entry and used to find the map data; without that data no
    // battle is prepared.
    MapDataManager.StoryMapID mapId = MapDataManager.StoryMapID.create();
    mapId.set(storyFlowInfo);
    StoryMapInfoDataTable.StoryMapInfoData mapInfo = mdMgr.getStoryMapInfo(mapId);
    if (mapInfo == null)
    {
      return string.Empty;
    }

    CharacterDataManager charMgr = SingletonBase<CharacterDataManager>.getInstance (); 
    switch (mapInfo.appearBossType)
    {
      case StoryMapInfoTypedef.APPEAR_BOSS_TYPE.NONE:
        // 何も無し
        break;

      case StoryMapInfoTypedef.APPEAR_BOSS_TYPE.NPC:
        // 敵NPC

        // プレイヤー人数を参照して、途中のプレイヤーを削除しておく.
        int playerCount = gsMgr.param.playerCount;
        int origCount = 0;
        MoveSceneParam.CharacterParam[] charParams = gsMgr.param.characterParams;
        // origCount advances together with i, so after this loop it equals playerCount even when
        // some indices are out of range and skipped.
        for (int i = 0; i < playerCount; ++i, ++origCount)
        {
          if (!charParams.isValidIndex(i))
          {
            continue;
          }

          MoveSceneParam.CharacterParam charParam = charParams[i];
          if (charParam.controlType == BattleDef.CONTROL_TYPE.COM)
          {
            // COMは画面から削除するためにクリアしておく.
            gsMgr.param.characterParams[i].reset();
          }
        }
        // This pass starts where the first loop ended and clears COM entries beyond the player
        // count. Together, the two loops reset every COM entry in the array.
        for (int i = origCount; i < charParams.Length; ++i)
        {
          MoveSceneParam.CharacterParam charParam = charParams[i];
          if (charParam.controlType == BattleDef.CONTROL_TYPE.COM)
          {
            // COMは画面から削除するためにクリアしておく.
            gsMgr.param.characterParams[i].reset();
          }
        }
        // Subtracting the NPCs makes playerCount the slot where the boss goes. Example:
        // playerCount 4 and npcCount 2 give 2, the boss is written to index 2, and the counts end
        // at 3 and 1.
        gsMgr.param.playerCount -= gsMgr.param.npcCount;
        gsMgr.param.npcCount = 0;
        CharacterInfoDataTable builtInDataTable = cdMgr.getCharacterInfos(CharacterInfoTypedef.CONTENT_TYPE.BUILTIN);
        if (builtInDataTable != null)
        {
          string charKey = mapInfo.bossFileName;
          CharacterInfoDataTable.CharacterInfoData charInfo = builtInDataTable.findByCharKey(charKey);
          if (charInfo == null)
          {
            // If the boss key is not in the built-in table, the battle has no NPC and the player
            // count stays reduced.
            break;
          }

          int settingIndex = gsMgr.param.playerCount;

          CharacterDataManager.CharacterID charId = new CharacterDataManager.CharacterID();
          charId.contentType = charInfo.contentType;
          charId.characterId = charInfo.charId;
          charParams[settingIndex].controlType = BattleDef.CONTROL_TYPE.COM;
          charParams[settingIndex].characterId = charId;
          // The boss always gets built-in top knot 0.
          charParams[settingIndex].topKnotId   = new CharacterDataManager.TopKnotID()
          {
            contentType = TopKnotInfoTypedef.CONTENT_TYPE.BUILTIN,
            topKnotId = 0
          };
          // キャラクター通常ステータスを設定する.
          CharacterInfoDataTable.CharacterInfoData charData = charMgr.getCharacterInfo(charId);
          // statusId falls back to 0 when the lookup through the CharacterDataManager singleton
          // finds nothing.
          charParams[settingIndex].statusId = 0;
          if (charData != null)
          {
            charParams[settingIndex].statusId = charData.normalStatusId;
          }
          ++gsMgr.param.playerCount;
          ++gsMgr.param.npcCount;
        }
        break;

      case StoryMapInfoTypedef.APPEAR_BOSS_TYPE.ROBOT:
        // 敵ロボット
        break;

      default:
        break;
    }

    // スキルの使用を許可する.
    gsMgr.param.ruleParam.setRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_SKILL, true);

    // Every boss type reaches this point, including NONE and ROBOT, after skill use has been
    // allowed. Both the map parameters and the story parameters are filled from the map data.
    gsMgr.param.mapParam.set(mapInfo);
    gsMgr.param.storyParam.set(mapInfo);
    return "StoryBattle";
  }


  /// <summary>
  /// 報酬を解放する内部実装.
  /// </summary>
  /// <param name="strMgr">ストーリーマネージャー.</param>
  /// <param name="cdMgr">キャラクターマネージャー.</param>
  /// <param name="sdMgr">セーブデータマネージャー.</param>
  /// <param name="storyRewards">ストーリー報酬テーブル.</param>
  /// <param name="worldId">ワールドID.</param>
  /// <param name="stageId">ステージID.</param>
  /// <param name="worldStageRewardId">ワールド・ステージ報酬ID.</param>
  /// <returns>正しく報酬を解放できたか.</returns>
  private static bool releaseRewardInternal(
    StoryManager strMgr,
    CharacterDataManager cdMgr,
    SaveDataManager sdMgr,
    StoryRewardDataTable storyRewards,
    uint worldId,
    uint stageId,
    uint worldStageRewardId
  )
  {
    // Existence is checked first, and a missing or null reward counts as not released.
    if (!storyRewards.isExistByWorldIdAndStageIdAndWorldStageRewardId(worldId, stageId, worldStageRewardId))
    {
      // 報酬が存在しない
      return false;
    }

    StoryRewardDataTable.StoryRewardData rewardData = storyRewards.findByWorldIdAndStageIdAndWorldStageRewardId(worldId, stageId, worldStageRewardId);
    if (rewardData == null)
    {
      return false;
    }

    // 条件に合致するかどうか
    switch (rewardData.condition)
    {
      case StoryRewardTypedef.CONDITION.NONE:
        // 条件なし
        break;

      case StoryRewardTypedef.CONDITION.STAR_ALL:
        // 指定のワールドを全て星3で達成している
        {
          // Stars are counted per world by walking its thresholds in order and stopping at the
          // first one that the saved score for the current difficulty does not reach. Example:
          // thresholds 100, 200, 300 and a score of 250 give 2 stars.
          int totalStarCount = 0;
          int worldNum = 0;

          DifficultyDataTable.DifficultyData curDifficultyData = strMgr.curDifficultyData;
          StoryInfoDataTable storyInfoTable = strMgr.curStoryInfo;

          if (curDifficultyData != null && storyInfoTable != null)
          {
            for (int i = 0; i < storyInfoTable.storyInfoDataCount; ++i)
            {
              StoryInfoDataTable.StoryInfoData storyInfo = storyInfoTable.getStoryInfoData(i);
              // Rows whose world is not in the reward's target list are skipped.
              if (storyInfo == null || !System.Array.Exists<int>(rewardData.targetWorldIds, delegate(int id) { return id == storyInfo.worldId; }))
              {
                continue;
              }

              uint[] gemThres = storyInfo.gemThresholds;
              if (gemThres == null)
              {
                continue;
              }

              uint worldIdWork = storyInfo.worldId;
              uint scoreWork = sdMgr.systemData.getWorldScore((int)curDifficultyData.id, (int)worldIdWork);

              for (int j = 0; j < gemThres.Length; ++j)
              {
                if (scoreWork < gemThres[j])
                {
                  break;
                }
                ++totalStarCount;
              }

              // worldNum counts only the target worlds that were found and have thresholds.
              ++worldNum;
            }
          }

          // Fewer matched worlds than targets means some target world was not found, so the reward
          // stays locked.
          if (worldNum < rewardData.targetWorldIds.Length)
          {
            // 条件が足らない場合は許容しない
            return false;
          }

          // Every matched world must give 3 stars. Example: 2 worlds need 6 stars, so 3 stars plus
          // 2 stars fails. With no matched worlds and an empty target list, both checks pass.
          int maxStarCount = worldNum * 3;

          if (totalStarCount < maxStarCount)
          {
            // 条件をクリアしなければ、未解放
            return false;
          }
        }
        break;

      default:
        break;
    }

    // 報酬物の解放
    switch (rewardData.rewardType)
    {
      case StoryRewardTypedef.REWARD_TYPE.CHARACTER:
        // キャラクターで解放
        {
          // rewardVal is narrowed to byte and looked up as a built-in character ID.
          CharacterInfoDataTable.CharacterInfoData charInfo = cdMgr.getCharacterInfo(
            new CharacterDataManager.CharacterID()
            {
              contentType = CharacterInfoTypedef.CONTENT_TYPE.BUILTIN,
              characterId = (byte)rewardData.rewardVal
            }
          );
          // Already buyable means already released, so the method returns false and the reward is
          // not counted again.
          if (charInfo == null || cdMgr.isBuyableCharacter(charInfo))
          {
            // 指定のキャラクターが無い or 解放済み
            return false;
          }

          cdMgr.toBuyableCharacter(charInfo);
        }
        return true;

      case StoryRewardTypedef.REWARD_TYPE.ACCESSORY:
        // アクセサリで解放
        {
          TopKnotInfoDataTable topKnotInfos = cdMgr.getTopKnotInfos(TopKnotInfoTypedef.CONTENT_TYPE.BUILTIN);
          if (topKnotInfos == null)
          {
            return false;
          }

          // rewardVal is passed directly to the built-in top knot table lookup.
          TopKnotInfoDataTable.TopKnotInfoData topKnotInfo = topKnotInfos.getTopKnotInfoData (rewardData.rewardVal);

          if (topKnotInfo == null || cdMgr.isBuyableTopKnot (topKnotInfo))
          {
            // 指定のアクセサリが無い or 解放済み
            return false;
          }

          cdMgr.toBuyableTopKnot (topKnotInfo);
        }
        return true;

      // STAGE rewards and unknown types fall through to false, and nothing is unlocked for them
      // here.
      case StoryRewardTypedef.REWARD_TYPE.STAGE:
        break;

      default:
        break;
    }

    return false;
  }

  /// <summary>
  /// ストーリーの進行度を取得する.
  /// </summary>
  /// <param name="strMgr">ストーリーマネージャー.</param>
  /// <param name="worldId">ワールドＩＤ.</param>
  /// <returns>ストーリーの進行度.</returns>
  private static StoryFlowDataTable.StoryFlowData getStoryFlowData(StoryManager strMgr, int worldId)
  {
    StoryFlowDataTable storyFlow = strMgr.getStoryFlow(worldId);
    if (storyFlow == null)
    {
      return null;
    }

    // The entry is chosen by the StoryManager's current storyFlowId within the given world's
    // table; if either lookup fails, the method returns null.
    int storyFlowId = strMgr.storyFlowId;
    StoryFlowDataTable.StoryFlowData storyFlowInfo = storyFlow.getStoryFlowData(storyFlowId);
    if (storyFlowInfo == null)
    {
      return null;
    }

    return storyFlowInfo;
  }
} // StoryUtility
