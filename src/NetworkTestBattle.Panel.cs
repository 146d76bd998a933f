using System.Collections;
using UnityEngine;

public partial class NetworkTestBattle
{
	//---------------------------------------------------------
	private BattleInput _battleInput = new BattleInput();
	private BattleInput.InputData[] _recieveDatas = new BattleInput.InputData[BattleDef.PLAYER_MAX];
	private bool[] _isRecieved = new bool[BattleDef.PLAYER_MAX];
	private bool _isInit = false;
	private bool _isBattleRequested = false;

	/// <summary>
	/// This station's controllers that take part.
	/// </summary>
	private static readonly bool[] CTRL_ENABLES = { true };

	//---------------------------------------------------------
	/// <summary>
	/// 開始: the platform, and the battle definitions that the battle input reads, as the other
	/// test scenes read their data.
	/// </summary>
	private IEnumerator Start()
	{
		NetworkTestPanel.init();
		_battleInput.init(0, null);
		ResourceManager resMgr = ResourceManager.getInstance();
		resMgr.init(Application.streamingAssetsPath + "/InAppAssets/", new string[]{});
		resMgr.loadManifest("InAppAssets");
		while(!resMgr.isLoadedManifest())
		{
			yield return null;
		}
		IEnumerator itr = SingletonBase<DefineManager>.getInstance().init();
		while(itr.MoveNext())
		{
			yield return itr.Current;
		}
		_isInit = true;
	}

	/// <summary>
	/// Starts the battle sync once the ready sync has ended: each station sends its controller's
	/// battle input.
	/// </summary>
	private void Update()
	{
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		if(!_isBattleRequested || !network.isReady || network.isSync)
		{
			return;
		}
		_isBattleRequested = false;
		network.setSendCBs(new NetworkManager.SendCBs() { inputData = onSendInputData, ctrlEnable = onSendCtrlEnable });
		network.setRecieveCBs(new NetworkManager.RecieveCBs() { inputData = onRecieveInputData });
		network.startSyncInStdBattle(network.getPlayerCount(), NetworkManager.convStdInetRttToInputDelay(0));
	}

	/// <summary>
	/// ネットワークバトルパネル: the room buttons; in a room, Ready starts the ready sync that
	/// decides the players, Battle ends it and starts the battle sync, and every player's
	/// received battle input is shown.
	/// </summary>
	private void OnGUI()
	{
		if(!_isInit)
		{
			return;
		}
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		NetworkTestPanel.onGUI(network);
		if(GUILayout.Button("Ready"))
		{
			network.setSendCBs(new NetworkManager.SendCBs() { ctrlEnable = onSendCtrlEnable });
			network.setRecieveCBs(null);
			network.startSyncInReady(NetworkTestPanel.PLAYER_COUNT_IN_STATION);
		}
		if(GUILayout.Button("Battle"))
		{
			// The players decided in the ready sync are kept for the battle, as the ready scenes
			// do before the battle scene.
			network.fixHostData(CTRL_ENABLES, 0);
			network.endSync();
			_isBattleRequested = true;
		}
		GUILayout.Label("frame : " + network.getFrameCount());
		for(int i = 0; i < _recieveDatas.Length; i++)
		{
			if(!_isRecieved[i])
			{
				continue;
			}
			GUILayout.Label("player " + i + " : " + _recieveDatas[i].ev.bits + " " + _recieveDatas[i].hv);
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

	private bool onSendInputData(int subIndex, ref BattleInput.InputData inputData)
	{
		if(subIndex >= NetworkTestPanel.PLAYER_COUNT_IN_STATION)
		{
			return false;
		}
		inputData = _battleInput.createInputData();
		return true;
	}

	/// <summary>
	/// Sub slots of a station that hold no player come with an invalid player index.
	/// </summary>
	private void onRecieveInputData(int playerIndex, BattleInput.InputData inputData)
	{
		if(!_recieveDatas.isValidIndex(playerIndex))
		{
			return;
		}
		_recieveDatas[playerIndex] = inputData;
		_isRecieved[playerIndex] = true;
	}
}
