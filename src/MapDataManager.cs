/*
 * Loads map tables from the common resource pack and answers lookups for multi maps, GP maps and
 * story maps. init must be run as a coroutine to completion before the lookups return data. Until
 * then, and after resetInternal, the getters return null or 0. init sums the random-select weights
 * of every loaded entry so that getRandomMultiMapInfo and getRandomGpMapInfo can make a
 * cumulative-weight pick, groups GP map IDs by rule type, and indexes story tables by world ID.
 * The small ID structs let callers hold a map by content type or world and resolve it back through
 * getMultiMapInfo, getGpMapInfo or getStoryMapInfo.
 */
using System.Collections;
using UnityEngine.Assertions;

public class MapDataManager
	: SingletonBase<MapDataManager>
{
	/// <summary>
	/// A releaseId of -1 marks a built-in multi map as usable without any unlock recorded in save
	/// data: isUsableMultiMap returns true for it and toUsableMultiMap leaves it alone.
	/// </summary>
	private const int DEFAULT_USABLE_MULTI_MAP_ID = -1;

	/// <summary>
	/// init fills two tables here: slot 0 from the built-in sheet and slot 1 from the DLC sheet.
	/// getMultiMapInfos indexes this array by the CONTENT_TYPE value cast to int, so the slot order
	/// must match that enum.
	/// </summary>
	private MultiMapInfoDataTable[] _multiMapInfos;
	/// <summary>
	/// Sum of randomSelectWeight over every non-null entry in both tables, for example 6 for
	/// weights 3, 1 and 2. It is the upper bound passed to the random range in
	/// getRandomMultiMapInfo, where it is cast to int.
	/// </summary>
	private uint _multiMapRandomSelectWeightSum;

	/// <summary>
	/// Same layout as _multiMapInfos, but init leaves slot 1 null, and every loop over this array
	/// skips null slots.
	/// </summary>
	private GPMapInfoDataTable[] _gpMapInfos;
	private uint _gpMapRandomSelectWeightSum;

	/// <summary>
	/// One array per rule type index 0 to 3, each holding the IDs of the GP maps with that
	/// ruleType. A slot stays null when no map has that rule type.
	/// </summary>
	private GPMapID[][] _gpMapIdByRuleTypes;

	private MultiBattleGemsAcquisitionConditionInfoDataTable _multiBattleGemsAcquisitionConditionInfos;

	/// <summary>
	/// Maps each world's worldIdKey, boxed as uint, to its story map table. Lookups must also pass
	/// a uint, because a Hashtable key boxed as a different integer type does not compare equal.
	/// </summary>
	private Hashtable _storyMapInfos;

	private GPBattleRuleCrystalInfoDataTable _gpBattleRuleCrystalInfoDataTable;

	private GPBattleRuleClassicInfoDataTable _gpBattleRuleClassicInfoDataTabale;

	public struct MultiMapID
	{
		public MultiMapInfoTypedef.CONTENT_TYPE mapContentType;

		public byte mapId;

		public static MultiMapID create()
		{
			MultiMapID res = new MultiMapID()
			{
				mapContentType = MultiMapInfoTypedef.CONTENT_TYPE.MAX,
				mapId = byte.MaxValue
			};

			return res;
		}

		/// <summary>
		/// getMultiMapId returns this for a null row. Because it is a static readonly struct field,
		/// calling set on it changes only a temporary copy, never the field itself.
		/// </summary>
		public static readonly MultiMapID INVALID_ID = create();

		/// <summary>
		/// Copies the content type and map ID from a table row. A null row leaves the current
		/// values unchanged rather than resetting them to INVALID_ID.
		/// </summary>
		public void set(MultiMapInfoDataTable.MultiMapInfoData multiMapInfo)
		{
			if (multiMapInfo == null)
			{
				return;
			}

			this.mapContentType = multiMapInfo.contentType;
			this.mapId = multiMapInfo.mapId;
		}
	}

	public struct GPMapID
	{
		public GPMapInfoTypedef.CONTENT_TYPE mapContentType;

		public byte mapId;

		public static GPMapID create()
		{
			GPMapID res = new GPMapID()
			{
				mapContentType = GPMapInfoTypedef.CONTENT_TYPE.MAX,
				mapId = byte.MaxValue
			};

			return res;
		}

		/// <summary>
		/// Sentinel with content type MAX and mapId 255, returned by getGpMapId for a null row.
		/// </summary>
		public static readonly GPMapID INVALID_ID = create();

		public void set(GPMapInfoDataTable.GPMapInfoData gpMapInfo)
		{
			if (gpMapInfo == null)
			{
				return;
			}

			this.mapContentType = gpMapInfo.contentType;
			this.mapId = gpMapInfo.mapId;
		}
	}

	public struct StoryMapID
	{
		public byte worldId;

		public byte stageId;

		public static StoryMapID create()
		{
			// Unlike the other two ID types, the invalid story ID is world 0, stage 0, which
			// equals default(StoryMapID), so an unassigned StoryMapID also reads as invalid.
			StoryMapID res = new StoryMapID()
			{
				worldId = 0,
				stageId = 0
			};

			return res;
		}

		public static readonly StoryMapID INVALID_ID = create();

		public void set(StoryMapInfoDataTable.StoryMapInfoData storyMapInfo)
		{
			if (storyMapInfo == null)
			{
				return;
			}

			this.worldId = storyMapInfo.worldId;
			this.stageId = storyMapInfo.stageId;
		}

		/// <summary>
		/// Builds the same world/stage key from a story flow row, so a flow entry can be resolved
		/// through getStoryMapInfo.
		/// </summary>
		public void set(StoryFlowDataTable.StoryFlowData storyFlowInfo)
		{
			if (storyFlowInfo == null)
			{
				return;
			}

			this.worldId = storyFlowInfo.worldId;
			this.stageId = storyFlowInfo.stageId;
		}
	}

	/// <summary>
	/// 対人戦マップIDの取得
	/// </summary>
	/// <param name="multiMapInfo"></param>
	/// <returns></returns>
	public static MultiMapID getMultiMapId(MultiMapInfoDataTable.MultiMapInfoData multiMapInfo)
	{
		// Unlike MultiMapID.set, a null row here yields INVALID_ID instead of leaving earlier
		// values in place.
		if (multiMapInfo == null)
		{
			return MultiMapID.INVALID_ID;
		}

		MultiMapID multiMapId = new MultiMapID()
		{
			mapContentType = multiMapInfo.contentType,
			mapId = multiMapInfo.mapId
		};

		return multiMapId;
	}

	/// <summary>
	/// GPマップIDの取得
	/// </summary>
	/// <param name="gpMapInfo"></param>
	/// <returns></returns>
	public static GPMapID getGpMapId(GPMapInfoDataTable.GPMapInfoData gpMapInfo)
	{
		if (gpMapInfo == null)
		{
			return GPMapID.INVALID_ID;
		}

		GPMapID gpMapId = new GPMapID()
		{
			mapContentType = gpMapInfo.contentType,
			mapId = gpMapInfo.mapId
		};

		return gpMapId;
	}

	/// <summary>
	/// ストーリーマップIDの取得
	/// </summary>
	/// <param name="storyMapInfo"></param>
	/// <returns></returns>
	public static StoryMapID getStoryMapId(StoryMapInfoDataTable.StoryMapInfoData storyMapInfo)
	{
		if (storyMapInfo == null)
		{
			return StoryMapID.INVALID_ID;
		}

		StoryMapID storyMapId = new StoryMapID()
		{
			worldId = storyMapInfo.worldId,
			stageId = storyMapInfo.stageId
		};

		return storyMapId;
	}

	/// <summary>
	/// 初期化
	/// </summary>
	/// <returns></returns>
	public IEnumerator init()
	{
		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();

		IHandle
			cmnResHdl = resMgr.load("common_pack");

		// Polls once per frame by yielding null, so this coroutine spans as many frames as the
		// pack takes to load. Nothing below runs before the handle reports loaded.
		while (!resMgr.isLoaded(cmnResHdl))
		{
			yield return null;
		}

		this._multiMapInfos = new MultiMapInfoDataTable[2];
		this._multiMapInfos[0] = resMgr.cloneExcelData<MultiMapInfoDataTable>(cmnResHdl, "MultiMapInfoDataTable_builtin");
		this._multiMapInfos[1] = resMgr.cloneExcelData<MultiMapInfoDataTable>(cmnResHdl, "MultiMapInfoDataTable_dlc");

		// Reset before summing, so a second init call does not add onto the previous total.
		this._multiMapRandomSelectWeightSum = 0;

		for (int typeIdx = 0; typeIdx < this._multiMapInfos.Length; ++typeIdx)
		{
			MultiMapInfoDataTable dataTable = this._multiMapInfos[typeIdx];
			if (dataTable == null)
			{
				continue;
			}

			for (int infoIdx = 0; infoIdx < dataTable.multiMapInfoDataCount; ++infoIdx)
			{
				MultiMapInfoDataTable.MultiMapInfoData multiMapInfo = dataTable.getMultiMapInfoData(infoIdx);
				if (multiMapInfo == null)
				{
					continue;
				}

				this._multiMapRandomSelectWeightSum += multiMapInfo.randomSelectWeight;
			}
		}

		this._gpMapInfos = new GPMapInfoDataTable[2];
		this._gpMapInfos[0] = resMgr.cloneExcelData<GPMapInfoDataTable>(cmnResHdl, "GPMapInfoDataTable_builtin");
		// No DLC table exists for GP maps; this slot stays null, and the loops below skip it.
		this._gpMapInfos[1] = null;
		
		this._gpMapRandomSelectWeightSum = 0;

		for (int typeIdx = 0; typeIdx < this._gpMapInfos.Length; ++typeIdx)
		{
			GPMapInfoDataTable dataTable = this._gpMapInfos[typeIdx];
			if (dataTable == null)
			{
				continue;
			}

			// initTable runs on each GP table before its entries are read, and resetInternal pairs
			// it with destroyTable.
			dataTable.initTable();

			for (int infoIdx = 0; infoIdx < dataTable.gpMapInfoDataCount; ++infoIdx)
			{
				GPMapInfoDataTable.GPMapInfoData gpMapInfo = dataTable.getGPMapInfoData(infoIdx);
				if (gpMapInfo == null)
				{
					continue;
				}

				this._gpMapRandomSelectWeightSum += gpMapInfo.randomSelectWeight;
			}
		}

		// First pass of a two-pass bucket fill: it counts GP maps per rule type into four slots.
		// Entries whose ruleType fails isValidIndex are dropped from both passes.
		int[] gpMapCountByRuleTypes = new int[4];

		for (int typeIdx = 0; typeIdx < this._gpMapInfos.Length; ++typeIdx)
		{
			GPMapInfoDataTable dataTable = this._gpMapInfos[typeIdx];
			if (dataTable == null)
			{
				continue;
			}

			for (int infoIdx = 0; infoIdx < dataTable.gpMapInfoDataCount; ++infoIdx)
			{
				GPMapInfoDataTable.GPMapInfoData gpMapInfo = dataTable.getGPMapInfoData(infoIdx);
				if (gpMapInfo == null)
				{
					continue;
				}

				int ruleTypeIdx = (int)gpMapInfo.ruleType;
				if (!gpMapCountByRuleTypes.isValidIndex(ruleTypeIdx))
				{
					continue;
				}

				gpMapCountByRuleTypes[ruleTypeIdx] += 1;
			}
		}

		this._gpMapIdByRuleTypes = new GPMapID[4][];

		// Allocates each rule type's array at its exact count, then resets that counter to 0 so
		// the next pass can reuse it as a write position. For example, counts 2, 0, 3, 0 give
		// arrays of length 2, null, 3 and null.
		for (int idx = 0; idx < this._gpMapIdByRuleTypes.Length; ++idx)
		{
			int len = gpMapCountByRuleTypes[idx];

			gpMapCountByRuleTypes[idx] = 0;

			if (len <= 0)
			{
				continue;
			}

			this._gpMapIdByRuleTypes[idx] = new GPMapID[len];
		}

		for (int typeIdx = 0; typeIdx < this._gpMapInfos.Length; ++typeIdx)
		{
			GPMapInfoDataTable dataTable = this._gpMapInfos[typeIdx];
			if (dataTable == null)
			{
				continue;
			}

			for (int infoIdx = 0; infoIdx < dataTable.gpMapInfoDataCount; ++infoIdx)
			{
				GPMapInfoDataTable.GPMapInfoData gpMapInfo = dataTable.getGPMapInfoData(infoIdx);
				if (gpMapInfo == null)
				{
					continue;
				}

				int ruleTypeIdx = (int)gpMapInfo.ruleType;
				if (!gpMapCountByRuleTypes.isValidIndex(ruleTypeIdx)
						|| !this._gpMapIdByRuleTypes.isValidIndex(ruleTypeIdx)
						|| this._gpMapIdByRuleTypes[ruleTypeIdx] == null)
				{
					continue;
				}

				// The counter is the next free slot, so the third map with rule type 2 lands at
				// index 2 of slot 2. It cannot pass the array length, because both passes visit
				// the same entries in the same order with the same filter.
				int gpMapIdIdx = gpMapCountByRuleTypes[ruleTypeIdx];
				this._gpMapIdByRuleTypes[ruleTypeIdx][gpMapIdIdx] = getGpMapId(gpMapInfo);

				gpMapCountByRuleTypes[ruleTypeIdx] += 1;
			}
		}

		// If a rule or gem table is missing, this reports it through Assert.raiseErrorIf and the
		// field stays null, so its find methods return null. A table that is present gets
		// initTable before any lookup uses it.
		this._gpBattleRuleCrystalInfoDataTable = resMgr.cloneExcelData<GPBattleRuleCrystalInfoDataTable>(cmnResHdl, "GPBattleRuleCrystalInfoDataTable");
		if (this._gpBattleRuleCrystalInfoDataTable == null)
		{
			Assert.raiseErrorIf(true, this._gpBattleRuleCrystalInfoDataTable == null);
		}
		else
		{
			this._gpBattleRuleCrystalInfoDataTable.initTable();
		}

		this._gpBattleRuleClassicInfoDataTabale = resMgr.cloneExcelData<GPBattleRuleClassicInfoDataTable>(cmnResHdl, "GPBattleRuleClassicInfoDataTable");
		if (this._gpBattleRuleClassicInfoDataTabale == null)
		{
			Assert.raiseErrorIf(true, this._gpBattleRuleClassicInfoDataTabale == null);
		}
		else
		{
			this._gpBattleRuleClassicInfoDataTabale.initTable();
		}

		this._multiBattleGemsAcquisitionConditionInfos = resMgr.cloneExcelData<MultiBattleGemsAcquisitionConditionInfoDataTable>(cmnResHdl, "MultiBattleGemsAcquisitionConditionInfoDataTable");
		if (this._multiBattleGemsAcquisitionConditionInfos == null)
		{
			Assert.raiseErrorIf(true, this._multiBattleGemsAcquisitionConditionInfos == null);
		}
		else
		{
			this._multiBattleGemsAcquisitionConditionInfos.initTable();
		}

		// The world list is read with getAsset rather than cloned, and it is used only before the
		// pack is unloaded below.
		WorldInfoDataTable worldInfos = resMgr.getAsset<WorldInfoDataTable>(cmnResHdl, "WorldInfoDataTable_main");
		if (worldInfos == null)
		{
			Assert.raiseErrorIf(true, worldInfos == null);
		}
		else
		{
			this._storyMapInfos = new Hashtable(worldInfos.worldInfoDataCount);

			for (int worldInfoIdx = 0; worldInfoIdx < worldInfos.worldInfoDataCount; ++worldInfoIdx)
			{
				WorldInfoDataTable.WorldInfoData worldInfo = worldInfos.getWorldInfoData(worldInfoIdx);
				if (worldInfo == null)
				{
					continue;
				}

				uint worldId = worldInfo.worldIdKey;

				// Each world's story table comes from a sheet whose name ends in the world key;
				// for example, key 3 reads "StoryMapInfoDataTable_world3". A world without such a
				// sheet is skipped, and getStoryMapInfos later returns null for it.
				StoryMapInfoDataTable dataTable =
					resMgr.cloneExcelData<StoryMapInfoDataTable>(
						cmnResHdl,
						"StoryMapInfoDataTable_world" + worldInfo.worldIdKey
					);

				if (dataTable == null)
				{
					continue;
				}

				dataTable.initTable();

				// Hashtable.Add throws ArgumentException if two worlds share the same worldIdKey.
				this._storyMapInfos.Add(worldId, dataTable);
			}
		}

		// Releases the pack handle only after every table has been taken from it, so anything read
		// from the pack must happen above this line.
		resMgr.unload(cmnResHdl);

		yield break;
	}

	/// <summary>
	/// 対人戦マップ情報を取得
	/// </summary>
	/// <param name="battleMapType"></param>
	/// <returns></returns>
	public MultiMapInfoDataTable getMultiMapInfos(MultiMapInfoTypedef.CONTENT_TYPE battleMapType)
	{
		// The content type cast to int selects the array slot. A value outside the array, or a
		// call before init, yields null.
		int dataTableIdx = (int)battleMapType;

		if (this._multiMapInfos == null
				|| !this._multiMapInfos.isValidIndex(dataTableIdx))
		{
			return null;
		}

		return this._multiMapInfos[dataTableIdx];
	}

	/// <summary>
	/// 対人戦マップ情報を取得
	/// </summary>
	/// <param name="multiMapId"></param>
	/// <returns></returns>
	public MultiMapInfoDataTable.MultiMapInfoData getMultiMapInfo(MultiMapID multiMapId)
	{
		MultiMapInfoDataTable dataTable = this.getMultiMapInfos(multiMapId.mapContentType);
		if (dataTable == null)
		{
			return null;
		}

		// mapId is passed as the row index into the table, whereas getGpMapInfo searches by ID
		// with findByMapId.
		return dataTable.getMultiMapInfoData(multiMapId.mapId);
	}

	/// <summary>
	/// ランダムに対人戦マップ情報を取得
	/// </summary>
	/// <returns></returns>
	public MultiMapInfoDataTable.MultiMapInfoData getRandomMultiMapInfo()
	{
		if (this._multiMapInfos == null)
		{
			return null;
		}

		// Cumulative-weight pick: draw r from RandomManager with bounds 0 and the weight sum, walk
		// the entries in table order adding their weights, and return the first whose running
		// total exceeds r. With weights 3, 1, 2 and r = 3, the totals are 3 (not above 3) and then
		// 4, so the second entry is chosen. A weight-0 entry can never be returned. The method
		// returns null if r is not below the full total.
		uint multiMapRandomSelectWeight = (uint)SingletonBase<RandomManager>.getInstance().range(0, (int)this._multiMapRandomSelectWeightSum);
		uint calcMultiMapRandomSelectWeightSum = 0;

		for (int typeIdx = 0; typeIdx < this._multiMapInfos.Length; ++typeIdx)
		{
			MultiMapInfoDataTable dataTable = this._multiMapInfos[typeIdx];
			if (dataTable == null)
			{
				continue;
			}

			for (int infoIdx = 0; infoIdx < dataTable.multiMapInfoDataCount; ++infoIdx)
			{
				MultiMapInfoDataTable.MultiMapInfoData multiMapInfo = dataTable.getMultiMapInfoData(infoIdx);
				if (multiMapInfo == null)
				{
					continue;
				}

				calcMultiMapRandomSelectWeightSum += multiMapInfo.randomSelectWeight;

				if (calcMultiMapRandomSelectWeightSum > multiMapRandomSelectWeight)
				{
					return multiMapInfo;
				}
			}
		}

		// ランダムで選ばれないはず
		return null;
	}

	/// <summary>
	/// GPマップ情報を取得
	/// </summary>
	/// <param name="gpMapType"></param>
	/// <returns></returns>
	public GPMapInfoDataTable getGpMapInfos(GPMapInfoTypedef.CONTENT_TYPE gpMapType)
	{
		int dataTableIdx = (int)gpMapType;

		if (this._gpMapInfos == null
			|| !this._gpMapInfos.isValidIndex(dataTableIdx))
		{
			return null;
		}

		return this._gpMapInfos[dataTableIdx];
	}

	/// <summary>
	/// GPマップ情報を取得
	/// </summary>
	/// <param name="gpMapId"></param>
	/// <returns></returns>
	public GPMapInfoDataTable.GPMapInfoData getGpMapInfo(GPMapID gpMapId)
	{
		// Unlike the multi map path, the row is found by searching the table for mapId, not by
		// using mapId as a row index.
		GPMapInfoDataTable dataTable = this.getGpMapInfos(gpMapId.mapContentType);
		if (dataTable == null)
		{
			return null;
		}

		return dataTable.findByMapId(gpMapId.mapId);
	}

	/// <summary>
	/// ランダムにGPマップ情報を取得
	/// </summary>
	/// <returns></returns>
	public GPMapInfoDataTable.GPMapInfoData getRandomGpMapInfo()
	{
		if (this._gpMapInfos == null)
		{
			return null;
		}

		// Same cumulative-weight pick as getRandomMultiMapInfo, but over the GP tables and
		// _gpMapRandomSelectWeightSum.
		uint gpMapRandomSelectWeight = (uint)SingletonBase<RandomManager>.getInstance().range(0, (int)this._gpMapRandomSelectWeightSum);
		uint calcGpMapRandomSelectWeightSum = 0;

		for (int typeIdx = 0; typeIdx < this._gpMapInfos.Length; ++typeIdx)
		{
			GPMapInfoDataTable dataTable = this._gpMapInfos[typeIdx];
			if (dataTable == null)
			{
				continue;
			}

			for (int infoIdx = 0; infoIdx < dataTable.gpMapInfoDataCount; ++infoIdx)
			{
				GPMapInfoDataTable.GPMapInfoData gpMapInfo = dataTable.getGPMapInfoData(infoIdx);
				if (gpMapInfo == null)
				{
					continue;
				}

				calcGpMapRandomSelectWeightSum += gpMapInfo.randomSelectWeight;

				if (calcGpMapRandomSelectWeightSum > gpMapRandomSelectWeight)
				{
					return gpMapInfo;
				}
			}
		}

		// ランダムで選ばれないはず
		return null;
	}

	/// <summary>
	/// ルールタイプに適用されるGPマップ数を取得
	/// </summary>
	/// <param name="ruleType"></param>
	/// <returns></returns>
	public int getGpMapCountByRule(GPMapInfoTypedef.RULE_TYPE ruleType)
	{
		int ruleTypeIdx = (int)ruleType;

		if (this._gpMapIdByRuleTypes == null
			|| !this._gpMapIdByRuleTypes.isValidIndex(ruleTypeIdx)
			|| this._gpMapIdByRuleTypes[ruleTypeIdx] == null)
		{
			return 0;
		}

		// Returns the bucket length built by init, and 0 for a rule type with no maps or before
		// init.
		return this._gpMapIdByRuleTypes[ruleTypeIdx].Length;
	}

	/// <summary>
	/// ルールタイプに適用されるGPマップのマップID列を取得
	/// </summary>
	/// <param name="ruleType"></param>
	/// <returns></returns>
	public GPMapID[] getGpMapIdsByRuleType(GPMapInfoTypedef.RULE_TYPE ruleType)
	{
		int ruleTypeIdx = (int)ruleType;

		if (this._gpMapIdByRuleTypes == null
			|| !this._gpMapIdByRuleTypes.isValidIndex(ruleTypeIdx)
			|| this._gpMapIdByRuleTypes[ruleTypeIdx] == null)
		{
			return null;
		}

		// Returns the stored array itself, not a copy, so writing into it changes what later calls
		// see.
		return this._gpMapIdByRuleTypes[ruleTypeIdx];
	}

	/// <summary>
	/// ストーリーマップ情報を取得
	/// </summary>
	/// <param name="worldId"></param>
	/// <returns></returns>
	public StoryMapInfoDataTable getStoryMapInfos(uint worldId)
	{
		// A byte worldId from StoryMapID is widened to uint by this parameter, so the lookup
		// matches the uint keys stored by init.
		if (this._storyMapInfos == null
			|| !this._storyMapInfos.ContainsKey(worldId))
		{
			return null;
		}

		return (this._storyMapInfos[worldId] as StoryMapInfoDataTable);
	}

	/// <summary>
	/// ストーリーマップ情報を取得
	/// </summary>
	/// <param name="storyMapId"></param>
	/// <returns></returns>
	public StoryMapInfoDataTable.StoryMapInfoData getStoryMapInfo(StoryMapID storyMapId)
	{
		StoryMapInfoDataTable dataTable = this.getStoryMapInfos(storyMapId.worldId);
		if (dataTable == null)
		{
			return null;
		}

		return dataTable.findByStageId(storyMapId.stageId);
	}

	/// <summary>
	/// 上限までの対人戦マップを使用できるか
	/// </summary>
	/// <returns></returns>
	public bool isUsableMultiMap(MultiMapInfoDataTable.MultiMapInfoData multiMapInfo)
	{
		if (multiMapInfo == null)
		{
			return false;
		}

		// For built-in maps, releaseId selects which unlock save data is asked about.
		int releaseId = multiMapInfo.releaseId;

		switch (multiMapInfo.contentType)
		{
			case MultiMapInfoTypedef.CONTENT_TYPE.BUILTIN:
				if (releaseId == DEFAULT_USABLE_MULTI_MAP_ID)
				{
					return true;
				}

				return SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData.isUsableBuiltinMultiMap(releaseId);

			// DLC maps, and any other content type, are never reported usable by this method.
			case MultiMapInfoTypedef.CONTENT_TYPE.DLC:
				return false;

			default:
				return false;
		}
	}

	/// <summary>
	/// 上限までの対人戦マップを使用できる状態にする
	/// </summary>
	/// <param name="multiMapInfo"></param>
	public void toUsableMultiMap(MultiMapInfoDataTable.MultiMapInfoData multiMapInfo)
	{
		if (multiMapInfo == null)
		{
			return;
		}

		int releaseId = multiMapInfo.releaseId;

		switch (multiMapInfo.contentType)
		{
			case MultiMapInfoTypedef.CONTENT_TYPE.BUILTIN:
				if (releaseId == DEFAULT_USABLE_MULTI_MAP_ID)
				{
					return;
				}

				// Records the unlock in save data's systemData. Maps with releaseId -1 and DLC
				// maps return without any change.
				SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData.openBuiltinMultiMap(multiMapInfo.releaseId);
				break;

			case MultiMapInfoTypedef.CONTENT_TYPE.DLC:
				return;

			default:
				return;
		}
	}

	/// <summary>
	/// GP戦　クリスタルルール情報を取得
	/// </summary>
	/// <param name="gpMapInfo">当該GP戦情報</param>
	/// <returns></returns>
	public GPBattleRuleCrystalInfoDataTable.GPBattleRuleCrystalInfoData findGpBattleRuleCrystalInfo(
		GPMapInfoDataTable.GPMapInfoData gpMapInfo
	)
	{
		if (gpMapInfo == null)
		{
			return null;
		}

		if (this._gpBattleRuleCrystalInfoDataTable == null)
		{
			return null;
		}

		// A map whose ruleType is not CRYSTAL yields null even if its ruleInfoKey exists in the
		// crystal table, because each key is looked up only in the table for its own rule.
		if (gpMapInfo.ruleType != GPMapInfoTypedef.RULE_TYPE.CRYSTAL)
		{
			return null;
		}

		return this._gpBattleRuleCrystalInfoDataTable.findByCrystalRuleInfoKey(gpMapInfo.ruleInfoKey);
	}

	/// <summary>
	/// GP戦　クラシックルール情報を取得
	/// </summary>
	/// <param name="gpMapInfo"></param>
	/// <returns></returns>
	public GPBattleRuleClassicInfoDataTable.GPBattleRuleClassicInfoData findGpBattleRuleClassicInfo(
		GPMapInfoDataTable.GPMapInfoData gpMapInfo
	)
	{
		if (gpMapInfo == null)
		{
			return null;
		}

		if (this._gpBattleRuleClassicInfoDataTabale == null)
		{
			return null;
		}

		if (gpMapInfo.ruleType != GPMapInfoTypedef.RULE_TYPE.CLASSIC)
		{
			return null;
		}

		return this._gpBattleRuleClassicInfoDataTabale.findByClassicRuleInfoKey(gpMapInfo.ruleInfoKey);
	}

	/// <summary>
	/// GPマップ情報より、ルールの注意文言のキーを取得する
	/// </summary>
	/// <param name="gpMapInfo"></param>
	/// <returns></returns>
	public string findGpTipsKeyByGpMapInfo(
		GPMapInfoDataTable.GPMapInfoData gpMapInfo
	)
	{
		if (gpMapInfo == null)
		{
			return string.Empty;
		}

		// Dispatches on rule type to the matching rule table and returns that row's tipsKey. It
		// returns an empty string when the map, the table or the row is missing.
		switch (gpMapInfo.ruleType)
		{
			case GPMapInfoTypedef.RULE_TYPE.CRYSTAL:
			{
				GPBattleRuleCrystalInfoDataTable.GPBattleRuleCrystalInfoData gpBattleRuleCrystalInfo = this.findGpBattleRuleCrystalInfo(gpMapInfo);

				if (gpBattleRuleCrystalInfo == null)
				{
					return string.Empty;
				}

				return gpBattleRuleCrystalInfo.tipsKey;
			}
			case GPMapInfoTypedef.RULE_TYPE.CLASSIC:
			{
				GPBattleRuleClassicInfoDataTable.GPBattleRuleClassicInfoData gpBattleRuleClassicInfo = this.findGpBattleRuleClassicInfo(gpMapInfo);

				if (gpBattleRuleClassicInfo == null)
				{
					return string.Empty;
				}

				return gpBattleRuleClassicInfo.tipsKey;
			}
			default:
				// For any other rule value, the assertion message reports the map's name key and
				// the allowed range 0 to MAX.
				Assert.raiseErrorIf(true, ((int)gpMapInfo.ruleType < 0 || (int)gpMapInfo.ruleType >= (int)GPMapInfoTypedef.RULE_TYPE.MAX), "{0} : {1} <= {2} < {3} is false.", gpMapInfo.mapNameLocaleKey, 0, gpMapInfo.ruleType, (int)GPMapInfoTypedef.RULE_TYPE.MAX);
				return string.Empty;
		}
	}

	/// <summary>
	/// 条件キーより、ジェム獲得条件情報を取得する
	/// </summary>
	/// <param name="conditionKey"></param>
	/// <returns></returns>
	public MultiBattleGemsAcquisitionConditionInfoDataTable.MultiBattleGemsAcquisitionConditionInfoData getGemAcquisitionCondition(
		string conditionKey
	)
	{
		if (this._multiBattleGemsAcquisitionConditionInfos == null)
		{
			return null;
		}

		// Returns null when init never loaded the gem table.
		return this._multiBattleGemsAcquisitionConditionInfos.findByConditionKey(conditionKey);
	}

	/// <summary>
	/// リセット
	/// </summary>
	protected override void resetInternal()
	{
		// Releases the loaded tables. The story Hashtable is cleared and dropped, and the GP ID
		// buckets are nulled slot by slot.
		ResetUtility.destroy<MultiMapInfoDataTable>(ref this._multiMapInfos);

		if (this._storyMapInfos != null)
		{
			this._storyMapInfos.Clear();
			this._storyMapInfos = null;
		}

		ResetUtility.destroy<MultiBattleGemsAcquisitionConditionInfoDataTable>(ref this._multiBattleGemsAcquisitionConditionInfos);

		if (this._gpMapIdByRuleTypes != null)
		{
			for (int i = 0; i < this._gpMapIdByRuleTypes.Length; ++i)
			{
				this._gpMapIdByRuleTypes[i] = null;
			}

			this._gpMapIdByRuleTypes = null;
		}

		// destroyTable runs on each GP table, pairing with initTable in init, before
		// ResetUtility.destroy releases the array.
		if (this._gpMapInfos != null)
		{
			for (int i = 0; i < this._gpMapInfos.Length; ++i)
			{
				GPMapInfoDataTable dataTable = this._gpMapInfos[i];
				if (dataTable == null)
				{
					continue;
				}

				dataTable.destroyTable();
			}
		}

		ResetUtility.destroy<GPMapInfoDataTable>(ref this._gpMapInfos);

		ResetUtility.destroy<GPBattleRuleCrystalInfoDataTable>(ref this._gpBattleRuleCrystalInfoDataTable);

		ResetUtility.destroy<GPBattleRuleClassicInfoDataTable>(ref this._gpBattleRuleClassicInfoDataTabale);
	}
}
