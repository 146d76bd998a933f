namespace GameTests;

using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The gem shop: a purchase on each tab spends the gems, unlocks the item and saves; too few
/// gems are refused.
/// </summary>
public class ShopTests
{
	static void steps(int n)
	{
		for (int i = 0; i < n; ++i) {
			EngineRuntime.step();
		}
	}

	static TopKnotInfoDataTable.TopKnotInfoData topKnot(ushort id)
	{
		return CharacterDataManager.getInstance().getTopKnotInfo(new CharacterDataManager.TopKnotID { contentType = TopKnotInfoTypedef.CONTENT_TYPE.BUILTIN, topKnotId = id });
	}

	static CharacterInfoDataTable.CharacterInfoData red()
	{
		return CharacterDataManager.getInstance().getCharacterInfo(new CharacterDataManager.CharacterID { contentType = CharacterInfoTypedef.CONTENT_TYPE.BUILTIN, characterId = 2 });
	}

	/// <summary>
	/// Each key pressed at its frame and let go two frames later; the first ones go from Entry
	/// through the main menu's shop button.
	/// </summary>
	static string[] toShopAndPress(params (int frame, string key)[] keys)
	{
		var lines = new System.Collections.Generic.List<string>();
		var all = new System.Collections.Generic.List<(int, string)> { (300, "Z"), (480, "Z"), (540, "Z"), (660, "DownArrow"), (690, "DownArrow"), (720, "Z") };
		all.AddRange(keys);
		foreach (var (frame, key) in all) {
			lines.Add(frame + " " + key + " down");
			lines.Add((frame + 2) + " " + key + " up");
		}
		return lines.ToArray();
	}

	[Fact]
	public void purchasesOnEachTabSpendTheGemsAndAreUnlockedOnTheNextStart()
	{
		HostRun.newSaveFolder();
		// A save in which the red character may be bought (as the story's world reward makes
		// it, its notice seen) and that holds 2500 gems.
		HostRun.run("--frames 400");
		var characters = CharacterDataManager.getInstance();
		characters.toBuyableCharacter(red());
		characters.toShowedBuyableCharacter(red());
		SaveDataManager.getInstance().systemData.gems = 2500;
		SaveDataManager.getInstance().startSystemSave();
		steps(5);
		// Each: the first icon, the purchase dialog's yes, and after the save the finished
		// dialog's OK. Grade 1 of the first accessory category, then its grade 2, which the first
		// opens; tab right (W) to the character, and again to the stage map.
		string log = HostRun.run("--frames 1700 --screen", toShopAndPress((900, "Z"), (930, "Z"), (1050, "Z"), (1080, "Z"), (1110, "Z"), (1230, "Z"),
			(1260, "W"), (1290, "Z"), (1320, "Z"), (1440, "Z"), (1470, "W"), (1500, "Z"), (1530, "Z"), (1650, "Z")));
		Assert.Contains("[Scene] load Shop", log);
		Assert.Contains("text: SHOP_CAPTION_STAGE", log);
		Assert.Equal("Shop", SceneManager.GetActiveScene().name);
		Assert.False(Object.FindObjectOfType<ShopUI>().isOpenedDialog);
		Assert.Equal(2500u - 200 - 400 - 1000 - 800, SaveDataManager.getInstance().systemData.getGems());

		HostRun.run("--frames 400");
		characters = CharacterDataManager.getInstance();
		var map = MapDataManager.getInstance().getMultiMapInfo(new MapDataManager.MultiMapID { mapContentType = MultiMapInfoTypedef.CONTENT_TYPE.BUILTIN, mapId = 2 });
		Assert.Equal(100u, SaveDataManager.getInstance().systemData.getGems());
		Assert.True(characters.isUsableTopKnot(topKnot(1)));
		Assert.True(characters.isUsableTopKnot(topKnot(2)));
		Assert.False(characters.isUsableTopKnot(topKnot(3)));
		Assert.True(characters.isUsableCharacter(red()));
		Assert.True(MapDataManager.getInstance().isUsableMultiMap(map));
	}

	[Fact]
	public void tooFewGemsAreRefused()
	{
		HostRun.newSaveFolder();
		HostRun.run("--frames 400");
		var save = SaveDataManager.getInstance();
		save.systemData.gems = 150;
		save.startSystemSave();
		steps(5);

		// The selected icon's button, pressed, opens no dialog, and a buy asked all the same
		// spends nothing.
		HostRun.run("--frames 960", toShopAndPress((900, "Z")));
		Assert.Equal("Shop", SceneManager.GetActiveScene().name);
		ShopUI ui = Object.FindObjectOfType<ShopUI>();
		var icons = (ShopUI.ProductIconData[])typeof(ShopUI).GetField("_productIcons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ui);
		Assert.Equal(icons[0].productIcon.gameObject, EventSystem.current.currentSelectedGameObject);
		Assert.True(Object.FindObjectOfType<ShopScene>().getUIInputStatus());
		Assert.False(ui.isOpenedDialog);
		Object.FindObjectOfType<ShopScene>().buy(icons[0].productData);
		steps(30);
		Assert.Equal(150u, SaveDataManager.getInstance().systemData.getGems());
		Assert.False(CharacterDataManager.getInstance().isUsableTopKnot(topKnot(1)));
	}
}
