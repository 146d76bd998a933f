/*
 * Turns the map placed in the editor into assets. createMapData scans every used index for the
 * bounding box and for the index of each parent object, then shifts x and z by the lowest used
 * values so the data starts at 0 while y keeps its height. Start points, boss, goal, areas and
 * camera targets are looked up by their parent's index and shifted by the same offset. Every
 * MapData field is written by name through reflection. createShapeData marks which cells from
 * minIndex to maxIndex hold an object.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using UnityEngine;

public partial class EditorMapController
{
	//------------------------------------------------------------
	// ファイル
	//------------------------------------------------------------
	/// <summary>
	/// A data asset kept as a file: the JSON of its serialized fields, named after the file.
	/// </summary>
	private static T loadDataAsset<T>(string filePath) where T : ScriptableObject
	{
		T asset = ScriptableObject.CreateInstance<T>();
		// A ScriptableObject cannot be made by JsonUtility.FromJson, so the JSON is written over
		// the fields of the instance created above.
		JsonUtility.FromJsonOverwrite(File.ReadAllText(filePath), asset);
		asset.name = Path.GetFileNameWithoutExtension(filePath);
		return asset;
	}

	/// <summary>
	/// The prefab kept in a .prefab file, read as the one asset of a bundle made of that file; null
	/// when there is no such file.
	/// </summary>
	private static GameObject loadPrefabAsset(string filePath)
	{
		if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
		{
			return null;
		}

		MemoryStream ms = new MemoryStream();
		// leaveOpen is true so that ms can still be read after the archive is disposed. Disposing
		// the archive writes the end of the zip, so ToArray has to come after this block.
		using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
		{
			byte[] bytes = File.ReadAllBytes(filePath);
			using (Stream s = zip.CreateEntry(Path.GetFileName(filePath)).Open())
			{
				s.Write(bytes, 0, bytes.Length);
			}
		}
		AssetBundle bundle = AssetBundle.LoadFromMemory(ms.ToArray());
		// The asset is looked up by the file's name without its extension. A bundle that fails to
		// load gives null.
		return (bundle != null) ? bundle.LoadAsset<GameObject>(Path.GetFileNameWithoutExtension(filePath)) : null;
	}

	/// <summary>
	/// Sets a serialized field of the map data by its name, as the inspector writes an asset.
	/// </summary>
	private static void setSerializedField(MapData mapData, string fieldName, object value)
	{
		// Only instance fields declared non-public on MapData are found. A misspelled name makes
		// GetField return null, and SetValue then throws. A value whose type does not fit the
		// field also throws.
		typeof(MapData).GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(mapData, value);
	}

	//------------------------------------------------------------
	// MapDataの作成
	//------------------------------------------------------------
	/// <summary>
	/// The map data of the placed map. Indices are cut down in x and z to the cells in use (the
	/// lowest used x and z become 0); y and revengeCartIndexY keep their height.
	/// </summary>
	private MapData createMapData(string mapItemDataId)
	{
		MapData mapData = ScriptableObject.CreateInstance<MapData>();

		// 親オブジェクトの位置と使用範囲
		IntVector3[] allIndex = getAllIndex();
		Dictionary<AbstractMapObjectInfo, IntVector3> parentIndices = new Dictionary<AbstractMapObjectInfo, IntVector3>();
		IntVector3 min = (allIndex.Length > 0) ? allIndex[0] : IntVector3.ZERO;
		// With no used index, min is zero and max is -1 in every axis. The array sizes below then
		// all come to 0, for example max.x - min.x + 1 = -1 - 0 + 1 = 0.
		IntVector3 max = (allIndex.Length > 0) ? allIndex[0] : new IntVector3(-1, -1, -1);
		foreach (IntVector3 index in allIndex)
		{
			min = IntVector3.min(min, index);
			max = IntVector3.max(max, index);
			AbstractMapObjectInfo info = getMapObjectInfo(index);
			if (info.isParent)
			{
				// Only parent cells are recorded. Each start point, boss and goal below must be a
				// parent, or its dictionary lookup throws.
				parentIndices[info] = index;
			}
		}
		// y is not shifted, so heights and _revengeCartIndexY stay consistent.
		IntVector3 offset = new IntVector3(min.x, 0, min.z);

		// マップオブジェクト
		MapData.MapObjectArray2D[] mapObjects = new MapData.MapObjectArray2D[max.x - min.x + 1];
		List<string> enemyNames = new List<string>();
		for (int x = 0 ; x < mapObjects.Length ; ++x)
		{
			mapObjects[x] = new MapData.MapObjectArray2D();
			// y is sized by max.y + 1 rather than by the used range, because y has no offset.
			mapObjects[x].resize(max.y + 1);
			for (int y = 0 ; y < mapObjects[x].length ; ++y)
			{
				mapObjects[x][y] = new MapData.MapObjectArray1D();
				mapObjects[x][y].resize(max.z - min.z + 1);
				for (int z = 0 ; z < mapObjects[x][y].length ; ++z)
				{
					AbstractMapObjectInfo info = getMapObjectInfo(new IntVector3(x, y, z) + offset);
					if (info == null || !info.isExistObject)
					{
						// Empty cells still get an entry, with an empty resourceType, so every
						// slot of the array is filled.
						mapObjects[x][y][z] = new MapData.MapObject() { resourceType = string.Empty };
						continue;
					}
					mapObjects[x][y][z] = info.toMapObject(offset);
					// Each enemy name is kept once. Gate enemies come first in scan order, then
					// start-point enemies.
					if (!string.IsNullOrEmpty(info.mapObjParams.enemyGateEnemyName) && !enemyNames.Contains(info.mapObjParams.enemyGateEnemyName))
					{
						enemyNames.Add(info.mapObjParams.enemyGateEnemyName);
					}
				}
			}
		}
		setSerializedField(mapData, "_mapObjects", mapObjects);

		// プレイヤーの開始位置
		IntVector3[] startPoints = new IntVector3[_playerStartPointCount];
		MapDef.DIR[] startDirections = new MapDef.DIR[_playerStartPointCount];
		for (int i = 0 ; i < _playerStartPointCount ; ++i)
		{
			// Only the first _playerStartPointCount entries of _playerStartPoints are written.
			startPoints[i] = parentIndices[_playerStartPoints[i]] - offset;
			startDirections[i] = _playerStartPoints[i].mapObjParams.direction;
		}
		setSerializedField(mapData, "_startPoints", startPoints);
		setSerializedField(mapData, "_startDirections", startDirections);

		// エネミーの開始位置
		MapData.EnemyStartPointData[] enemyStartPoints = new MapData.EnemyStartPointData[_enemyStartPointCount];
		for (int i = 0 ; i < _enemyStartPointCount ; ++i)
		{
			AbstractMapObjectInfo info = _enemyStartPoints[i];
			enemyStartPoints[i] = new MapData.EnemyStartPointData() { name = info.mapObjParams.enemyName, index = parentIndices[info] - offset, direction = info.mapObjParams.direction };
			if (!enemyNames.Contains(info.mapObjParams.enemyName))
			{
				enemyNames.Add(info.mapObjParams.enemyName);
			}
		}
		setSerializedField(mapData, "_enemyStartPointDatas", enemyStartPoints);
		setSerializedField(mapData, "_useEnemyList", enemyNames.ToArray());

		// エスコートターゲットの開始位置
		MapData.EscortTargetStartPointData[] escortStartPoints = new MapData.EscortTargetStartPointData[_escortTargetStartPointCount];
		for (int i = 0 ; i < _escortTargetStartPointCount ; ++i)
		{
			AbstractMapObjectInfo info = _escortTargetStartPoints[i];
			escortStartPoints[i] = new MapData.EscortTargetStartPointData() { index = parentIndices[info] - offset, direction = info.mapObjParams.direction };
		}
		setSerializedField(mapData, "_escortTargetStartPointDatas", escortStartPoints);

		// ボスとゴール
		if (_bossStartPoint != null)
		{
			setSerializedField(mapData, "_bossPoint", parentIndices[_bossStartPoint] - offset);
			setSerializedField(mapData, "_bossDirection", _bossStartPoint.mapObjParams.direction);
		}
		if (_goalPoint != null)
		{
			setSerializedField(mapData, "_goalPoint", parentIndices[_goalPoint] - offset);
		}

		// エリア: a camera target belongs to every area named in its area slots
		List<MapData.AreaData> camTargetAreas = new List<MapData.AreaData>();
		List<MapData.EscortTargetGoalAreaData> escortGoalAreas = new List<MapData.EscortTargetGoalAreaData>();
		foreach (MapEditorArea area in _areas)
		{
			if (area == null)
			{
				continue;
			}
			IntVector3 areaMax = area.pivot + area.size;
			if (area.type == MapEditorArea.TYPE.ESCORT_TARGET_GOAL)
			{
				MapData.EscortTargetGoalAreaData goalArea = createEscortTargetGoalAreaData(area.pivot, areaMax, max.y + 1, this.mapLengthX, this.mapLengthZ);
				// The goal area is built in unshifted map indices, then moved. Its effect
				// positions are moved by the world position of the offset, not by the index.
				goalArea.minIndex -= offset;
				goalArea.maxIndex -= offset;
				for (int i = 0 ; i < goalArea.effectDatas.Length ; ++i)
				{
					goalArea.effectDatas[i].pos -= MapUtility.indexToPos(offset);
				}
				escortGoalAreas.Add(goalArea);
				continue;
			}

			List<IntVector3> camTargets = new List<IntVector3>();
			foreach (MapEditorCameraTarget camTarget in _camTargets)
			{
				if (camTarget == null)
				{
					continue;
				}
				// The break stops at the first slot naming this area, so a target is added once
				// per area even when two of its slots name it.
				for (int slot = 0 ; slot < MapEditorCameraTarget.AREA_COUNT_MAX ; ++slot)
				{
					if (camTarget.getArea(slot) != area.index)
					{
						continue;
					}
					camTargets.Add(camTarget.mapIndex - offset);
					break;
				}
			}
			camTargetAreas.Add(new MapData.AreaData() { minIndex = area.pivot - offset, maxIndex = areaMax - offset, camTargets = camTargets.ToArray() });
		}
		setSerializedField(mapData, "_camTargetAreas", camTargetAreas.ToArray());
		setSerializedField(mapData, "_escortGoalAreas", escortGoalAreas.ToArray());

		// リソースと像
		MapResourceData mapResource = null;
		if (loadResourceData(out mapResource))
		{
			string mapResourceFileName = getMapResourceFileName(mapResource);
			setSerializedField(mapData, "_mapResourceFileName", mapResourceFileName);
			setSerializedField(mapData, "_mapResourcePackName", getMapResourcePackName(mapResourceFileName));
		}
		string[] statueNames = new string[StatueDataTable.STATUE_RESOURCE_TYPE_TABLE.Length];
		for (int i = 0 ; i < statueNames.Length ; ++i)
		{
			// The names are taken in the order of STATUE_RESOURCE_TYPE_TABLE. An entry that is not
			// a string becomes null.
			statueNames[i] = _statueNames[StatueDataTable.STATUE_RESOURCE_TYPE_TABLE[i]] as string;
		}
		setSerializedField(mapData, "_useStatueNames", statueNames);

		setSerializedField(mapData, "_mapItemDataId", mapItemDataId);
		setSerializedField(mapData, "_revengeCartIndexY", _revengeCartIndexY);
		setSerializedField(mapData, "_isClassic", _isClassic);
		return mapData;
	}

	//------------------------------------------------------------
	// 形状データの作成
	//------------------------------------------------------------
	/// <summary>
	/// The shape of the placed map as a statue's shape data: the cells from minIndex to maxIndex,
	/// [x][y][z], true where an object stands.
	/// </summary>
	private BlockShapeData createShapeData()
	{
		BlockShapeData shapeData = ScriptableObject.CreateInstance<BlockShapeData>();
		// The size is maxIndex - minIndex + 1, clamped to at least 0 in each axis. For example,
		// min (2,0,1) and max (4,3,1) give 3 by 4 by 1 cells.
		shapeData.shapeDatas = BlockShapeData.createBoxShape(IntVector3.max(maxIndex - minIndex + IntVector3.ONE, IntVector3.ZERO));
		for (int x = 0 ; x < shapeData.shapeDatas.Length ; ++x)
		{
			for (int y = 0 ; y < shapeData.shapeDatas[x].length ; ++y)
			{
				for (int z = 0 ; z < shapeData.shapeDatas[x][y].length ; ++z)
				{
					// Shape cell (x,y,z) is map index minIndex + (x,y,z).
					shapeData.shapeDatas[x][y][z] = isExistIndex(new IntVector3(x, y, z) + minIndex);
				}
			}
		}
		return shapeData;
	}
}
