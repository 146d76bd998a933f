/*
 * Holds the story-mode data tables and progress state for the game. The init coroutine waits for
 * the shared "common_pack" resource and copies the difficulty, story info, story list, story flow,
 * reward, movie and world tables out of it, then unloads the pack. After loading, a difficulty is
 * chosen either by name or from save data, and that choice picks the story info table the stock
 * and story-info queries read. World and flow counters and the players' stock are kept here
 * between scenes and are reset only by the small progress methods or by loading save data.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

//*----------------------------------------------------------------------------*
//*	@brief	ストーリー管理クラス
//*----------------------------------------------------------------------------*
public class StoryManager : SingletonBase<StoryManager>
{
    public const int LAST_WORLD = 6;    // 最後のワールド

    /// <summary>
    /// Must match a difficultyName in the difficulty table; if it doesn't, setDefaultDifficulty
    /// leaves the current difficulty unchanged.
    /// </summary>
    private const string DEFAULT_DIFFICULTY = "normal";

    // 難易度テーブル
    private DifficultyDataTable     _difficultyDatas = null;

    // 難易度毎のストーリー情報テーブル
    private Hashtable               _storyInfoDataTables = null;

    // ワールド情報データ
    private Hashtable               _worldInfoDatas = null;

    // ストーリーリストテーブル
    private StoryListDataTable      _storyList = null;

    // ストーリーFLOWテーブル
    private StoryFlowDataTable[]    _storyFlows = null;

    // ストーリー報酬テーブル
    private StoryRewardDataTable    _storyRewards = null;

    // ムービーテーブル
    private MovieDataTable          _movieList = null;

    // 現在の難易度
    private DifficultyDataTable.DifficultyData  _curDifficultyData = null;

    // 現在の難易度に対するストーリー情報
    private StoryInfoDataTable      _curStoryInfoData = null;

    // プレイヤーに残機数
    private uint                    _playerStockNum = 0u;
    // プレイヤーの情報
    private PlayerInfo[]            _playerInfos = null;

    // ゲーム進行管理用
    private int                     _worldId = -1;
    /// <summary>
    /// Both counters stay at -1 until setWorldId, setFromSaveDataAll or another progress method
    /// assigns them.
    /// </summary>
    private int                     _storyFlowId = -1;

    //*----------------------------------------------------------------------------*
    //* アクセサ
    //*----------------------------------------------------------------------------*
    // 難易度テーブル
    public DifficultyDataTable difficultyDatas { get { return _difficultyDatas; } }

    // ストーリーリストテーブル
    public StoryListDataTable storyList { get { return _storyList; } }

    // ストーリー報酬テーブル
    public StoryRewardDataTable storyRewards { get { return _storyRewards; } }

    // ムービーテーブル
    public MovieDataTable movieList { get { return _movieList; } }

    // プレイヤーの情報
    public PlayerInfo[] playerInfos { get { return _playerInfos; } }
    // プレイヤーの残機数
    public uint playerStockNum { get { return _playerStockNum; } }

    // 現在の難易度
    public DifficultyDataTable.DifficultyData curDifficultyData { get { return _curDifficultyData; } }
    // 現在の難易度に対するストーリー情報
    public StoryInfoDataTable curStoryInfo { get { return _curStoryInfoData; } }

    // ゲーム進行
    public int worldId { get{ return _worldId; } }
    public int storyFlowId { get{ return _storyFlowId; } }

    //*----------------------------------------------------------------------------*
    //* パブリック関数
    //*----------------------------------------------------------------------------*
    // 初期化
    public IEnumerator init()
    {
        // Two player slots; setFromSaveDataToBattleParams loops a fixed 2 times and depends on
        // this size and on init having run first.
        _playerInfos = new PlayerInfo[ 2 ];
        for( int i = 0; i < _playerInfos.Length; ++i )
        {
            // PlayerInfo is a struct, so it is filled in as a local and then copied into the array
            // slot.
            PlayerInfo playerInfo = new PlayerInfo();
            playerInfo.isDead = false;
            playerInfo.playerItem = new PlayerItemBase();
            playerInfo.playerItem.init( PlayerController.createPlayerItem( PlayerController.SCENE_TYPE.STORY ), 128 );

            _playerInfos[i] = playerInfo;
        }

        ResourceManager             resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();

        IHandle                     comResHdl = resMgr.load( "common_pack" );
        // Polls once per frame until the pack is loaded; every table read below needs the handle
        // to be ready.
        while( resMgr.isLoaded( comResHdl ) == false ){ yield return null; }

        // 難易度テーブルをロード
        _difficultyDatas = resMgr.cloneExcelData<DifficultyDataTable>( comResHdl, "DifficultyDataTable" );
        if( _difficultyDatas != null ){
            _difficultyDatas.initTable();

            // 難易度テーブルを元にして難易度毎のストーリー情報テーブルをロード
            _storyInfoDataTables = new Hashtable( _difficultyDatas.difficultyDataCount );
            for( int i = 0; i < _difficultyDatas.difficultyDataCount; ++i )
            {
                DifficultyDataTable.DifficultyData difficultyData = _difficultyDatas.getDifficultyData( i );
                if( difficultyData == null ) {
                    continue;
                }

                // Each difficulty's table is found by appending its fileNameSuffix to the base
                // asset name.
                StoryInfoDataTable  storyInfoData = resMgr.cloneExcelData<StoryInfoDataTable>( comResHdl, "StoryInfoDataTable" + difficultyData.fileNameSuffix );
                if( storyInfoData == null ){
                    // Difficulties whose table is missing get no entry, so later lookups by that
                    // name return null.
                    continue;
                }
                storyInfoData.initTable();

                _storyInfoDataTables.Add( difficultyData.difficultyName, storyInfoData );
            }
        }

        // ストーリーリストテーブルをロード
        _storyList = resMgr.cloneExcelData<StoryListDataTable>( comResHdl, "StoryListDataTable" );
        
        // ストーリーリストテーブルを元にしてストーリーFLOWテーブルをロード
        _storyFlows = new StoryFlowDataTable[ _storyList.storyListDataCount ];
        // _storyFlows is parallel to the story list: flow i comes from list entry i.
        for( int i = 0; i < _storyList.storyListDataCount; ++i )
        {
            StoryListDataTable.StoryListData    storyListData = _storyList.getStoryListData(i);
            if( storyListData == null ) {
                continue;
            }

            StoryFlowDataTable  storyFlow = resMgr.cloneExcelData<StoryFlowDataTable>( comResHdl, "StoryFlowDataTable" + storyListData.fileNamePostfix );
            if( storyFlow == null ){
                continue;
            }
            
            // Empty or missing flows leave a null slot, so getStoryFlow can return null even for
            // an in-range world.
            if( storyFlow.storyFlowDataCount <= 0 ) {
                continue;
            }
            storyFlow.initTable();
            
            _storyFlows[i] = storyFlow;
        }

        // ストーリー報酬テーブルをロード
        _storyRewards = resMgr.cloneExcelData<StoryRewardDataTable>( comResHdl, "StoryRewardDataTable" );
        if( _storyRewards != null ) {
            _storyRewards.initTable();
        }

        // ムービーテーブルをロード
        _movieList = resMgr.cloneExcelData<MovieDataTable>( comResHdl, "MovieDataTable" );
        if( _movieList != null ) {
            _movieList.initTable();
        }

        // ワールド情報テーブルをロード (main)
        WorldInfoDataTable	worldInfos = resMgr.getAsset<WorldInfoDataTable>( comResHdl, "WorldInfoDataTable_main" );
        if( worldInfos != null ){
            _worldInfoDatas = new Hashtable( worldInfos.worldInfoDataCount );
            for( int i = 0; i < worldInfos.worldInfoDataCount; ++i )
            {
                WorldInfoDataTable.WorldInfoData	wid = worldInfos.getWorldInfoData( i );
                if( wid == null ){
                    continue;
                }
                // Keys are stored boxed, so getWorldInfo finds a row only when worldIdKey boxes to
                // the same type and value as the uint it is given.
                _worldInfoDatas.Add( wid.worldIdKey, wid );
            }
        }

        // Unloaded at the end, after every table has been taken from the pack.
        resMgr.unload( comResHdl );
    }

    // デフォルト難易度設定
    public void setDefaultDifficulty()
    {
        setCurrentDifficulty( findDifficulty( DEFAULT_DIFFICULTY ) );
    }

    // 難易度取得
    public DifficultyDataTable.DifficultyData findDifficulty( string difficultyName )
    {
        if( _difficultyDatas == null ){
            return null;
        }

        DifficultyDataTable.DifficultyData  difficultyData = _difficultyDatas.findByDifficultyName( difficultyName );

        return difficultyData;
    }

    // 現在の難易度を設定
    public void setCurrentDifficulty( DifficultyDataTable.DifficultyData difficultyData )
    {
        if( difficultyData == null ) {
            return;
        }

        if( _storyInfoDataTables == null ){
            return;
        }
        _curDifficultyData = difficultyData;
        // The Hashtable indexer returns null for a missing key, so the current difficulty can be
        // set while _curStoryInfoData is null.
        _curStoryInfoData = _storyInfoDataTables[ _curDifficultyData.difficultyName ] as StoryInfoDataTable;
    }

    // セーブデータから設定
    public void setFromSaveDataAll( SaveDataManager.StoryData storySaveData )
    {
        if( storySaveData == null ) {
            return;
        }

        if( _difficultyDatas == null ){
            return;
        }

        // Battle parameters are applied even if the rest of the method ends up changing nothing
        // else.
        setFromSaveDataToBattleParams( storySaveData );

        _worldId = storySaveData.worldId;
        // _worldId has to be assigned first because the flow id is read per world from the save
        // data.
        _storyFlowId = storySaveData.getStoryFlowId( _worldId );

        // The saved difficulty is used as an index into the table, not as a name.
        setCurrentDifficulty( _difficultyDatas.getDifficultyData( storySaveData.difficulty ) );
    }
    public void setFromSaveDataToBattleParams( SaveDataManager.StoryData storySaveData )
    {
        if( storySaveData == null ) {
            return;
        }
    
        _playerStockNum = storySaveData.stock;
        
        for( int i = 0; i < 2; ++i )
        {
            // Re-initialising the item before addFrom replaces the previous contents instead of
            // adding to them.
            _playerInfos[i].playerItem.init( PlayerController.createPlayerItem( PlayerController.SCENE_TYPE.STORY ), 128 );
            _playerInfos[i].playerItem.addFrom( storySaveData.characterDatas[i] );
            // Indexing the array directly changes the stored struct; a copy taken into a local
            // would not.
            _playerInfos[i].isDead = !storySaveData.getCharacterAlive(i);
        }    
    }
    
    // プレイヤー残機初期化
    public void     initPlayerStockNum( uint worldId )
    {
        // Without a current story info table or a matching world row, the stock falls back to
        // zero, and isResurrectable then returns false.
        if( _curStoryInfoData == null )
        {
            _playerStockNum = 0u;
            return;
        }
        // For example, initPlayerStockNum(3) copies the playerStockNum of the world-3 row in the
        // table for the current difficulty.
        StoryInfoDataTable.StoryInfoData    worldInfo = _curStoryInfoData.findByWorldId( worldId );
        if( worldInfo == null )
        {
            _playerStockNum = 0u;
            return;
        }
        _playerStockNum = worldInfo.playerStockNum;
    }

    // プレイヤー復活可能判定
    public bool     isResurrectable()
    {
        return _playerStockNum != 0u;
    }

    // プレイヤー残機減算
    public void resurrectPlayer()
    {
        // Callers check isResurrectable first, because decrementing a uint at zero wraps it to
        // uint.MaxValue.
        --_playerStockNum;
    }

    // ゲーム進行
    public void setWorldId( int worldId, int storyFlowId = 0 ) {  _worldId = worldId; _storyFlowId = storyFlowId; }
    /// <summary>
    /// initStoryFlowId and resetStoryFlow both set the flow id back to 0.
    /// </summary>
    public void initStoryFlowId() { _storyFlowId = 0; }
    public void incStoryFlow() { ++_storyFlowId; }
    public void decStoryFlow() { --_storyFlowId; }
    public void resetStoryFlow() { _storyFlowId = 0; }
    /// <summary>
    /// Moving to the next world restarts its flow at step 0.
    /// </summary>
    public void setNextWorld() { _storyFlowId = 0; ++_worldId; }

    // ストーリー情報テーブル取得
    public StoryInfoDataTable getStoryInfoDataTable( string difficultyName )
    {
        // Unlike setCurrentDifficulty, this checks for the key first, so an unknown name returns
        // null.
        if( _storyInfoDataTables == null || _storyInfoDataTables.Contains( difficultyName ) == false ){
            return null;
        }
        return _storyInfoDataTables[ difficultyName ] as StoryInfoDataTable;
    }

    // ストーリー情報取得
    public StoryInfoDataTable.StoryInfoData getStoryInfoData( uint worldId )
    {
        if( _curStoryInfoData == null ){
            return null;
        }
        // Reads from the current difficulty's table, so setCurrentDifficulty must run first; until
        // then this returns null.
        return _curStoryInfoData.findByWorldId( worldId );
    }

    // ストーリーFLOW取得
    public StoryFlowDataTable    getStoryFlow( int worldId )
    {
        // World ids start at 1 and the array starts at 0, so world 1 maps to _storyFlows[0] and
        // world 6 to _storyFlows[5].
        int index = worldId - 1;
        if( _storyFlows == null || _storyFlows.isValidIndex( index ) == false ){
            return null;
        }

        return _storyFlows[index];
    }

    // ストーリーチュートリアルの表示が必要か
    public bool needDispTutorial()
    {
        SaveDataManager     sdMgr = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
        // True only while the story has never been cleared, i.e. storyClearCount is 0.
        return sdMgr.systemData.storyClearCount == 0u ? true : false;
    }

    // ムービーデータ取得
    public MovieDataTable.MovieData getMovieData( string key ) 
    {
        // Returns null before init has loaded the movie table.
        if( _movieList == null ) {
            return null;
        }
        return _movieList.findByMovieKey( key );
    }

    // ワールド情報取得
    public WorldInfoDataTable.WorldInfoData    getWorldInfo( uint worldId )
    {
        if( _worldInfoDatas == null ){
            return null;
        }
        // ContainsKey is checked before the cast, so an unknown world returns null.
        if( _worldInfoDatas.ContainsKey( worldId ) == false )
        {
            return null;
        }
        
        return _worldInfoDatas[ worldId ] as WorldInfoDataTable.WorldInfoData;
    }

    //*----------------------------------------------------------------------------*
    //* プロテクト関数
    //*----------------------------------------------------------------------------*
    // 破棄
    protected override void resetInternal()
    {
        // The current selections point into the tables destroyed below, so they are cleared as
        // well.
        _curDifficultyData = null;
        _curStoryInfoData = null;

        if( _storyInfoDataTables != null ) {
            _storyInfoDataTables.Clear();
            _storyInfoDataTables = null;
        }
        if( _worldInfoDatas != null ) {
            _worldInfoDatas.Clear();
            _worldInfoDatas = null;
        }

        // The tables made by cloneExcelData are released through ResetUtility; the hashtables
        // above are only cleared and dropped.
        ResetUtility.destroy<DifficultyDataTable>( ref _difficultyDatas );
        ResetUtility.destroy<StoryListDataTable>( ref _storyList );
        ResetUtility.destroy<StoryFlowDataTable>( ref _storyFlows );
        ResetUtility.destroy<StoryRewardDataTable>( ref _storyRewards );
        ResetUtility.destroy<MovieDataTable>( ref _movieList );
    }

    //*----------------------------------------------------------------------------*
    //*	@brief	プレイヤー情報構造体
    //*----------------------------------------------------------------------------*
    public struct PlayerInfo
    {
        /// <summary>
        /// Set from the inverse of the saved alive flag when save data is loaded.
        /// </summary>
        public bool             isDead;
        public PlayerItemBase   playerItem;

        /// <summary>
        /// Because PlayerInfo is a value type, calling init on a copy leaves the array element
        /// unchanged; call it on the array element itself.
        /// </summary>
        public void init()
        {
            isDead = false;
            playerItem.init( PlayerController.createPlayerItem( PlayerController.SCENE_TYPE.STORY ), 128 );
        }
    }
}
