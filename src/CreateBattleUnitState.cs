/*
 * Creates the battle's units in order: players, the revenge cart, the escort target, then enemies.
 * setControllers and setInfos must be called first. Each entry advances with fsm.next() when its
 * controller is null, so that group is left out. Each execute step calls the controller's create
 * with timeLimit every time it runs and moves on only once the controller reports creation is
 * complete. A unit group may therefore take several calls.
 */
using UnityEngine;

// ユニットの作成
public class CreateBattleUnitState : AbstractCreateBattleState
{
  // ステートの名前リスト
  private struct STATE
  {
    public const string INIT = "init";
    public const string CREATE_PLAYER = "createPlayer";
    public const string CREATE_REVENGE_CART = "createRevengeCart";
    public const string CREATE_ESCORT_TARGET = "createEscortTarget";
    public const string CREATE_ENEMY = "createEnemy";
    public const string END = "end";
  }

  // ステートの名前
  public const string DEFAULT_STATE_NAME = "createBattleUnit";

  // 管理クラス
  private Controllers _controllers = default(Controllers);
  // 生成情報
  private Infos _infos = default(Infos);

  //==============================================================
  // パブリック関数
  //==============================================================

  // コンストラクタ
  public CreateBattleUnitState()
  {
  }

  //--------------------------------------------------------------

  // 管理クラスの登録
  public void setControllers(Controllers controllers)
  {
    _controllers = controllers;
  }

  // 生成情報の登録
  public void setInfos(Infos infos)
  {
    _infos = infos;
  }

  //==============================================================
  // プロテクトオーバーライド関数
  //==============================================================

  // ステート配列の取得
  protected override IFsmState[] getStates()
  {
    return new IFsmState[] {
      new FsmState(
        AbstractFsmState.INIT_STATE_NAME
      ),
      new FsmState(
        STATE.CREATE_PLAYER,
        new FsmState.Entry(entryCreatePlayer),
        new FsmState.Execute(execCreatePlayer)
      ),
      new FsmState(
        STATE.CREATE_REVENGE_CART,
        new FsmState.Entry(entryCreateRevengeCart),
        new FsmState.Execute(execCreateRevengeCart)
      ),
      new FsmState(
        STATE.CREATE_ESCORT_TARGET,
        new FsmState.Entry(entryCreateEscortTarget),
        new FsmState.Execute(execCreateEscortTarget)
      ),
      new FsmState(
        STATE.CREATE_ENEMY,
        new FsmState.Entry(entryCreateEnemy),
        new FsmState.Execute(execCreateEnemy)
      ),
      new FsmState(
        AbstractFsmState.END_STATE_NAME
      ),
    };
  }

  //--------------------------------------------------------------

  // プレイヤーを生成する
  private void entryCreatePlayer(FsmSystem fsm)
  {
    // The machine stays in this state only when a player controller exists; otherwise it advances.
    if (_controllers.player != null) { return; }
    fsm.next();
  }

  // プレイヤーを生成する
  private FsmSystem.ACTION execCreatePlayer(FsmSystem fsm)
  {
    PlayerController player = _controllers.player;
    // create is called again on every pass until isCreated reports true. The attachment below runs
    // only after that.
    player.create(_infos.playerCreateInfos, _infos.charaRoot.transform, timeLimit);
    if (!player.isCreated) { return FsmSystem.ACTION.END; }
    // キャラモデルとエフェクトの割り当て
    PlayerInstances[] playerInstances = _infos.playerInstances;
    // Models and effects are matched by index: playerInstances[i] goes to getPlayer(i). Indices
    // with no player are skipped.
    if (playerInstances != null) {
      for (int loop = 0; loop < playerInstances.Length; loop++) {
        Player target = player.getPlayer(loop);
        if (target == null) continue;
        PlayerInstances instances = playerInstances[loop];
        target.attachCharaModel(instances.charaModel);
        target.attachEffects(instances.playerEffects);
      }
    }
    fsm.next();
    return FsmSystem.ACTION.END;
  }

  // リベンジカートを生成する
  private void entryCreateRevengeCart(FsmSystem fsm)
  {
    RevengeCartController revengeCart = _controllers.revengeCart;
    if (revengeCart != null) {
      // Routes are built once on entry from revengeCartIndexY, before the repeated create calls in
      // execute.
      revengeCart.createRoutes(_infos.mapData.revengeCartIndexY);
      return;
    }
    fsm.next();
  }

  // リベンジカートを生成する
  private FsmSystem.ACTION execCreateRevengeCart(FsmSystem fsm)
  {
    RevengeCartController revengeCart = _controllers.revengeCart;
    // The same row index is passed again here, alongside the cart infos and the character root.
    revengeCart.create(_infos.revengeCartInfos, _infos.charaRoot.transform, _infos.mapData.revengeCartIndexY, timeLimit);
    if (!revengeCart.isCreated) { return FsmSystem.ACTION.END; }
    fsm.next();
    return FsmSystem.ACTION.END;
  }

  // 護衛対象を生成する
  private void entryCreateEscortTarget(FsmSystem fsm)
  {
    // As with the player, a null escort controller advances the machine without creating anything.
    if (_controllers.escortTarget != null) { return; }
    fsm.next();
  }

  // 護衛対象を生成する
  private FsmSystem.ACTION execCreateEscortTarget(FsmSystem fsm)
  {
    EscortTargetController escortTarget = _controllers.escortTarget;
    escortTarget.create(_infos.escortTargetInfos, _infos.charaRoot.transform, timeLimit);
    if (!escortTarget.isCreated) { return FsmSystem.ACTION.END; }
    fsm.next();
    return FsmSystem.ACTION.END;
  }

  // 敵を生成する
  private void entryCreateEnemy(FsmSystem fsm)
  {
    EnemyController enemy = _controllers.enemy;
    // Enemy creation is attempted only when an enemy controller is present.
    if (enemy != null) { return; }
    fsm.next();
  }

  // 敵を生成する
  private FsmSystem.ACTION execCreateEnemy(FsmSystem fsm)
  {
    EnemyController enemy = _controllers.enemy;
    RuntimeMapData.EnemyStartPointData[] enemyStartPointDatas = _infos.mapData.enemyStartPointDatas;
    enemy.create(enemyStartPointDatas, timeLimit);
    // isCreated takes the start points, so completion is judged against this map's enemy list.
    if (!enemy.isCreated(enemyStartPointDatas)) { return FsmSystem.ACTION.END; }
    fsm.next();
    return FsmSystem.ACTION.END;
  }
}
