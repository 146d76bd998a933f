/*
 * Plays and stops sound effects named by Animation Events through the SoundManager singleton. init
 * scans every clip of the Animator's controller for playSe events and registers each distinct
 * sound name with an invalid ID. playSe stops the previous instance of a registered name before
 * playing it again and records the new ID. stopSe stops the recorded instance and clears it. Names
 * that init did not find still play, but they are never tracked, so stopSe ignores them.
 */
using UnityEngine;
using System.Collections;

// アニメーション中のSEイベントをハンドリングするためのクラス.
public class CommonAnimSeEventInvoker : AnimEventReceiver.ISoundEventInvoker
{
  #region DELEGATE

  /// <summary>
  /// Receives the instance ID that SoundManager.play returns for each sound that playSe starts.
  /// </summary>
  public delegate void OnPlaySe(int instanceId);


  #endregion DELEGATE

  
  /// <summary>再生するSEのインスタンスID取得用コールバック.</summary>
  private OnPlaySe _onPlaySe               = null;

  /// <summary>
  /// 「キー: AnimationEventのstringParameterに設定されたSE名」
  /// 「値: SoundManagerが返してくるインスタンスID」
  /// のテーブル．
  /// AnimationClipのEventから登録しておき，
  /// 再生/停止を行うタイミングで，
  /// 指定されたSEを再生/停止する．
  /// 登録されているSEを再生しようとすると，
  /// 前に再生した同じSEの音を停止させて頭から再生させる．
  /// </summary>
  private Hashtable _playingSeIds = new Hashtable();


  /// <summary>
  /// 初期化.
  /// </summary>
  /// <param name="anim">対象のアニメータ</param>
  /// <param name="onPlaySe">SE再生時のコールバック</param>
  public void init( Animator anim, OnPlaySe onPlaySe = null)
  {
    // The callback is stored before the null checks, so it is set even when the Animator yields no
    // clips.
    _onPlaySe = onPlaySe;
    if ( anim == null ){
      return;
    }

    RuntimeAnimatorController rac = anim.runtimeAnimatorController;
    if ( rac == null ) {
      return;
    }
    AnimationClip[] anims = rac.animationClips;
    if ( anims == null ) {
      return;
    }
    
    for ( int i = 0; i < anims.Length; i++ ) {
      AnimationClip clip = anims[ i ];
      if ( clip == null ) {
        continue;
      }
      AnimationEvent[] events = clip.events;
      if ( events == null ) {
        continue;
      }
      
      for ( int j = 0; j < events.Length; j++ ) {
        AnimationEvent ev = events[ j ];
        if ( ev == null ) {
          continue;
        }
        if ( "playSe" != ev.functionName ) {
          // SE再生イベント以外
          continue;
        }

        string seName = ev.stringParameter;
        // Only the first occurrence of a name is added, so the same sound used by several clips
        // shares one table entry.
        if ( string.IsNullOrEmpty( seName ) || _playingSeIds.ContainsKey( seName ) ) {
          // 鳴らすSE名が設定されていないか、既に存在してます
          continue;
        }
        
        // IDは再生時に決まる.
        _playingSeIds.Add( seName, SoundManager.INVALID_ID );
      }
    }
  }
  
  /// <summary>
  /// SEを再生する.
  /// </summary>
  /// <param name="animEvent">SE再生のタグが設定されたAnimationEvent</param>
  public void playSe( AnimationEvent animEvent )
  {
    if ( null == animEvent ) {
      return;
    }

    // 鳴らすSE名の確認.
    string seName = animEvent.stringParameter;
    if ( string.IsNullOrEmpty( seName ) ) {
      return;
    }
    
    SoundManager sMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();

    bool exitSeName = _playingSeIds.ContainsKey( seName );
    if ( exitSeName ) {
      // ID持ちなら再生を停止する.
      int iD = ( int )_playingSeIds[ seName ];
      // A stored invalid ID means no instance of this name is tracked as playing, so there is
      // nothing to stop.
      if ( SoundManager.INVALID_ID != iD ) {
        sMgr.stop( iD );
      }
    }
    
    // SEを再生する.
    int id = sMgr.play( seName, animEvent.floatParameter );

    if ( exitSeName ) {
      // SEの再生IDを保持する.
      _playingSeIds[ seName ] = id;
    }
    
    if (_onPlaySe != null) {
      _onPlaySe.Invoke(id);
    }
  }

  /// <summary>
  /// SEを停止する.
  /// </summary>
  /// <param name="animEvent">SE再生のタグが設定されたAnimationEvent</param>
  public void stopSe( AnimationEvent animEvent )
  {
    if ( null == animEvent ) {
      return;
    }
    
    // 鳴らすSE名の確認.
    string seName = animEvent.stringParameter;
    if ( string.IsNullOrEmpty( seName ) ) {
      return;
    }
    
    if ( !_playingSeIds.ContainsKey( seName ) ) {
      return;
    }
    
    // ここから止める処理.
    int id = ( int )_playingSeIds[ seName ];
    if ( id == SoundManager.INVALID_ID ) {
      return;
    }
    
    SoundManager sMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();
    sMgr.stop( id, animEvent.floatParameter );
    
    // Resetting to the invalid ID makes a later stopSe for the same name return early and lets a
    // later playSe skip its stop.
    _playingSeIds[ seName ] = SoundManager.INVALID_ID;
  }
} // CommonAnimSeEventInvoker
