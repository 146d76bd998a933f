using UnityEngine;

public partial class NetworkTestReady
{
	//---------------------------------------------------------
	private byte _sceneState = 0;
	/// <summary>Each player's last received scene state, -1 before any.</summary>
	private int[] _recievedSceneStates = new int[BattleDef.PLAYER_MAX];

	//---------------------------------------------------------
	private void Start()
	{
		NetworkTestPanel.init();
		for(int i = 0; i < _recievedSceneStates.Length; i++)
		{
			_recievedSceneStates[i] = -1;
		}
	}

	/// <summary>
	/// ネットワーク待機パネル: the room buttons; in a room, Ready starts the ready sync, in which
	/// each station enters its player and sends its scene state (Next counts it up), and every
	/// player's is shown.
	/// </summary>
	private void OnGUI()
	{
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		NetworkTestPanel.onGUI(network);
		if(GUILayout.Button("Ready"))
		{
			network.setSendCBs(new NetworkManager.SendCBs() { ctrlEnable = onSendCtrlEnable, sceneState = onSendSceneState });
			network.setRecieveCBs(new NetworkManager.RecieveCBs() { sceneState = onRecieveSceneState });
			network.startSyncInReady(NetworkTestPanel.PLAYER_COUNT_IN_STATION);
		}
		if(GUILayout.Button("Next"))
		{
			++_sceneState;
		}
		for(int i = 0; i < _recievedSceneStates.Length; i++)
		{
			if(_recievedSceneStates[i] >= 0)
			{
				GUILayout.Label("player " + i + " : " + _recievedSceneStates[i]);
			}
		}
	}

	/// <summary>
	/// This station's players take part.
	/// </summary>
	private bool onSendCtrlEnable(int subIndex, ref bool enable)
	{
		enable = subIndex < NetworkTestPanel.PLAYER_COUNT_IN_STATION;
		return true;
	}

	private bool onSendSceneState(int subIndex, ref byte sceneStateIndex)
	{
		sceneStateIndex = _sceneState;
		return true;
	}

	/// <summary>
	/// Sub slots of a station that hold no player come with an invalid player index.
	/// </summary>
	private void onRecieveSceneState(int playerIndex, byte sceneStateIndex)
	{
		if(!_recievedSceneStates.isValidIndex(playerIndex))
		{
			return;
		}
		_recievedSceneStates[playerIndex] = sceneStateIndex;
	}
}
