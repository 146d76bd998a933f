/*
 * Result-screen actions for internet league matches. Rematch disconnects and records LEAGUE_TOP,
 * so InternetReady reopens the league top instead of starting a match directly.
 */
using UnityEngine;

// 通信対戦リーグ戦の結果表示
public class InetLeagueResultScene : InternetResultSceneBase {
  // リトライ
  public override void rematch() {
    // 相手も自身もリザルト画面上or未通信or通信接続中のリーグ戦の場合はリーグ戦トップに戻る
    SingletonBaseWithGameObject<NetworkManager>.getInstance().disconnect(false);
    // 次回、再度リーグ戦の場合のスタートのための情報を保存
    SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.internetReadyStartType = InternetReadyScene.START_TYPE.LEAGUE_TOP;
    moveScene(1, "InternetReady");
  }

  // インターネット対戦トップ画面に戻る
  public override void backToTop() {
    NetworkManager nm = SingletonBaseWithGameObject<NetworkManager>.getInstance();
    // A started session reopens the internet top of InternetReady; otherwise networking is ended
    // and the main menu is loaded.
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
