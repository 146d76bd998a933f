using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The world map's set-up, which its scene holds: a camera point and a subject for each world, the
/// difficulty dialog's choices and the back-to-menu dialog's yes and no.
/// </summary>
public partial class WorldMapUI
{
	// Whether a dialog of the map is shown (its frame-in turns UI input on, its close off again).
	private bool _isDialogScreen = false;

	//---------------------------------------------------------
	/// <summary>
	/// Each world of the world table gets its camera rest point and the planet the camera closes
	/// in on, side by side. The difficulty dialog holds a button a difficulty, top to bottom,
	/// opened on the current one: submit picks it, cancel keeps the old one. The back dialog's yes
	/// goes back to the main menu, its no closes it.
	/// </summary>
	private void OnEnable()
	{
		if( _cameraSettings == null || _cameraSettings.Length > 0 ) {
			return;
		}
		StoryManager storyMgr = StoryManager.getInstance();
		int count = 0;
		while( storyMgr.getWorldInfo( (uint)(count + 1) ) != null ) {
			++count;
		}
		_cameraSettings = new CameraSetting[count];
		for( int i = 0; i < count; ++i ) {
			Transform point = SceneLayout.child( transform, "CameraPoint" + (i + 1) );
			point.position = new Vector3( i * 20f, 0f, -10f );
			Transform planet = SceneLayout.child( transform, "Planet" + (i + 1) );
			planet.position = new Vector3( i * 20f, 0f, 0f );
			_cameraSettings[i] = new CameraSetting( planet.gameObject, point );
		}

		if( _dialog != null && storyMgr.difficultyDatas != null ) {
			DifficultyDataTable difficulties = storyMgr.difficultyDatas;
			difficulties.initTable();
			Button[] buttons = new Button[difficulties.difficultyDataCount];
			GameObject[] selects = new GameObject[buttons.Length];
			for( int i = 0; i < buttons.Length; ++i ) {
				int id = i;
				buttons[i] = SceneLayout.button( _dialog.transform, difficulties.getDifficultyData( i ).difficultyName, () => closeDialog( id ) );
				SceneLayout.on( buttons[i].gameObject, EventTriggerType.Cancel, () => closeDialog( INVALID_DIFFICULTY ) );
				selects[i] = buttons[i].gameObject;
			}
			SceneLayout.column( buttons );
			_dialog.setSelectObjects( selects );
		}
		if( _backToMainDialog != null ) {
			SceneLayout.yesNo( _backToMainDialog, movePreviousScene, closeBackToMainDialog );
		}
	}

	/// <summary>
	/// A dialog's frame-in ends with an event that turns UI input on (with blank animators it ends
	/// at once); its close gives input back to the map, which takes it only in the main state.
	/// </summary>
	private void LateUpdate()
	{
		bool isDialogScreen = _fsm.isState( STATE.DIALOG );
		if( isDialogScreen == _isDialogScreen ) {
			return;
		}
		_isDialogScreen = isDialogScreen;
		UIUtility.setInputActive( EventSystem.current, isDialogScreen || _fsm.isState( STATE.MAIN ) );
	}
}
