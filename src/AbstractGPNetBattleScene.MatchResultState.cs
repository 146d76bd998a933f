/// <summary>
/// ゲーム内通信対戦シーン(Match結果版)
/// </summary>
public abstract partial class AbstractGPNetBattleScene
{
    private class MatchResultState : AbstractGPBattleSceneBase.AbstractMatchResultState
    {
        private AbstractGPNetBattleScene _netBattleScene = null;

        public MatchResultState(string name, 
								AbstractGPNetBattleScene scene,
								AbstractGPMultiBattleUIBase ui)
            : base(name, scene, ui)
        {
            _netBattleScene = scene;
        }

		protected override void entryInternal()
		{
			if (_netBattleScene == null) return;

			// The process type is set to RESULT before error handling starts, so
			// startErrorHandling and endJointRoom reach the result process and not the battle one.
			SingletonBaseWithGameObject<NetworkManager>.getInstance().notifyEndOfBattle();

			_netBattleScene.setNetworkProcessType(AbstractNetworkProcess.TYPE.RESULT);
			_netBattleScene.startErrorHandling();
			_netBattleScene.endJointRoom();
		}

		protected override void exitInternal()
		{
			if (_netBattleScene == null) return;

			_netBattleScene.endErrorHandling();
			// Error handling is stopped on the result process before switching back, so the battle
			// process's flag is left untouched.
			_netBattleScene.setNetworkProcessType(AbstractNetworkProcess.TYPE.BATTLE);
		}
	}
}
