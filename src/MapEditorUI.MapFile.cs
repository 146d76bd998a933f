using System.IO;

public partial class MapEditorUI
{
	//--------------------------------------------------
	// ファイルの選択
	//--------------------------------------------------
	/// <summary>The setting (environment variable) naming the map file to load and save.</summary>
	private const string MAP_FILE_SETTING = "GAME_MAP_EDITOR_FILE";
	/// <summary>The setting naming the map resource data file to load.</summary>
	private const string RESOURCE_FILE_SETTING = "GAME_MAP_EDITOR_RESOURCE_FILE";

	/// <summary>The map file last loaded or saved, which onClickOverWrite saves to; empty for a new map.</summary>
	private string _mapFilePath = string.Empty;

	//--------------------------------------------------
	// マップの作成
	//--------------------------------------------------
	/// <summary>
	/// Builds the pallets for the map data (its statues) and then the map, and shows the map's
	/// settings in the UI.
	/// </summary>
	private void createMap( MapData mapData ) {
		createPallet( mapData );
		_scene.createMap( mapData );

		revengeCartIndexY.text = mapController.revengeCartIndexY.ToString();
		mapItemDataId.text = mapController.mapItemDataId;
		classicStageToggle.isOn = mapController.isClassic;
		_isCreated = true;
	}

	/// <summary>
	/// The resource data file that the map names, looked up in the map's own folder (map and map
	/// resource data are kept in one folder); empty when the map names none or it is not there.
	/// </summary>
	private static string findMapResourceFile( string mapPath, string mapResourceFileName ) {
		if( string.IsNullOrEmpty( mapResourceFileName ) ) { return string.Empty; }
		string dir = Path.GetDirectoryName( Path.GetFullPath( mapPath ) );
		string[] files = Directory.GetFiles( dir, mapResourceFileName + ".*" );
		return ( files.Length > 0 ) ? files[0] : string.Empty;
	}
}
