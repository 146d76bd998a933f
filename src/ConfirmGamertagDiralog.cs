/*
 * Builds a dialog listing the gamertags of the other players in the session. open asks
 * GetOtherUserStatus for every named player except the one on pad 0 and copies the result into
 * gamertagList. It then switches between the normal and large window art and shows one button per
 * entry, stacking the buttons vertically and chaining their up/down navigation. Each shown
 * button's GamertagButton component receives that entry's GamertagStatus. Players are matched by
 * gamertag plus id through Compare.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//============================================================
public class ConfirmGamertagDiralog : Dialog
{
	//============================================================
	public struct GamertagStatus
	{
		public string gamertag;
		public string xuid;

		/// <summary>
		/// When no id is given, the gamertag's hash string is used as the id, so two entries with
		/// the same name and no id compare equal; a null gamertag with no id throws here.
		/// </summary>
		public GamertagStatus(string _gamertag, string _xuid = null)
		{
			gamertag = _gamertag;
			xuid = _xuid;

			if (xuid == null) {
				xuid = gamertag.GetHashCode().ToString();
			}
		}

		/// <summary>
		/// Equal only when both gamertag and xuid match exactly, using ordinal string equality.
		/// </summary>
		public bool Compare(GamertagStatus g)
		{
			return (gamertag == g.gamertag && xuid == g.xuid);
		}
	}

	//============================================================
	public List<GamertagStatus> gamertagList { get; private set; }


	//============================================================
	[SerializeField] private GameObject[] _gamertagButton;
	[SerializeField] private Image _windowImage;
	[SerializeField] private Image _windowImageLarge;
	[SerializeField] private Image _backButtonImage;
	[SerializeField] private Image _backButtonImageLarge;

	//============================================================
	public ConfirmGamertagDiralog() : base() {}

	//============================================================
	public virtual void open () {
		// The list is reused across openings, and clearing it keeps entries from a previous open
		// from lingering.
		if (gamertagList == null) {
			gamertagList = new List<GamertagStatus> ();
		} else {
			gamertagList.Clear ();
		}

		// Pad 0 is treated as the local player and is excluded. With no other players the method
		// returns before base.open, so the dialog is not shown and the buttons keep their previous
		// state.
		var statuses = GetOtherUserStatus (0);
		if (statuses.Length == 0) {
			return;
		}

		foreach (var status in statuses) {
			gamertagList.Add (status);
		}

		/****************/
		bool bLarge = (statuses.Length >= 4);

		// obj is already an Image; GetComponent<Image> looks up the first Image on its GameObject,
		// and unassigned fields are skipped.
		Action<Image, bool> visibleImageFunc = (Image obj, bool visible) => {
			if(obj != null) {
				var image = obj.GetComponent<Image>();
				if(image != null) image.enabled = visible;
			}
		};

		// Four or more entries use the large window and back-button art, fewer use the normal art;
		// exactly one image of each pair is enabled.
		visibleImageFunc (_windowImage, bLarge==false);
		visibleImageFunc (_backButtonImage, bLarge==false);
		visibleImageFunc (_windowImageLarge, bLarge);
		visibleImageFunc (_backButtonImageLarge, bLarge);
		/****************/

		base.open ();

		// Vertical spacing between buttons, in local units.
		float width = 100.0f;
		var gamertagCount = gamertagList.Count;
		for(int i=0; i<_gamertagButton.Length; i++) {
			if(i<gamertagCount) {
				_gamertagButton[i].SetActive (true);

				var button = _gamertagButton [i].GetComponent<Button> ();
				var buttonText = button.GetComponentInChildren<Text> ();
				buttonText.text = gamertagList [i].gamertag;

				var comp = button.GetComponent<GamertagButton> ();
				if (comp != null) {
					comp.gamertagStstus = gamertagList [i];
				}

				// コンフリクトを防ぐためにローカル座標を設定
				var pos = button.transform.localPosition;
				// Centers the column on y = 0. With 3 entries the first y is (3-1)*50 = 100,
				// giving y = 100, 0, -100 for i = 0, 1, 2.
				pos.y = (gamertagCount - 1) * width*0.5f - i * width;
				button.transform.localPosition = pos;

				/* NAVIGATION */
				Navigation navigation = new Navigation ();
				// Explicit links reach only visible neighbours: the first button has no up link
				// and the last has no down link, so focus neither wraps nor lands on a hidden
				// slot.
				navigation.mode = Navigation.Mode.Explicit;
				if(i < gamertagCount-1 && i < _gamertagButton.Length-1) navigation.selectOnDown = _gamertagButton [i + 1].GetComponent<Button>();
				if(i > 0) navigation.selectOnUp = _gamertagButton[i-1].GetComponent<Button>();
				button.navigation = navigation;
			}
			else {
				// Slots beyond the entry count are hidden; entries beyond the slot count get no
				// button.
				_gamertagButton[i].SetActive (false);
			}
		}
	}

	//============================================================
	public void OnDecideGamertag(GamertagButton gamertagButton) {
	}

	//============================================================
	private static GamertagStatus GetUserStatus(int padIndex)
	{
		// Maps the pad to a player index before reading the screen name.
		NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		int playerIndex = network.getPlayerIndex(padIndex);

		NetworkManager.ScreenName name = network.getPlayerScreenName(playerIndex);

		return new GamertagStatus(name.name, GetUserId(playerIndex));
	}

	/// <summary>
	/// Returns null, so every GamertagStatus built from it falls back to the gamertag hash as its
	/// xuid.
	/// </summary>
	private static string GetUserId(int playerIndex)
	{
		string xbox1ID = null;
		return xbox1ID;
	}

	private static GamertagStatus[] GetAllUserStatus() {
		List<GamertagStatus> userList = new List<GamertagStatus> ();

		var gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		var network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Scans slots 0 to maxPlayer-1, uses the loop index directly as the screen-name index, and
		// skips slots whose name is null or empty.
		for(int padIndex=0; padIndex<gameSceneManager.param.multiplayParam.maxPlayer; padIndex++) {
			NetworkManager.ScreenName name = network.getPlayerScreenName(padIndex);
			if(name.name != null && name.name != string.Empty) {
				userList.Add(new GamertagStatus(name.name, GetUserId(padIndex)));
			}
		}

		return userList.ToArray ();
	}

	/// <summary>
	/// Removes every entry equal to the given pad's status. Because ids come from the gamertag
	/// hash, any other slot with the same gamertag is removed as well.
	/// </summary>
	public static GamertagStatus[] GetOtherUserStatus(int padIndex) {
		GamertagStatus status = GetUserStatus (padIndex);

		List<GamertagStatus> statusList = new List<GamertagStatus>();

		var allUserStatus = GetAllUserStatus ();
		foreach (var _status in allUserStatus) {
			if(_status.Compare(status) == false) {
				statusList.Add (_status);
			}
		}

		return statusList.ToArray();
	}
}
