/*
 * Result-screen actions for free internet matches. Each action records a start type in the shared
 * GameSceneManager parameters before loading InternetReady, so that scene knows which screen to
 * open.
 */
using UnityEngine;

// 通信対戦自由対戦の結果表示
public class InetFreeResultScene : InternetResultSceneBase {
  // リトライ
  public override void rematch() {
    // 次回、再度フリー対戦の場合のスタートのための情報を保存
    SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.internetReadyStartType = InternetReadyScene.START_TYPE.FREE_REMATCH;
    moveScene(1, "InternetReady");
  }

  // フリートップに戻る
  public void freeTop() {
    // 相手も自身もリザルト画面上か通信接続中のフリー対戦の場合はフリートップに戻る
    SingletonBaseWithGameObject<NetworkManager>.getInstance().disconnect(false);
    // 次回、再度フリー対戦の場合のスタートのための情報を保存
    SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.internetReadyStartType = InternetReadyScene.START_TYPE.FREE_TOP;
    moveScene(1, "InternetReady");
  }

  // インターネット対戦トップ画面に戻る
  public override void backToTop() {
    NetworkManager nm = SingletonBaseWithGameObject<NetworkManager>.getInstance();
    // A started session reopens InternetReady at its internet top. Without one, networking is shut
    // down with end and the main menu is loaded.
    if (nm.isStarted) {
      // 次回、再度フリー対戦の場合のスタートのための情報を保存
      SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.internetReadyStartType = InternetReadyScene.START_TYPE.INET_TOP;
      nm.disconnect(false);
      moveScene(1, "InternetReady");
    }
    else {
      nm.end();
      moveScene(1, "MainMenu");
    }
  }
}
