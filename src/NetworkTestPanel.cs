using UnityEngine;

//---------------------------------------------------------
/// <summary>
/// The room part of the network test scenes' debug panels: Start starts the internet network,
/// Create opens a public room, Match joins one (or opens one when none is found), End ends the
/// network.
/// </summary>
//---------------------------------------------------------
public static class NetworkTestPanel
{
	//---------------------------------------------------------
	/// <summary>
	/// The players of this station.
	/// </summary>
	public const int PLAYER_COUNT_IN_STATION = 1;

	private static readonly NetworkManager.RandomMatchSettings MATCH_SETTINGS = new NetworkManager.RandomMatchSettings() {
		type = NetworkManager.RandomMatchSettings.TYPE.GOOD,
	};

	//---------------------------------------------------------
	/// <summary>
	/// Starts the account and the platform, as the entry scene does.
	/// </summary>
	public static void init()
	{
		SingletonBaseWithGameObject<AccountManager>.getInstance().init();
		SingletonBaseWithGameObject<SteamManager>.getInstance().init();
	}

	/// <summary>
	/// Draws the network's state and the room buttons.
	/// </summary>
	public static void onGUI(NetworkManager network)
	{
		GUILayout.Label("started : " + network.isStarted);
		GUILayout.Label("in room : " + network.isInRoom);
		GUILayout.Label("host : " + network.isHost);
		GUILayout.Label("stations : " + network.getStationCount());
		GUILayout.Label("sync : " + network.isSync);
		GUILayout.Label("error : " + network.isError);
		if(GUILayout.Button("Start"))
		{
			network.start(new NetworkManager.StartParam() {
				netType = NetworkManager.NET_TYPE.INET,
				readyType = NetworkManager.READY_TYPE.SYNC,
				meshType = NetworkManager.MESH_TYPE.FULL,
			});
		}
		if(GUILayout.Button("Create"))
		{
			NetworkManager.RoomGameInfo roomInfo = createRoomInfo();
			network.createStdInetRoom(ref roomInfo, MATCH_SETTINGS);
		}
		if(GUILayout.Button("Match"))
		{
			NetworkManager.RoomGameInfo roomInfo = createRoomInfo();
			network.startStdQuickMatch(ref roomInfo, MATCH_SETTINGS);
		}
		if(GUILayout.Button("End"))
		{
			network.end();
		}
	}

	/// <summary>
	/// A public room of this station for the default rule.
	/// </summary>
	private static NetworkManager.RoomGameInfo createRoomInfo()
	{
		NetworkManager.RoomGameInfo roomInfo = new NetworkManager.RoomGameInfo() {
			name = SingletonBaseWithGameObject<AccountManager>.getInstance().getNickname(),
			roomType = NetworkManager.RoomGameInfo.ROOM_TYPE.STD_PUBLIC,
			playerCount = PLAYER_COUNT_IN_STATION,
			playerMax = BattleDef.PLAYER_MAX,
			stationMax = BattleDef.PLAYER_MAX,
			isOpened = true,
		};
		roomInfo.setRule(BattleDef.STD_INET_FREE_DEFAULT_RULE);
		return roomInfo;
	}
}
