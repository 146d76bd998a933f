namespace GameTests;

using UnityEngine;
using Xunit;

/// <summary>
/// Start-up from scene Entry: every manager's init and the data they load through the game's own
/// bundles.
/// </summary>
public class StartupTests
{
	[Fact]
	public void entryStartsEveryManagerAndLoadsTheTitle()
	{
		HostRun.newSaveFolder();
		string log = HostRun.run("--frames 600");
		Assert.Contains("[Scene] load Entry", log);
		Assert.Contains("[Scene] load Title", log);
		Assert.DoesNotContain("[Error]", log);
		// The tables came through the packed bundles: two of them read back.
		var characters = SingletonBase<CharacterDataManager>.getInstance();
		Assert.Equal(7, characters.teamInfos.teamInfoDataCount);
		Assert.Equal("LOCALBATTLE_TEAM_WHITE", characters.teamInfos.getTeamInfoData(0).teamName);
		var white = characters.getCharacterInfos(CharacterInfoTypedef.CONTENT_TYPE.BUILTIN).findByCharKey("white");
		Assert.NotNull(white);
	}
}
