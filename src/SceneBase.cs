/*
 * Base for scenes: Unity's Start, Update and OnDestroy are forwarded to the overridable mainStart,
 * mainUpdate and mainDestroy. Each frame, after mainUpdate, it checks for a network invitation. By
 * default, a new invitation triggers a soft reset that clears the app callbacks, blanks the scene,
 * stops BGM and starts ResetUtility. Subclasses set _previousScene for movePreviousScene and can
 * override onInvitation or sendMoveSceneMessage to change these steps.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;


public class SceneBase : MonoBehaviour {
	/// <summary>
	/// Records whether a soft reset should run the automatic full save; doSoftReset sets it from
	/// _isAutoFullSave.
	/// </summary>
	public static bool ResetSaveExecute { get; set; }

	// 自動全ローカルセーブ
	protected bool _isAutoFullSave { get; set; }


	public enum ResetMessageType {
		Nothing = 0,
		SigninChanged = 1,
		ProfileChanged = 2,
		Invitation = 3,
	}

	/// <summary>
	/// Kept static so the reset reason outlives this scene's destruction.
	/// </summary>
	private static ResetMessageType sResetType = ResetMessageType.Nothing;
	public static ResetMessageType ResetType { get { return sResetType; } set { sResetType = value; } }


	bool _previousInvitationState = false;
	protected string _previousScene = string.Empty;

	public bool isInvited {
		get{
			NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			return networkManager.hasPendingInvitation;
		}
	}

	public bool isInvitedToGP {
		get{
			NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			return networkManager.isGPInvitation;
		}
	}

	virtual protected bool handlesInvitationByItself {
		get {
			// default behaviour does not handle invitations on its own
			return false;
		}
	}

	public virtual void movePreviousScene() {
		// With no previous scene set, nothing happens and input stays enabled.
		if(_previousScene == string.Empty) {
			return;
		}

		EventSystem eventSystem = EventSystem.current;
		UIUtility.setInputActive(eventSystem, false);
		sendMoveSceneMessage(_previousScene);
	}

	public void moveToInvitedMainMenu() {

		string sceneName = "MainMenu";
		if(isInvitedToGP) {
			sceneName = "GPMainMenu";
		}

		EventSystem eventSystem = EventSystem.current;
		UIUtility.setInputActive(eventSystem, false);
		sendMoveSceneMessage(sceneName);
	}

	//------ MonoBehaviour ------

	// Use this for initialization
	void Start () {
		// Set before mainStart, so subclasses can still turn off the automatic save in their own
		// start code.
		_isAutoFullSave = true;
		mainStart();
	}

	protected virtual void mainStart() { }

	// Update is called once per frame
	void Update () {
		mainUpdate();
		checkInvited();
	}

	protected virtual void setBattleUIController(int idx) {
	}


	/// <summary>
	/// Reacts only when the invitation flag changes, so onInvitation runs once when an invitation
	/// appears, not every frame while it is pending.
	/// </summary>
	void checkInvited() {
		bool hasInvitation = isInvited;
		if(hasInvitation == _previousInvitationState) { return; }
		// set flag
		_previousInvitationState = hasInvitation;
		if(hasInvitation) {
			// handle requests
			onInvitation();
		}
	}

	protected virtual void onInvitation() {
		sResetType = ResetMessageType.Invitation;
		doSoftReset();
	}

	/// <summary>
	/// The app callbacks are cleared first so they cannot fire during the reset. Only cameras on
	/// root objects are disabled directly, but deactivating each root also deactivates its
	/// children.
	/// </summary>
	private void doSoftReset(bool fullDisable = true) {
		MessageReciever.setOnFocusInCB(null);
		MessageReciever.setOnFocusOutCB(null);
		MessageReciever.setOnFocusBGCB(null);
		MessageReciever.setOnPerformanceCB(null);
		MessageReciever.setOnQuitCB(null);
		// disable cameras and such, so that no mecro sratches will appear on first frame of the next scene
		if(fullDisable) {
			Scene currentScene = SceneManager.GetActiveScene();
			GameObject[] rootObjects = currentScene.GetRootGameObjects();
			foreach(GameObject go in rootObjects) {
				Camera[] cameras = go.GetComponents<Camera>();
				foreach(Camera cam in cameras) {
					cam.enabled = false;
				}
				go.SetActive(false);
			}
		}
		ResetSaveExecute = false;
		if(_isAutoFullSave) {
			ResetSaveExecute = true;
		}
		SoundManager sound = SingletonBaseWithGameObject<SoundManager>.getInstance();
		sound.stopBGM(0.5f);
		ResetUtility.resetStart();
	}

	// Update is called once per frame
	virtual protected void mainUpdate() {
	}

	void OnDestroy () {
		mainDestroy();
	}

	virtual protected void mainDestroy() { }

	virtual protected void sendMoveSceneMessage(string sceneName) {
		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		gameSceneManager.moveScene(sceneName, SceneTransition.TransitionType.FADE);
	}

	public void disableUIInput() {
		EventSystem eventSystem = EventSystem.current;
		UIUtility.setInputActive(eventSystem, false);
	}

	public void enableUIInput() {
		EventSystem eventSystem = EventSystem.current;
		UIUtility.setInputActive(eventSystem, true);
	}
	
	public bool getUIInputStatus() {
		EventSystem eventSystem = EventSystem.current;
		// With no event system or input module there is nothing that blocks input, so this reports
		// true.
		if(eventSystem == null) return true;
		BaseInputModule module = eventSystem.currentInputModule;
		if(module == null) return true;
		return module.enabled;
	}

}
