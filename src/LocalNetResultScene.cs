/*
 * Result screen for local wireless matches, built on the same error and OS-disconnect handling as
 * the internet result base. Rematch and back-to-setup record REMATCH, and backToTop disconnects
 * and records LOCAL, both loading LocalNetReady. mainStart installs onDisconnectByOS and a
 * ROOM/DISCONNECT hook. mainDestroy switches the hook to SYNC timing and clears the callback. When
 * isError is seen, the errorToTop state shows a dialog, waits on _tmpFlag, then parks in waitUI or
 * goes back to the local top.
 */
using UnityEngine;
using System;

// ローカル通信対戦の結果表示
public class LocalNetResultScene : ResultScene {
  /// <summary>
  /// Extra state names added by createStates. They are the strings later passed to setState.
  /// </summary>
  private struct ERROR_STATE {
    public const string ERROR_TO_TOP = "errorToTop";
    public const string WAIT_UI = "waitUI";
  }

  // エラーダイアログの終了を制御するためのフラグ
  private bool _tmpFlag = false;

  // リトライ
  public override void rematch() {
    // ローカル無線の場合
    SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.localNetReadyStartType = LocalNetReadyScene.START_TYPE.REMATCH;
    moveScene(1, "LocalNetReady");
  }

  // ローカル無線の場合、ローカルトップに戻る
  public override void backToSetup() {
    // Back-to-setup reuses rematch, so both record REMATCH and open LocalNetReady.
    rematch();
  }

  // ローカル無線対戦トップ画面に戻る
  public override void backToTop() {
    // ローカル無線の場合
    SingletonBaseWithGameObject<NetworkManager>.getInstance().disconnect(false);
    // Disconnects before recording LOCAL, so LocalNetReady opens at the local top with no live
    // connection.
    SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.localNetReadyStartType = LocalNetReadyScene.START_TYPE.LOCAL;
    moveScene(1, "LocalNetReady");
  }

  // RoomExitメッセージでOKを押下した場合
  public void onDecideExitRoomMessage() {
    backToTop();
  }

  protected override void mainStart() {
    base.mainStart();

    // disconnect用フックの初期設定
    NetworkManager nm = SingletonBaseWithGameObject<NetworkManager>.getInstance();
    nm.setOnDisconnectByOS(onDisconnectByOS);
    nm.setOSHookInfo(new NetworkManager.OSHookInfo() {
      timing = NetworkManager.OSHookInfo.TIMING.ROOM, process = NetworkManager.OSHookInfo.PROCESS.DISCONNECT
    });
  }

  protected override void mainUpdate() {
    base.mainUpdate();

    FsmSystem fsm = getFsm();
    // stateがmain、あるいはwaitUIの時だけ以下処理を行う
    if (!fsm.isState(MAIN_STATE.MAIN) && !fsm.isState(ERROR_STATE.WAIT_UI)) return;

    // isError検知を遅らせると、ネットワーク遅延などの理由でエラーメッセージの表示が遅延する場合がある。
    // エラーメッセージ表示中はResultSceneのボタン類はすべて無効化する仕組みだが、
    // エラー発生直後は無効化されない時間があるので、クリック判定を検知できるMainUpdate内に記述。
    NetworkManager nm = SingletonBaseWithGameObject<NetworkManager>.getInstance();
    if (nm.isError) {
      fsm.setState(ERROR_STATE.ERROR_TO_TOP);
    }
  }

  protected override void mainDestroy() {
    // disconnect用フックの初期設定
    NetworkManager nm = SingletonBaseWithGameObject<NetworkManager>.getInstance();
    if (nm != null) {
      // On destroy the hook timing becomes SYNC, not the ROOM timing that mainStart registers.
      nm.setOSHookInfo(new NetworkManager.OSHookInfo() {
        timing = NetworkManager.OSHookInfo.TIMING.SYNC, process = NetworkManager.OSHookInfo.PROCESS.DISCONNECT
      });
      nm.setOnDisconnectByOS(null);
    }

    base.mainDestroy();
  }

  protected override IFsmState[] createStates() {
    IFsmState[] states = base.createStates();
    int nextRow = states.Length;
    // Appends two states after the base ones. nextRow is the first free index.
    Array.Resize<IFsmState>(ref states, nextRow + 2);

    states[nextRow] = new FsmState(ERROR_STATE.ERROR_TO_TOP, entryErrorToTop, execErrorToTop);
    states[nextRow + 1] = new FsmState(ERROR_STATE.WAIT_UI);

    return states;
  }

  private void entryErrorToTop(FsmSystem fsm) {
    NetworkManager nm = SingletonBaseWithGameObject<NetworkManager>.getInstance();
    NetworkResultUI ui = getUI() as NetworkResultUI;

    // 通信エラーでかつ、NetworkResultUI使用中の場合、エラーダイアログを表示する。
    // OBSERVERならばタイトルバックなのでエラーメッセージせずにそのまま遷移。
    if (nm.isError == false && ui != null) {
      setTmpFlagFalse();
      ui.showErrorDialog(setTmpFlagTrue);
      nm.disconnect(false);
      return;
    }
    else {
      // Otherwise the error applet is asked for an error type. A real error with a UI shows the
      // in-game dialog. Any other case releases the wait flag at once.
      NetworkManager.ERROR_TYPE errorType = nm.showErrorApplet();
      if (errorType != NetworkManager.ERROR_TYPE.NOT_ERROR && ui != null) {
        setTmpFlagFalse();
        ui.showErrorDialog(setTmpFlagTrue);
      }
      else {
        // OS標準のエラーダイアログが出たか、接続中にrematchしていたらここに来る
        setTmpFlagTrue();
      }
    }

    // エラーハンドリングを開始する
    nm.startErrorHandling();
  }

  private FsmSystem.ACTION execErrorToTop(FsmSystem fsm) {
    // エラーダイアログの終了を待つためのフラグ
    if (isTmpFlagTrue() == false) return FsmSystem.ACTION.END;

    NetworkManager nm = SingletonBaseWithGameObject<NetworkManager>.getInstance();
    // エラーが発生しているためisError==true & isStarted == false & isInit == falseになっているので、
    // 通信切断やられ判定はisStartedとisInitで行う
    if (nm.isError) {
      fsm.setState(ERROR_STATE.WAIT_UI);
    }
    else {
      // If neither isStarted nor isInit is set, nothing is done and the state is left as is.
      if (!nm.isStarted && nm.isInit == false) return FsmSystem.ACTION.END;
      // Any other non-error outcome returns to the local top through backToTop.
      backToTop();
    }

    return FsmSystem.ACTION.END;
  }

  // 通信対戦でのエラー発生時にエラーダイアログを使用して画面遷移するためのフラグ
  private void setTmpFlagTrue() { _tmpFlag = true; }
  private bool isTmpFlagTrue() { return _tmpFlag; }
  private void setTmpFlagFalse() { _tmpFlag = false; }

  // disconnect関連コールバック
  private void onDisconnectByOS() {
    // OSからdisconnectされた際のExitRoomMessage画面を表示する
    NetworkResultUI ui = getUI() as NetworkResultUI;
    if (ui != null) ui.showExitRoomMessage();

    // WAIT_UIにして、disconnectが押されるまで待機状態
    FsmSystem fsm = getFsm();
    // WAIT_UI keeps the error check in mainUpdate running while the exit message awaits OK.
    fsm.setState(ERROR_STATE.WAIT_UI);
  }
}
