/*
 * Resets the game by tearing down its singleton managers and then loading the "Entry" scene. Start
 * may first launch a full save if SceneBase.ResetSaveExecute is set, then runs a coroutine that
 * waits for saving to end. The coroutine resets the managers in sequence, cleans resources once
 * ResourceManager is idle, ends the old network session, and forces a garbage collection before
 * the scene load.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.SceneManagement;

public class ResetScene : MonoBehaviour
{
    public const int WAIT_TIME = 3;

    void Start()
    {
        if ( SceneBase.ResetSaveExecute ) {
            // The flag is cleared before saving, so a later pass through this scene saves again
            // only if the flag is set anew.
            SceneBase.ResetSaveExecute = false;
            SaveDataManager sdMgr = SaveDataManager.getInstance();
            sdMgr.startSaveAll();
        }

        StartCoroutine( reset() );
    }

    IEnumerator reset()
    {
        SaveDataManager sdMgr = SaveDataManager.getInstance();
        // Waits until the save finishes, like the resource waits below.
        while ( sdMgr.isWorking ) {
            yield return null;
        }

        // These values are read now because their singletons are reset below; the policy flag is
        // written back into the new GameSceneManager afterwards.
        var net = NetworkManager.getInstance();
        bool isOpenPolicy = GameSceneManager.getInstance().param.isOpenUserPolicy;
        bool resetNetworkManager = true;

        // 各種リセット

        SingletonBase<CharacterDataManager>.reset();
        SingletonBase<MapDataManager>.reset();
        SingletonBase<DefineManager>.reset();
        SingletonBase<LocaleManager>.reset();
        SingletonBase<RandomManager>.reset();
        SingletonBase<StoryManager>.reset();
        SingletonBase<TimeAdapter>.reset();
        SingletonBase<AddOnContentManager>.reset();
        SingletonBase<AppletAdapter>.reset();
        SingletonBase<LastPlayInfoAdapter>.reset();
        SingletonBase<LeagueManager>.reset();

        SingletonBaseWithGameObject<ContentManager>.reset();
        SingletonBaseWithGameObject<GameSceneManager>.reset();
        // getInstance right after reset creates a fresh GameSceneManager, which later receives the
        // restored policy flag.
        SingletonBaseWithGameObject<GameSceneManager>.getInstance();
        SingletonBaseWithGameObject<InputAdapter>.reset();
        
        SingletonBaseWithGameObject<AccountManager>.reset();
        if(resetNetworkManager)
        {
            SingletonBaseWithGameObject<NetworkManager>.reset();
        }
        SingletonBaseWithGameObject<SaveDataManager>.reset();
        SingletonBaseWithGameObject<SoundManager>.reset();        

        yield return null;

        // リソース破棄
        var resMgr = ResourceManager.getInstance();

        while ( resMgr.isWorking ) {
            yield return null;
        }

        // clean starts only once earlier work is done, and the second wait lets it finish before
        // ResourceManager itself is reset.
        resMgr.clean();

        while ( resMgr.isWorking ) {
            yield return null;
        }

        SingletonBaseWithGameObject<ResourceManager>.reset();

        yield return null;

        if ( resetNetworkManager ) {
            net.end();
            SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.isOpenUserPolicy = isOpenPolicy;
        }

        // Collecting, waiting for finalizers, then collecting again also reclaims objects that
        // finalizers released.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();

        yield return null;

        SceneManager.LoadScene( "Entry" );

        yield break;
    }
}
