public abstract partial class AbstractGPNetBattleScene
{
    private class BattleResultState : AbstractGPBattleSceneBase.AbstractBattleResultState
    {
        /// <summary>
        /// Scene kept as its network type for the sync and error-handling calls; when it is null,
        /// both entry handlers do nothing.
        /// </summary>
        private AbstractGPNetBattleScene _netBattleScene = null;

        public BattleResultState(string name,
								 AbstractGPNetBattleScene scene,
								 AbstractGPMultiBattleUIBase ui)
            : base(name, scene, ui)
        {
            _netBattleScene = scene;
        }

        protected override void entryPreResult(FsmSystem fsm)
        {
            if (_netBattleScene == null) return;

            // Before the result is shown, updates stop waiting on sync, error detection stops and
            // the network manager is told the battle is over.
            _netBattleScene.endNeedSync();
            _netBattleScene.endErrorHandling();
			SingletonBaseWithGameObject<NetworkManager>.getInstance().notifyInBattle(false);
		}

        protected override FsmSystem.ACTION execPreResult(FsmSystem fsm)
        {
            // Moves on at once, because the entry work is all pre-result needs.
            fsm.next();
            return FsmSystem.ACTION.END;
        }

        protected override void entryPreEnd(FsmSystem fsm)
        {
            if (_netBattleScene == null) return;

            // The battle process ends sync only while it is in its sync state, so a call made from
            // any other state has no effect.
            _netBattleScene.endSync();
            _netBattleScene.endErrorHandling();
        }

        protected override FsmSystem.ACTION execPreEnd(FsmSystem fsm)
        {
            fsm.next();
            return FsmSystem.ACTION.END;
        }

    }
}
