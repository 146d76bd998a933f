/*
 * Runs the result screen as a state machine. Init works out the winner order, the character to
 * show and a random victory voice. Load blocks input until the common pack and the character
 * images are ready. Open starts the result BGM, sets up the solo or team UI and opens the
 * transition. Main then plays the voice. Navigation buttons pop BGM, start a scene move and enter
 * the moveScene state, which blocks input again. The voice is stopped in mainDestroy and the
 * common pack is unloaded in OnDestroy.
 */
using UnityEngine;
using System;

public partial class ResultScene : SceneBase {
 protected struct STATE {
  public const string INIT = "init";
  public const string LOAD = "load";
  public const string OPEN = "open";
  public const string MAIN = "main";
  public const string MOVESCENE = "moveScene";
 }

 private const float VOICE_FADE_DURATION = 0.5f;

 [SerializeField]
 private ResultUI _ui = null;

 /// <summary>
 /// Player ids in solo play or team ids in team play, with the highest win count first.
 /// </summary>
 private int[] _winnerOrder;
 private CharacterInfoDataTable.CharacterInfoData _characterData = null;
 private int _showPlayerId = 0;
 private string _voice = string.Empty;
 /// <summary>
 /// Index of the voice chosen in setVoice, or -1 if none was chosen; getCharacterLines reuses it so
 /// the text line matches the voice.
 /// </summary>
 private int _showIndex = -1;
 private IHandle _comResHdl;
 private FsmSystem _fsm = new FsmSystem();
 private int _voiceId = SoundManager.INVALID_ID;
 /// <summary>
 /// Stays true until execLoad finishes and becomes true again once moveScene starts; mainUpdate
 /// follows an invitation only while it is false, so the redirect cannot fire during loading or
 /// repeat during a transition.
 /// </summary>
 private bool _settingUp = true;

 public IHandle comResHdl {
  get { return _comResHdl; }
 }

 public virtual void rematch () {
  // The first argument is the number of BGM entries popped: one when going back to battle or
  // setup, two for the main menu.
  moveScene(1,"LocalBattle");
 }

 public virtual void backToSetup () {
  moveScene(1,"OfflineReady");
 }

 public virtual void backToTop () {
  moveScene(2,"MainMenu");
 }

 public virtual void backToMainMemuForInvitation () {
  string nextSceneName = "MainMenu";
  if ( isInvitedToGP ) {
   nextSceneName = "GPMainMenu";
  }
  moveScene(2,nextSceneName);
 }

 public CharacterInfoDataTable.CharacterInfoData getCharacterData ( int playerId ) {
  GameSceneManager sceneMgr = GameSceneManager.getInstance();
  MoveSceneParam.CharacterParam[] characterParams = sceneMgr.param.characterParams;

  CharacterDataManager characterDataMgr = CharacterDataManager.getInstance();
  // playerId is used unchecked and must be a valid index into characterParams.
  return characterDataMgr.getCharacterInfo( characterParams[playerId].characterId );
 }

 public Sprite getCharacterImage ( CharacterDataManager.CharacterID characterId ) {
  if ( _characterData == null ) {
   return null;
  }

  ContentManager contentsMgr = ContentManager.getInstance();
  return contentsMgr.getCharacterIcon( characterId, _characterData.resultIcon );
 }

 public string getCharacterLines () {
  if ( _characterData == null ) {
   return string.Empty;
  }
  CharacterDataManager charDataMgr = CharacterDataManager.getInstance();
  CharacterLinesDataTable linesDataTable = charDataMgr.characterLines;

  if ( linesDataTable == null ) {
   return string.Empty;
  }

  CharacterLinesDataTable.CharacterLinesData linesData =
   linesDataTable.findByCharKey( _characterData.charKey );

  // linesData is checked for null, like the voice lookup in setVoice.
  if ( linesData == null ) {
   return string.Empty;
  }
  string[] winLines = linesData.result;

  // isValidIndex also rejects the -1 left by setVoice when no voice was found, and any index past
  // the end of a shorter lines array.
  if ( winLines == null || !winLines.isValidIndex( _showIndex ) ) {
   return string.Empty;
  }

  return winLines[ _showIndex ];
 }

 private void Awake () {
  _fsm.init( createStates() );
  _settingUp = true;
 }

 protected override void mainUpdate () {
  // Invitations are followed only once setup is done.
  if ( isInvited && !_settingUp ) {
   backToMainMemuForInvitation();
  }

  base.mainUpdate();
  _fsm.execute();
 }

 protected override void mainDestroy () {
  base.mainDestroy();

  // ボイスはこのシーンから抜けたら消す
  SoundManager sm = SoundManager.getInstance();

  // The voice fades out only if it is still playing; resetting the id stops it from being stopped
  // twice.
  if ( sm != null &&
    _voiceId != SoundManager.INVALID_ID && sm.isPlaying( _voiceId ) ) {

   sm.stop( _voiceId, VOICE_FADE_DURATION );
   _voiceId = SoundManager.INVALID_ID;
  }
 }

 //----------------------------------------------------

 protected virtual IFsmState[] createStates () {
  return new IFsmState[] {
   new FsmState( STATE.INIT, entryInit, null ),
   new FsmState( STATE.LOAD, entryLoad, execLoad ),
   new FsmState( STATE.OPEN, entryOpen, execOpen ),
   new FsmState( STATE.MAIN, entryMain, null ),
   new FsmState( STATE.MOVESCENE, entryMoveScene, null ),
  };
 }

 protected FsmSystem getFsm () {
  return _fsm;
 }

 protected ResultUI getUI () {
  return _ui;
 }

 protected virtual void moveScene ( uint bgmPopCount, string sceneName ) {
  var sm = SoundManager.getInstance();
  for ( uint i = 0; i < bgmPopCount; ++i ) {
   sm.popBGM( false, VOICE_FADE_DURATION );
  }

  GameSceneManager sceneMgr = GameSceneManager.getInstance();
  sceneMgr.moveScene( sceneName, SceneTransition.TransitionType.FADE );

  _settingUp = true;
  _fsm.setState( STATE.MOVESCENE );
 }

 //----------------------------------------------------

 private void entryInit ( FsmSystem fsm ) {
  TrophyManager trophyMgr = TrophyManager.getInstance();
  // Unlocks are held before getWinnerOrder, which is called next and fires the winner trophy
  // functions.
  trophyMgr.HoldUnlock = true;

  // Order matters: getShowPlayer reads _winnerOrder, and setVoice reads _characterData.
  _winnerOrder = getWinnerOrder();

  // 表示するキャラクターのID取得
  _showPlayerId = getShowPlayer();
  _characterData = getCharacterData( _showPlayerId );
  _showIndex = setVoice();

  fsm.next();
 }

 /// <summary>
 /// 読み込み開始
 /// </summary>
 protected virtual void entryLoad ( FsmSystem fsm ) {
  // 処理中はタッチを効かないようにする
  UnityEngine.EventSystems.EventSystem eventSystem
   = UnityEngine.EventSystems.EventSystem.current;
  // Input stays off until execOpen turns it back on after the open transition.
  UIUtility.setInputActive( eventSystem, false );

  // 共通リソース読み込み開始
  var resMgr = ResourceManager.getInstance();
  _comResHdl = resMgr.load( "common_pack" );
 }

 /// <summary>
 /// 読み込み処理
 /// </summary>
 protected virtual FsmSystem.ACTION execLoad ( FsmSystem fsm ) {
  ContentManager contentsMgr = ContentManager.getInstance();
  ResourceManager resMgr = ResourceManager.getInstance();

  // キャラクター画像読み込みが終わっているか
  if ( contentsMgr.isLoadingCharacter || !resMgr.isLoaded(_comResHdl) ) {
   return FsmSystem.ACTION.END;
  }

  // 設定は終わっている
  _settingUp = false;

  fsm.next();
  return FsmSystem.ACTION.END;
 }

 /// <summary>
 /// 開始開始
 /// </summary>
 protected virtual void entryOpen ( FsmSystem fsm ) {
  // リザルトはBGM継続
  SoundManager soundMgr = SoundManager.getInstance();
  soundMgr.playAsBGM( "BGM_sys_result_01", VOICE_FADE_DURATION );

  GameSceneManager sceneMgr = GameSceneManager.getInstance();
  MoveSceneParam param = sceneMgr.param;

  // Without the team battle rule flag the solo layout is used; otherwise _winnerOrder holds team
  // ids and the team layout is used.
  if ( !param.ruleParam.getRuleFlag( MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE ) ) {
   _ui.initSolo( this, _winnerOrder, _showPlayerId );
  }
  else {
   _ui.initTeam( this, _winnerOrder, _showPlayerId );
  }

  sceneMgr.open( SceneTransition.TransitionType.SAME_CLOSE, VOICE_FADE_DURATION, false );
 }

 /// <summary>
 /// 開始待ち処理
 /// </summary>
 private FsmSystem.ACTION execOpen ( FsmSystem fsm ) {
  GameSceneManager sceneMgr = GameSceneManager.getInstance();
  // While isWait is false, END is returned and the state keeps waiting. Once it turns true, input
  // is re-enabled and CONTINUE is returned after next.
  if ( sceneMgr.isWait ) {
   // 外部操作を有効
   UnityEngine.EventSystems.EventSystem eventSystem
    = UnityEngine.EventSystems.EventSystem.current;
   UIUtility.setInputActive( eventSystem, true );
   fsm.next();
   return FsmSystem.ACTION.CONTINUE;
  }
  return FsmSystem.ACTION.END;
 }

 private void entryMain ( FsmSystem fsm ) {
  SoundManager soundMgr = SoundManager.getInstance();
  // _voice stays empty when setVoice found no voice.
  _voiceId = soundMgr.play( _voice, -1f );
 }

 private void entryMoveScene ( FsmSystem fsm ) {
  // 外部操作を無効
  UnityEngine.EventSystems.EventSystem eventSystem
   = UnityEngine.EventSystems.EventSystem.current;
  UIUtility.setInputActive( eventSystem, false );
 }

 /// <summary>
 /// 勝利ボイスを決める
 /// </summary>
 private int setVoice () {
  if ( _characterData == null ) {
   return -1;
  }

  CharacterDataManager charMgr = CharacterDataManager.getInstance();

  CharacterVoiceDataTable voiceDataTable = charMgr.characterVoices;

  if ( voiceDataTable == null ) {
   return -1;
  }

  CharacterVoiceDataTable.CharacterVoiceData voiceData =
   voiceDataTable.findByCharKey( _characterData.charKey );

  if ( voiceData == null ) {
   return -1;
  }

  string[] matchWin = voiceData.matchWin;
  if ( matchWin == null ) {
   return -1;
  }

  RandomManager randomMgr = RandomManager.getInstance();
  // The chosen index is returned so the result text line with the same index can be shown.
  int showIndex = randomMgr.range( 0, matchWin.Length );

  _voice = matchWin[ showIndex ];

  return showIndex;
 }

 private int[] getWinnerOrder () {
  GameSceneManager sceneMgr = GameSceneManager.getInstance();

  int[] order = null;
  int[] count = null;

  bool isTeam
   = sceneMgr.param.ruleParam.getRuleFlag( MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE );

  if ( !isTeam ) {
   int playerCount = sceneMgr.param.playerCount;
   order = new int[ playerCount ];
   count = new int[ playerCount ];

   int icnt = 0;
   // All 8 slots are scanned and only joined players are kept. For example, if slots 0, 2 and 5
   // joined, order becomes {0,2,5}. The index checks stop writing once playerCount entries are
   // filled.
   for ( int i = 0; i < 8; ++i ) {
    if ( !checkJoinGamePlayer(i) ) continue;
    if ( !order.isValidIndex(icnt) || !count.isValidIndex(icnt) ) continue;
    order[ icnt ] = i;
    count[ icnt ] = sceneMgr.param.multiplayParam.playerParams[i].winCount;
    icnt++;
   }
  }
  else {
   // チーム数を調べる
   Bit8 teamBit = new Bit8( 0 );
   for ( int i = 0; i < 8; ++i ) {
    // ゲームに参加していないキャラは除外
    if ( !checkJoinGamePlayer(i) ) continue;

    int team = sceneMgr.param.multiplayParam.playerParams[i].team;
    teamBit.up( team );
   }
   int teamCount = teamBit.count;

   // チーム用の配列
   order = new int[ teamCount ];
   count = new int[ teamCount ];

   int icnt = 0;
   // Team ids 0 to 6 that have a bit set and a teamParams entry are collected with the team's win
   // count.
   for ( int t = 0; t < 7; ++t ) {
    if ( !sceneMgr.param.teamBattleParam.teamParams.isValidIndex(t) ) continue;

    if ( !order.isValidIndex(icnt) || !count.isValidIndex(icnt) ) continue;
    if ( !teamBit.isUp(t) ) continue;

    order[ icnt ] = t;
    count[ icnt ] = sceneMgr.param.teamBattleParam.teamParams[t].winCount;
    icnt++;
   }
  }

  // 降順にする
  Array.Sort<int, int>( count, order );
  Array.Reverse( order );

  // 獲得している実績
  switch ( sceneMgr.mainSceneName ) {
   // Solo: the top player gets the winner trophies only if controlled by a player. Team: every
   // player-controlled member of the top team gets them.
   case "Result":
    // デバッグなどでスキップできるので次以降でないと発火させれない

    if ( !isTeam ) {
     int playerId = order[0];
     if ( checkJoinGamePlayer(playerId) ) {
      if ( sceneMgr.param.characterParams[playerId].controlType == BattleDef.CONTROL_TYPE.PLAYER ) {
       TrophyManager trophyMgr = TrophyManager.getInstance();
       trophyMgr.FuncOfflineLocalWinner(playerId);
       trophyMgr.FuncWinnerCharacter(playerId);
      }
     }
    }
    else {
     for ( int i = 0; i < 8; ++i ) {
      if ( !checkJoinGamePlayer(i) ) continue;
      if ( sceneMgr.param.characterParams[i].controlType == BattleDef.CONTROL_TYPE.PLAYER ) {
       int team = sceneMgr.param.multiplayParam.playerParams[i].team;
       if ( team == order[0] ) {
        TrophyManager trophyMgr = TrophyManager.getInstance();
        trophyMgr.FuncOfflineLocalWinner(i);
        trophyMgr.FuncWinnerCharacter(i);
       }
      }
     }
    }

    // 勝利数
    TrophyManager.getInstance().FuncLocalBattleResult();

    break;
   case "InetFreeResult":
    // Online, the winner character trophy is granted only when the winner number matches this
    // device's network index.
    if ( !isTeam ) {
     // 勝利キャラ
     int winnerNum = GameSceneManager.getInstance().param.winnerNumber;
     if ( winnerNum != -1 && winnerNum == NetworkManager.getInstance().getMyIndex() ) {
      TrophyManager.getInstance().FuncWinnerCharacter(order[0]);
     }
    }
    break;
  }

  return order;
 }

 private int getShowPlayer () {

  if ( _winnerOrder == null || !_winnerOrder.isValidIndex( 0 ) ) {
   // Slot 0 is the fallback when no winner order exists.
   return 0;
  }

  GameSceneManager sceneMgr = GameSceneManager.getInstance();
  bool isTeam =
   sceneMgr.param.ruleParam.getRuleFlag( MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE );

  int showPlayer = 0;

  if ( !isTeam ) {
   // 1位のキャラを表示する
   showPlayer = _winnerOrder[0];
  }
  else {
   // The ids 0 to 7 are shuffled by swapping each slot with a random one. The first joined member
   // of the winning team in this shuffled order is shown, so the shown team member varies from
   // match to match.
   int[] order = new int[ 8 ];
   for ( int i = 0; i < 8; ++i ) {
    order[i] = i;
   }
   RandomManager randomMgr = RandomManager.getInstance();
   for ( int i = 0; i < 8; ++i ) {
    int swapIndex = randomMgr.range( 0, 8 );
    int temp = order[i];
    order[i] = order[swapIndex];
    order[swapIndex] = temp;
   }

   // チーム戦の場合は順位上位のチーム
   int winTeam = _winnerOrder[0];
   for ( int i = 0; i < order.Length; ++i ) {

    int playerId = order[i];

    if ( !checkJoinGamePlayer( playerId ) ) continue;

    if ( !sceneMgr.param.multiplayParam.playerParams.isValidIndex( playerId ) ) continue;
    if ( sceneMgr.param.multiplayParam.playerParams[playerId].team != winTeam ) continue;

    showPlayer = playerId;
    break;
   }
  }
  return showPlayer;
 }

 /// <summary>
 /// 存在するプレイヤーか
 /// </summary>
 /// <param name="playerId"></param>
 /// <returns></returns>
 private bool checkJoinGamePlayer ( int playerId ) {
  GameSceneManager sceneMgr = GameSceneManager.getInstance();

  // A slot counts as joined only if it lies inside characterParams and is controlled by PLAYER or
  // COM.
  if ( !sceneMgr.param.characterParams.isValidIndex(playerId) ) return false;

  BattleDef.CONTROL_TYPE controlType = sceneMgr.param.characterParams[playerId].controlType;
  if ( controlType != BattleDef.CONTROL_TYPE.PLAYER &&
   controlType != BattleDef.CONTROL_TYPE.COM ) {

   return false;
  }

  return true;
 }

 private void OnDestroy () {
  // The handle is cleared after unloading so it is released once; if no ResourceManager instance
  // is returned, unloading is skipped.
  if ( _comResHdl == null ) {
   return;
  }
  ResourceManager resMgr = ResourceManager.getInstance();
  if ( resMgr != null ) {
   resMgr.unload( _comResHdl );
  }
  _comResHdl = null;
 }

 /// <summary>
 /// The body is empty on purpose; mainUpdate handles invitations instead.
 /// </summary>
 protected override void onInvitation () {

 }
}
