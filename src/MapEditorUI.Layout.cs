using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The map editor UI's set-up, which its scene holds.
/// </summary>
public partial class MapEditorUI
{
	//---------------------------------------------------------
	/// <summary>
	/// The pallet prefab is a toggle with a label; the eraser toggle, in no group (another pallet
	/// switches it off), runs onClickEraser; the Resource, New, Save and Load buttons run their
	/// handlers; the inspector holds its menus.
	/// </summary>
	public void layoutScene()
	{
		layoutInspector();
		if( _palletPrefab != null ) {
			if( _palletPrefab.GetComponent<Toggle>() == null ) {
				_palletPrefab.AddComponent<Toggle>();
			}
			GameObject label = SceneLayout.child( _palletPrefab.transform, "Label" ).gameObject;
			if( label.GetComponent<Text>() == null ) {
				label.AddComponent<Text>();
			}
		}
		if( _eraserToggle != null ) {
			Toggle eraser = _eraserToggle;
			eraser.group = null;
			eraser.onValueChanged.AddListener( _ => onClickEraser( eraser ) );
		}
		SceneLayout.button( transform, "ResourceButton", onClickResourceButton );
		SceneLayout.button( transform, "NewButton", onClickNewButton );
		SceneLayout.button( transform, "SaveButton", onClickSaveButton );
		SceneLayout.button( transform, "LoadButton", onClickLoadButton );
		layoutStatues();
		layoutControls();
	}

	//---------------------------------------------------------
	/// <summary>
	/// The display and classic stage toggles, in no group (each switches on and off by itself), and
	/// the revenge cart height field run their handlers; the OverWrite, Clear, OutputShapeData and
	/// Help buttons theirs, the help menu (hidden) its close button; a tab a pallet names shows that
	/// pallet. The UI panel, the screen's right column, tells the scene when the pointer enters and
	/// leaves it.
	/// </summary>
	private void layoutControls()
	{
		Toggle dispArea = _dispArea, dispCamTarget = _dispCamTarget, classic = _classicStageToggle;
		dispArea.group = null;
		dispCamTarget.group = null;
		classic.group = null;
		dispArea.onValueChanged.AddListener( _ => onClickDispArea( dispArea ) );
		dispCamTarget.onValueChanged.AddListener( _ => onClickDispCamTarget( dispCamTarget ) );
		classic.onValueChanged.AddListener( _ => onClickClassic( classic ) );
		_revengeCartIndexY.onValueChanged.AddListener( _ => onChangeRevengeCartIndexY( _revengeCartIndexY ) );
		SceneLayout.button( transform, "OverWriteButton", onClickOverWrite );
		SceneLayout.button( transform, "ClearButton", onClickClearButton );
		SceneLayout.button( transform, "OutputShapeDataButton", onClickOutputShapeDataButton );
		SceneLayout.button( transform, "HelpButton", onClickHelp );
		SceneLayout.button( _helpMenu.transform, "HelpCloseButton", onClickHelpClose );
		_helpMenu.SetActive( false );
		foreach( string pallet in new[] { "Block", "Unit", "Gimmick", "Statue", "Conveyor" } ) {
			SceneLayout.button( transform, pallet + "Tab", () => changeScrollView( pallet ) );
		}
		RectTransform panel = (RectTransform)SceneLayout.child( transform, "UIPanel" );
		panel.pivot = Vector2.right;
		panel.anchoredPosition = new Vector2( Screen.width, 0f );
		panel.sizeDelta = new Vector2( 200f, Screen.height );
		SceneLayout.on( panel.gameObject, EventTriggerType.PointerEnter, () => _scene.onEnterUI() );
		SceneLayout.on( panel.gameObject, EventTriggerType.PointerExit, () => _scene.onExitUI() );
	}

	//---------------------------------------------------------
	/// <summary>
	/// Each statue pallet's selector, named StatueSelector0 to 3, runs onSelectStatue.
	/// </summary>
	private void layoutStatues()
	{
		for( int i = 0; i < _statueInfos.Length; ++i ) {
			Dropdown selector = _statueInfos[i].statueSelector;
			selector.name = "StatueSelector" + i;
			selector.onValueChanged.AddListener( _ => onSelectStatue( selector ) );
		}
	}

	//---------------------------------------------------------
	/// <summary>
	/// The scene's statue data is the game's, in the common battle pack, which the init state has
	/// loaded when it shows the UI and calls initUI; each statue selector offers its statues.
	/// </summary>
	private void OnEnable()
	{
		if( _scene == null || _statueDataTable != null ) { return; }
		_statueDataTable = _scene.statueDataTable;
		foreach( StatueInfo info in _statueInfos ) {
			foreach( StatueDataTable.StatueData data in _statueDataTable.statueDatas ) {
				info.statueSelector.options.Add( new Dropdown.OptionData { text = data.statueName } );
			}
		}
	}

	//---------------------------------------------------------
	/// <summary>
	/// The enemy selector's and the enemy gate's enemy options are the enemies of the scene's enemy
	/// data, which the scene has loaded when it first shows the UI.
	/// </summary>
	private void Start()
	{
		EnemyDataTable enemies = _scene.enemyDataTable;
		foreach( Inspector.MENU_TYPE type in new[] { Inspector.MENU_TYPE.ENEMY_SELECTOR, Inspector.MENU_TYPE.ENEMY_GATE_KIND } ) {
			Dropdown selector = _inspectorMenu.getMenu<Dropdown>( type );
			for( int i = 0; i < enemies.enemyDataCount; ++i ) {
				selector.options.Add( new Dropdown.OptionData { text = enemies.getEnemyData( i ).name } );
			}
		}
	}

	//---------------------------------------------------------
	/// <summary>
	/// The inspector's menus, each named by its type and joined to its handler: the resource type
	/// label (a button showing its text), the buttons, the toggles, the moving floor's movement
	/// field (its edit ends) and the dropdowns with the options that the handlers read: the item
	/// types, the gate intervals in seconds (a new gate's 3 among them), the camera target's areas
	/// (none, then each area by its colour), the area types and the route directions.
	/// </summary>
	private void layoutInspector()
	{
		Transform root = SceneLayout.child( transform, "Inspector" );
		List<Inspector.Menu> menus = new List<Inspector.Menu>();
		inspectorMenu<Button>( root, Inspector.MENU_TYPE.MAP_RESOURCE_TYPE_LABEL, menus ).gameObject.AddComponent<Text>();
		inspectorMenu<Button>( root, Inspector.MENU_TYPE.OBJ_ROTATION, menus ).onClick.AddListener( onClickRotation );
		inspectorMenu<Button>( root, Inspector.MENU_TYPE.MOVE_FLOOR_ROUTE_PREV, menus ).onClick.AddListener( () => onClickAddMoveFloorRouteIndex( -1 ) );
		inspectorMenu<Button>( root, Inspector.MENU_TYPE.MOVE_FLOOR_ROUTE_NEXT, menus ).onClick.AddListener( () => onClickAddMoveFloorRouteIndex( 1 ) );
		inspectorMenu<Button>( root, Inspector.MENU_TYPE.MOVE_FLOOR_ROUTE_REMOVE, menus ).onClick.AddListener( onClickRemoveLastMoveFloorRoute );
		inspectorToggle( root, Inspector.MENU_TYPE.ITEM_EXCLUDE, menus, onClickItemExclude );
		inspectorToggle( root, Inspector.MENU_TYPE.DISP_SCOPE_BY_RIDDEN, menus, onClickDispScopeByRidden );
		inspectorToggle( root, Inspector.MENU_TYPE.SHAFT_EXTEND, menus, onClickShaftExtend );
		inspectorMenu<InputField>( root, Inspector.MENU_TYPE.MOVE_FLOOR_ROUTE_MOVEMENT_INPUT, menus ).onEndEdit.AddListener( _ => onChangeMoveFloorRouteMovement() );

		string[] areas = new[] { "なし" }.Concat( MapEditorArea.AREA_COLOR_NAMES ).ToArray();
		inspectorDropdown( root, Inspector.MENU_TYPE.ITEM_SELECTOR, menus, onSelectItem, enumNames( typeof(ItemTypedef.TYPE) ) );
		inspectorDropdown( root, Inspector.MENU_TYPE.ENEMY_SELECTOR, menus, onSelectEnemy );
		inspectorDropdown( root, Inspector.MENU_TYPE.ENEMY_GATE_INTERVAL, menus, onSelectEnemyGateInterval, "1", "2", "3", "5", "10" );
		inspectorDropdown( root, Inspector.MENU_TYPE.ENEMY_GATE_KIND, menus, onSelectEnemyGateEnemy );
		inspectorDropdown( root, Inspector.MENU_TYPE.CAM_TARGET_AREA_01, menus, onSelectCamTargetArea01, areas );
		inspectorDropdown( root, Inspector.MENU_TYPE.CAM_TARGET_AREA_02, menus, onSelectCamTargetArea02, areas );
		inspectorDropdown( root, Inspector.MENU_TYPE.CAM_TARGET_AREA_03, menus, onSelectCamTargetArea03, areas );
		inspectorDropdown( root, Inspector.MENU_TYPE.CAM_TARGET_AREA_04, menus, onSelectCamTargetArea04, areas );
		inspectorDropdown( root, Inspector.MENU_TYPE.CAM_TARGET_AREA_05, menus, onSelectCamTargetArea05, areas );
		inspectorDropdown( root, Inspector.MENU_TYPE.AREA_TYPE, menus, onSelectAreaType, enumNames( typeof(MapEditorArea.TYPE) ) );
		inspectorDropdown( root, Inspector.MENU_TYPE.MOVE_FLOOR_ROUTE_DIR_SELECTOR, menus, onSelectMoveFloorRouteDir, enumNames( typeof(EditorMapController.MOVE_FLOOR_ROUTE_DIR_TYPE) ) );
		SceneLayout.link( _inspectorMenu, "_menus", menus.ToArray() );
	}

	/// <summary>A new control of type T under root, named by its menu type, as the inspector's menu of that type.</summary>
	private static T inspectorMenu<T>( Transform root, Inspector.MENU_TYPE type, List<Inspector.Menu> menus ) where T : Selectable
	{
		T menu = SceneLayout.part<T>( root, type.ToString() );
		menus.Add( new Inspector.Menu( type, menu ) );
		return menu;
	}

	/// <summary>The inspector's toggle of the given type, running onClick with itself when it switches.</summary>
	private static void inspectorToggle( Transform root, Inspector.MENU_TYPE type, List<Inspector.Menu> menus, UnityAction<Toggle> onClick )
	{
		Toggle toggle = inspectorMenu<Toggle>( root, type, menus );
		toggle.onValueChanged.AddListener( _ => onClick( toggle ) );
	}

	/// <summary>The inspector's dropdown of the given type with these options, running onSelect when one is chosen.</summary>
	private static void inspectorDropdown( Transform root, Inspector.MENU_TYPE type, List<Inspector.Menu> menus, UnityAction onSelect, params string[] options )
	{
		Dropdown dropdown = inspectorMenu<Dropdown>( root, type, menus );
		dropdown.options.AddRange( options.Select( text => new Dropdown.OptionData { text = text } ) );
		dropdown.onValueChanged.AddListener( _ => onSelect() );
	}

	/// <summary>The names of an enum's values in the order of their numbers (one name a number), as a dropdown's options indexed by the value.</summary>
	private static string[] enumNames( System.Type type )
	{
		return System.Enum.GetValues( type ).Cast<object>().Select( v => v.ToString() ).Distinct().ToArray();
	}
}
