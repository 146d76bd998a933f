using UnityEngine;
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
		layoutStatues();
		layoutShapeDataOutput();
	}

	//---------------------------------------------------------
	/// <summary>
	/// The shape data output button runs onClickOutputShapeDataButton.
	/// </summary>
	private void layoutShapeDataOutput()
	{
		SceneLayout.button( transform, "OutputShapeDataButton", onClickOutputShapeDataButton );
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
