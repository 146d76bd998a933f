namespace GameTests;

using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static GameTests.HostRun;

/// <summary>
/// The first screens driven by presses: the title (its auto-save caution, the prompt, the mode
/// menu), the main menu and the save-data screen.
/// </summary>
public class MenuTests
{
	/// <summary>Presses from the start: close the auto-save caution, press a button, standard mode.</summary>
	static readonly string[] TO_MAIN_MENU = press(300, "Z", 480, "Z", 540, "Z");


	static string[] scenes(string log)
	{
		return Regex.Matches(log, @"\[Scene\] load (\S+)").Select(m => m.Groups[1].Value).ToArray();
	}

	static string selected()
	{
		return EventSystem.current.currentSelectedGameObject?.name;
	}

	[Fact]
	public void thePressesGoFromTheTitleThroughTheMainMenuToStory()
	{
		HostRun.newSaveFolder();
		string log = HostRun.run("--frames 760", TO_MAIN_MENU.Concat(press(660, "Z")).ToArray());
		Assert.Equal(new[] { "Entry", "Title", "MainMenu", "SaveDataSelect" }, scenes(log));
		Assert.DoesNotContain("[Error]", log);
		// A first story: only from-the-beginning is offered.
		Assert.Equal("_beginningButton", selected());
	}

	[Fact]
	public void theTitleAndTheMainMenuShowTheirTexts()
	{
		HostRun.newSaveFolder();
		string title = HostRun.run("--frames 530 --screen", TO_MAIN_MENU);
		Assert.Contains("text: MAINMENU_DIALOG_SAVE_ANNOUNCE", title);
		Assert.Contains("text: COMMON_DISP_VERSION", title);
		Assert.Contains("text: COMMON_TITLE_STANDARD", title);

		string menu = HostRun.run("--frames 650 --screen", TO_MAIN_MENU);
		string gems = SaveDataManager.getInstance().systemData.getGems().ToString();
		string name = SingletonBaseWithGameObject<AccountManager>.getInstance().getNickname();
		Assert.Contains("text: " + gems, menu);
		Assert.Contains("text: " + name, menu);
	}

	[Fact]
	public void cancelGoesBackFromTheSaveDataScreenAndFromTheMainMenu()
	{
		HostRun.newSaveFolder();
		string log = HostRun.run("--frames 1000", TO_MAIN_MENU.Concat(press(660, "Z", 780, "X", 900, "X")).ToArray());
		Assert.Equal(new[] { "Entry", "Title", "MainMenu", "SaveDataSelect", "MainMenu", "Title" }, scenes(log));
	}

	[Fact]
	public void aPressWithNoHandlerChangesNothing()
	{
		HostRun.newSaveFolder();
		// The auto-save caution is closed by its OK only: cancel and X leave it open.
		HostRun.run("--frames 200", press(150, "X", 170, "C"));
		Assert.True(Object.FindObjectOfType<NotificationDialog>().isOpen);
		Assert.Equal("OK", selected());

		// On the main menu: Y, X-button and L move nothing and open nothing.
		string log = HostRun.run("--frames 760", TO_MAIN_MENU.Concat(press(660, "V", 680, "C", 700, "Q")).ToArray());
		Assert.Equal(new[] { "Entry", "Title", "MainMenu" }, scenes(log));
		Assert.Equal("_firstSelectedObj", selected());
	}

	[Fact]
	public void theMultiplaySelectionOffersOfflineAndOnlineAndMovesGoFromOneToTheOther()
	{
		HostRun.newSaveFolder();
		HostRun.run("--frames 760", TO_MAIN_MENU.Concat(press(660, "DownArrow", 690, "Z", 720, "DownArrow")).ToArray());
		Assert.Equal("Online", selected());
		var multiMenu = EventSystem.current.currentSelectedGameObject.transform.parent.parent;
		Assert.Equal(new[] { "Offline", "Online" }, multiMenu.GetComponentsInChildren<UnityEngine.UI.Button>().Select(b => b.name).ToArray());
		HostRun.run("--frames 790", TO_MAIN_MENU.Concat(press(660, "DownArrow", 690, "Z", 720, "DownArrow", 750, "UpArrow")).ToArray());
		Assert.Equal("Offline", selected());
	}

	[Fact]
	public void multiplayOpensItsSelectionAndOnlineAsksForThePolicyFirst()
	{
		HostRun.newSaveFolder();
		// Multiplay opens the selection on offline; its cancel closes it back to multiplay.
		HostRun.run("--frames 720", TO_MAIN_MENU.Concat(press(660, "DownArrow", 690, "Z")).ToArray());
		Assert.Equal("Offline", selected());
		HostRun.run("--frames 760", TO_MAIN_MENU.Concat(press(660, "DownArrow", 690, "Z", 720, "X")).ToArray());
		Assert.Equal("MultiPlay", selected());

		// Online first shows the user policy; its cancel drops it and the menu starts again at story.
		string log = HostRun.run("--frames 900", TO_MAIN_MENU.Concat(press(660, "DownArrow", 690, "Z", 720, "DownArrow", 780, "Z", 840, "X")).ToArray());
		Assert.Equal(new[] { "Entry", "Title", "MainMenu" }, scenes(log));
		Assert.Equal("_firstSelectedObj", selected());
		Assert.False(SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.isOpenUserPolicy);
	}
}
