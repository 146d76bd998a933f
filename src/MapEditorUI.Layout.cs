using UnityEngine;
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
	/// handlers; the inspector holds the enemy selector.
	/// </summary>
	public void layoutScene()
	{
		Dropdown enemySelector = new GameObject( "EnemySelector", typeof(RectTransform), typeof(Dropdown) ).GetComponent<Dropdown>();
		enemySelector.transform.SetParent( transform, false );
		SceneLayout.link( _inspectorMenu, "_menus", new Inspector.Menu[] { new Inspector.Menu( Inspector.MENU_TYPE.ENEMY_SELECTOR, enemySelector ) } );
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
	/// The enemy selector's options are the enemies of the scene's enemy data, which the scene
	/// has loaded when it first shows the UI.
	/// </summary>
	private void Start()
	{
		Dropdown enemySelector = _inspectorMenu.getMenu<Dropdown>( Inspector.MENU_TYPE.ENEMY_SELECTOR );
		EnemyDataTable enemies = _scene.enemyDataTable;
		for( int i = 0; i < enemies.enemyDataCount; ++i ) {
			enemySelector.options.Add( new Dropdown.OptionData { text = enemies.getEnemyData( i ).name } );
		}
	}
}
