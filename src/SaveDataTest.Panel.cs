using UnityEngine;

using static GUILayoutUtils;

public partial class SaveDataTest
{
	//---------------------------------------------------------
	private SaveDataManager _sdMgr = null;

	//---------------------------------------------------------
	/// <summary>
	/// 開始: binds the save data to the account and reads it, as the entry scene does (new data
	/// when none is saved yet, as the title scene does).
	/// </summary>
	protected override void mainStart()
	{
		AccountManager account = SingletonBaseWithGameObject<AccountManager>.getInstance();
		account.init();
		_sdMgr = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		_sdMgr.init(account.getUid());
		SaveDataUtility.registerInitSaveDataProcToSaveDataManager(_sdMgr);
		if(_sdMgr.isExistsSystemData())
		{
			_sdMgr.startLoadAll();
		}
		else
		{
			_sdMgr.initBySaveDataVersion();
		}
	}

	/// <summary>
	/// セーブデータパネル: edits a value of each file, writes both files and reads them back.
	/// </summary>
	private void OnGUI()
	{
		if(_sdMgr == null)
		{
			return;
		}
		GUILayout.Label("working : " + _sdMgr.isWorking);
		GUILayout.Label("exists : " + _sdMgr.isExistsSystemData() + " / " + _sdMgr.isExistsStoryData());
		GUILayout.Label("gems");
		_sdMgr.systemData.gems = uintField(_sdMgr.systemData.gems);
		GUILayout.Label("worldId");
		_sdMgr.storyData.worldId = intField(_sdMgr.storyData.worldId);
		// Requests wait while a load or save is running.
		if(GUILayout.Button("Save") && !_sdMgr.isWorking)
		{
			_sdMgr.startSaveAll();
		}
		if(GUILayout.Button("Load") && !_sdMgr.isWorking)
		{
			_sdMgr.startLoadAll();
		}
	}
}
