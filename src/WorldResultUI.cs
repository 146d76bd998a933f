/*
 * Drives the world result screen. init stores the scene, which supplies every count and score,
 * reads the world's story data and writes the labels. It zeroes the score counters, while the item
 * counters start at their collected counts. Each count method replays one section, rolling item
 * counts down to 0 while totals and scores roll up. Later steps add the total gems, roll the owned
 * gems from the before value to the after value, and show the stars and the new-record ribbon.
 * dispAllImmediately runs every step with zero duration for a skip; its values come from fields
 * that only init sets.
 */
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// リザルトシーン用UIクラス.
/// </summary>
public class WorldResultUI : MonoBehaviour
{
  #region EVAL_TYPE
  /// <summary>
  /// 評価タイプ.
  /// </summary>
  private enum DISP_TYPE
  {
    /// <summary>
    /// NUM follows the other entries, so its value, 6, is their count.
    /// </summary>
    REMAINING,
    COUNT_ITEM,
    SPECIAL_ITEM,
    NO_CONTINUE,
    ADD_GEM,
    CURRENT_GEM,
    NUM
  }
  #endregion EVAL_TYPE


  #region CONST
  /// <summary>
  /// dispEvaluation requires exactly this many star animators.
  /// </summary>
  private const int STAR_COUNT_MAX = 3;
  /// <summary>
  /// Animator speed multiplier applied on skip so that running star animations finish almost at
  /// once.
  /// </summary>
  private const float SKIP_SPEED = 10000.0f;
  private const int INIT_SCORE = 0;
  #endregion CONST


  #region MEMBER
  [SerializeField]
  private UIScaleController _uiscaleController = null;

  [SerializeField]
  private Animator[] _evalStarAnimators = new Animator[STAR_COUNT_MAX];

  [SerializeField]
  private Text _worldId = null;

  [SerializeField]
  private LocaleString _worldName = null;

  [SerializeField]
  private LocaleString _modeText = null;

  [SerializeField]
  private uGUITextCustom _remainingBaseScoreText = null;

  [SerializeField]
  private uGUITextCustom _countedItemBaseScoreText = null;

  [SerializeField]
  private uGUITextCustom _specialItemBaseScoreText = null;

  [SerializeField]
  private RollCounter _remainingCountText = null;

  [SerializeField]
  private RollCounter _remainingScoreText = null;

  [SerializeField]
  private RollCounter _fireCountText = null;

  [SerializeField]
  private RollCounter _bombCountText = null;

  [SerializeField]
  private RollCounter _speedCountText = null;

  [SerializeField]
  private RollCounter _countedItemTotalCountText = null;

  [SerializeField]
  private RollCounter _countedItemScoreText = null;

  [SerializeField]
  private RollCounter _gloveCountText = null;

  [SerializeField]
  private RollCounter _punchCountText = null;

  [SerializeField]
  private RollCounter _kickCountText = null;

  [SerializeField]
  private RollCounter _fullfireCountText = null;

  [SerializeField]
  private RollCounter _penetrationCountText = null;

  [SerializeField]
  private RollCounter _elasticityCountText = null;

  [SerializeField]
  private RollCounter _specialItemTotalCountText = null;

  [SerializeField]
  private RollCounter _specialItemScoreText = null;

  [SerializeField]
  private RollCounter _noContinueScoreText = null;

  [SerializeField]
  private RollCounter _currentGemText = null;

  [SerializeField]
  private RollCounter _addGemText = null;

  [SerializeField]
  private GameObject _noContinueObject = null;

  [SerializeField]
  private GameObject _newRecordRibon = null;

  [SerializeField]
  private GameObject _nextButton = null;

  private WorldResultScene _scene = null;

  private StoryInfoDataTable.StoryInfoData _storyData = null;

  /// <summary>
  /// Sum of the stock, counted item, special item and no-continue scores, set in init. It is the
  /// target of the total gem counter and the value the stars are judged by.
  /// </summary>
  private uint _addGem = 0;

  /// <summary>
  /// Kept from init for dispNewRecordRibon.
  /// </summary>
  private bool _isNewRecord = false;
  #endregion MEMBER


  #region ACCESSOR
  /// <summary>
  /// コンティニューしないボーナスが表示されているかどうか.
  /// </summary>
  /// <value>true: 表示している. false: 表示していない.</value>
  public bool isNoContinueDisplay
  {
    get
    {
      // Uses activeInHierarchy, so an inactive parent also reports false, and an unassigned object
      // reports false.
      return (_noContinueObject != null)
        ? _noContinueObject.activeInHierarchy
        : false;
    }
  }

  /// <summary>UIスケーラー制御アクセサ.</summary>
  protected UIScaleController uiScaleController
  {
    get
    {
      return _uiscaleController;
    }
  }
  #endregion ACCESSOR


  #region PUBLIC_METHOD
  /// <summary>
  /// 初期化する.
  /// </summary>
  /// <param name="scene"></param>
  /// <param name="worldName"></param>
  /// <param name="worldId"></param>
  /// <param name="isNewRecord"></param>
  /// <param name="difficultyName"></param>
  public void init (
    WorldResultScene scene,
    string worldName,
    uint worldId,
    bool isNewRecord,
    string difficultyName
  )
  {
    _scene = scene;
    if (_worldId != null)
    {
      // The D format writes the ID as a plain decimal integer.
      _worldId.text = string.Format("{0:D}", worldId);
    }

    if (_worldName != null)
    {
      _worldName.setLocaleString(worldName, null);
    }

    if (_modeText != null)
    {
      _modeText.setLocaleString(difficultyName, null);
    }

    StoryManager strMgr = SingletonBase<StoryManager>.getInstance();
    _storyData = strMgr.getStoryInfoData(worldId);
    // Without story data the method stops here, leaving every counter and _addGem as they were.
    if (_storyData == null)
    {
      return;
    }

    // 残りステージの表示初期化.
    if (_remainingCountText != null)
    {
      _remainingCountText.setCount(0);
    }

    if (_remainingBaseScoreText != null)
    {
      // Base values from the story data are shown first; dispRemaining, dispCountItem and
      // dispSpecialItem later overwrite them with the scene's base scores.
      _remainingBaseScoreText.text = _storyData.stockBaseGem.ToString();
    }

    if (_remainingScoreText != null)
    {
      _remainingScoreText.setCount(0);
    }

    // 取得カウントアイテムの表示初期化.
    if (_fireCountText != null)
    {
      // Item counters start at the collected counts because the count methods roll them down to 0
      // while the totals roll up.
      _fireCountText.setCount(_scene.fireUpItemCnt);
    }

    if (_bombCountText != null)
    {
      _bombCountText.setCount(_scene.bombUpItemCnt);
    }

    if (_speedCountText != null)
    {
      _speedCountText.setCount(_scene.speedUpItemCnt);
    }

    // Totals and scores start at 0, and the count methods roll them up.
    if (_countedItemTotalCountText != null)
    {
      _countedItemTotalCountText.setCount(0);
    }

    if (_countedItemBaseScoreText != null)
    {
      _countedItemBaseScoreText.text = _storyData.countItemBaseGem.ToString();
    }

    if (_countedItemScoreText != null)
    {
      _countedItemScoreText.setCount(0);
    }

    // 取得特別アイテムの表示初期化.
    if (_gloveCountText != null)
    {
      _gloveCountText.setCount(_scene.gloveItemCnt);
    }

    if (_punchCountText != null)
    {
      _punchCountText.setCount(_scene.punchItemCnt);
    }

    if (_kickCountText != null)
    {
      _kickCountText.setCount(_scene.kickItemCnt);
    }

    if (_fullfireCountText != null)
    {
      _fullfireCountText.setCount(_scene.fullfireItemCnt);
    }

    if (_penetrationCountText != null)
    {
      _penetrationCountText.setCount(_scene.penetrationItemCnt);
    }

    if (_elasticityCountText != null)
    {
      _elasticityCountText.setCount(_scene.elasticityItemCnt);
    }

    if (_specialItemTotalCountText != null)
    {
      _specialItemTotalCountText.setCount(0);
    }

    if (_specialItemBaseScoreText != null)
    {
      _specialItemBaseScoreText.text = _storyData.specialItemBaseGem.ToString();
    }

    if (_specialItemScoreText != null)
    {
      _specialItemScoreText.setCount(0);
    }

    if (_noContinueScoreText != null)
    {
      _noContinueScoreText.setCount(0);
    }

    // 合計Gemの表示初期化
    if (_addGemText != null)
    {
      _addGemText.setCount(0);
    }

    _isNewRecord = isNewRecord;

    // The owned gems show the pre-result value here; addGem later rolls them to the after value.
    if (_scene != null)
    {
      _currentGemText.setCount(_scene.beforeGems);
      // Example: stock 300, counted items 120, special items 80 and no-continue 500 give an
      // _addGem of 1000.
      _addGem = _scene.stockTotalScore + _scene.countedItemTotalScore +
        _scene.specialItemTotalScore + _scene.noContinueScore;
    }
  }

  /// <summary>
  /// コンティニューしないボーナスを非表示にする.
  /// </summary>
  public void hideNoContinueLine ()
  {
    if (_noContinueObject == null)
    {
      return;
    }

    // Deactivating the object also makes isNoContinueDisplay return false.
    _noContinueObject.SetActive (false);
  }

  /// <summary>
  /// 残りステージの表示をもう一度最初からやり直す.
  /// </summary>
  public void countRemaining ()
  {
    // The stock count and the score both roll over UIUtility.GEM_CHANGE_TIME, and the score always
    // restarts from 0; without a scene it rolls to 0.
    dispRemaining (UIUtility.GEM_CHANGE_TIME);

    uint stockScore = (_scene != null) ? _scene.stockTotalScore : 0;
    if (_remainingScoreText != null)
    {
      _remainingScoreText.startRoll (
        0, stockScore, UIUtility.GEM_CHANGE_TIME, "SE_sys_cmn_25", null
      );
    }
  }

  /// <summary>
  /// 取得したカウントアイテムの表示をもう一度最初からやり直す.
  /// </summary>
  public void countCountItem ()
  {
    dispCountItem (UIUtility.GEM_CHANGE_TIME);

    // Follows the same pattern as countRemaining: the item counters are replayed and the score
    // rolls from 0 to the scene's counted item total.
    uint countItemScore =
      (_scene != null) ? _scene.countedItemTotalScore : 0;
    if (_countedItemScoreText != null)
    {
      _countedItemScoreText.startRoll (
        0, countItemScore, UIUtility.GEM_CHANGE_TIME, "SE_sys_cmn_25", null
      );
    }
  }

  /// <summary>
  /// 取得したスペシャルアイテムの表示をもう一度最初からやり直す.
  /// </summary>
  public void countSpecialItem ()
  {
    dispSpecialItem (UIUtility.GEM_CHANGE_TIME);

    // Rolls from 0 to the scene's special item total, as countCountItem does.
    uint specialItemScore =
      (_scene != null) ? _scene.specialItemTotalScore : 0;
    if (_specialItemScoreText != null)
    {
      _specialItemScoreText.startRoll (
        0, specialItemScore, UIUtility.GEM_CHANGE_TIME, "SE_sys_cmn_25", null
      );
    }
  }

  /// <summary>
  /// コンティニューしないボーナスを表示する.
  /// </summary>
  public void dispNoContinue ()
  {
    // Only the score rolls here; the line itself is shown or hidden through _noContinueObject and
    // hideNoContinueLine.
    uint noContinueScore =
      (_scene != null) ? _scene.noContinueScore : 0;
    if (_noContinueScoreText != null)
    {
      _noContinueScoreText.startRoll (
        0, noContinueScore, UIUtility.GEM_CHANGE_TIME, "SE_sys_cmn_25", null
      );
    }
  }

  /// <summary>
  /// 取得したGemを合計Gemの表示に足し込む.
  /// </summary>
  /// <param name="duration"></param>
  public void countTotalGem (
    float duration
  )
  {
    // The value jumps straight to _addGem, and the sound plays only when the value changes, so a
    // repeated call such as the one in dispAllImmediately stays silent.
    if (_addGemText != null && _addGemText.currentValue != _addGem)
    {
      _addGemText.setCount (_addGem);
      UIUtility.playUISE ("SE_sys_cmn_27");
    }
  }

  /// <summary>
  /// 所持Gemに合計Gemを足し込む.
  /// </summary>
  public void addGem (
    float duration
  )
  {
    // Without a scene both ends are 0, so the counter rolls to 0.
    uint beforeGems = ( _scene != null ) ? _scene.beforeGems : 0;
    uint afterGems = ( _scene != null ) ? _scene.afterGems : 0;
    if (_currentGemText != null)
    {
      _currentGemText.startRoll(
        beforeGems, afterGems, duration, "SE_sys_cmn_24", null
      );
    }
  }

  /// <summary>
  /// 評価を表示する.
  /// </summary>
  public void dispEvaluation ()
  {
    // Nothing is shown unless exactly three animators are assigned and the story data has
    // thresholds.
    if (_evalStarAnimators.Length != STAR_COUNT_MAX)
    {
      return;
    }

    if (_storyData == null)
    {
      return;
    }

    uint[] thresholds = _storyData.gemThresholds;
    if (thresholds == null)
    {
      return;
    }

    // starCount is decided by comparing _addGem against the world's gem thresholds.
    int starCount = UIUtility.getStarCount (_addGem, thresholds);

    for (int i = 0; i < _evalStarAnimators.Length; i++)
    {
      Animator animator = _evalStarAnimators [i];
      // Animators whose objects are already active are left alone, so a repeated call, such as the
      // one in dispAllImmediately, does not restart stars already shown.
      if (animator == null || animator.gameObject.activeInHierarchy)
      {
        continue;
      }

      // アニメーションさせる前に，1回は有効にしておく．
      if (i < starCount)
      {
        // Only the first starCount stars are activated, and the rest are hidden.
        animator.gameObject.SetActive (true);
      }
      else
      {
        animator.gameObject.SetActive (false);
      }

      if (i == 0)
      {
        // Only the first star's animation is started from here.
        UIUtility.startAnimation (animator);
      }
    }
  }

  /// <summary>
  /// 新記録リボンを表示する.
  /// </summary>
  public void dispNewRecordRibon ()
  {
    if (_newRecordRibon != null)
    {
      // Passing the flag to SetActive also hides the ribbon when init received false.
      _newRecordRibon.SetActive (_isNewRecord);
    }
  }

  /// <summary>
  /// 全ての項目を即時に表示する.
  /// </summary>
  public void dispAllImmediately ()
  {
    // Zero durations make every roll finish at once.
    dispRemaining (0.0f);
    dispCountItem (0.0f);
    dispSpecialItem (0.0f);
    countTotalGem (0.0f);

    // dispEvaluation runs before the speed change, so any star it activates also gets the skip
    // speed.
    dispEvaluation ();
    for (int i = 0; i < _evalStarAnimators.Length; i++)
    {
      Animator animator = _evalStarAnimators [i];
      if (animator == null)
      {
        continue;
      }

      // スキップでアニメーションさせるので，アニメーション速度を早くしておく．
      animator.speed = SKIP_SPEED;
    }

    // スコアを設定する.
    uint beforeGems = 0;
    uint stockTotalScore = 0;
    uint countItemTotalScore = 0;
    uint specialItemTotalScore = 0;
    uint noContinueScore = 0;

    // Without a scene every final value stays 0.
    if (_scene != null)
    {
      beforeGems = _scene.beforeGems;
      stockTotalScore = _scene.stockTotalScore;
      countItemTotalScore = _scene.countedItemTotalScore;
      specialItemTotalScore = _scene.specialItemTotalScore;
      noContinueScore = _scene.noContinueScore;
    }

    if (_remainingScoreText != null)
    {
      // setCount writes the final scores directly instead of rolling them from 0 as the count
      // methods do.
      _remainingScoreText.setCount (stockTotalScore);
    }

    if (_countedItemScoreText != null)
    {
      _countedItemScoreText.setCount (countItemTotalScore);
    }

    if (_specialItemScoreText != null)
    {
      _specialItemScoreText.setCount (specialItemTotalScore);
    }

    if (_noContinueScoreText != null)
    {
      _noContinueScoreText.setCount (noContinueScore);
    }

    // A duration of 0 moves the owned gems straight from the before value to the after value.
    addGem (0.0f);

    dispNewRecordRibon ();

    if (_nextButton != null)
    {
      // Within this class, the next button is enabled only here.
      _nextButton.SetActive (true);
    }
  }
  #endregion PUBLIC_METHOD


  #region PRIVATE_METHOD
  /// <summary>
  /// 残りストックのボーナスを表示する.
  /// </summary>
  private void dispRemaining (
    float duration
  )
  {
    uint remaining = 0;
    uint stockBaseScore = 0;

    if ( _scene != null )
    {
      remaining = _scene.stockCnt;
      stockBaseScore = _scene.stockBaseScore;
    }

    // The stock count rolls up from 0 to the remaining stocks, and the base score label takes the
    // scene's value in place of the story data's.
    _remainingCountText.startRoll(
      0, remaining, duration
    );

    _remainingBaseScoreText.text = stockBaseScore.ToString();
  }

  /// <summary>
  /// カウント系アイテムのボーナスを表示する.
  /// </summary>
  private void dispCountItem (
    float duration
  )
  {
    uint fire = 0;
    uint bomb = 0;
    uint engine = 0;
    uint countItemTotal = 0;
    uint countItemScoreBase = 0;

    if ( _scene != null )
    {
      fire = _scene.fireUpItemCnt;
      bomb = _scene.bombUpItemCnt;
      engine = _scene.speedUpItemCnt;
      countItemScoreBase = _scene.countedItemBaseScore;
    }

    // Example: 2 fire, 3 bomb and 1 speed items give a total of 6, which rolls up while each
    // single count rolls down to 0.
    countItemTotal = fire + bomb + engine;

    if (_fireCountText != null)
    {
      _fireCountText.startRoll (
        fire, 0, duration
      );
    }

    if (_bombCountText != null)
    {
      _bombCountText.startRoll (
        bomb, 0, duration
      );
    }

    if (_speedCountText != null)
    {
      _speedCountText.startRoll (
        engine, 0, duration
      );
    }

    if (_countedItemTotalCountText != null)
    {
      _countedItemTotalCountText.startRoll (
        0, countItemTotal, duration
      );
    }

    if (_countedItemBaseScoreText != null)
    {
      _countedItemBaseScoreText.text = countItemScoreBase.ToString();
    }
  }

  /// <summary>
  /// スペシャルアイテムのボーナスを表示する.
  /// </summary>
  private void dispSpecialItem (
    float duration
  )
  {
    uint glove = 0;
    uint punch = 0;
    uint kick = 0;
    uint fullFire = 0;
    uint penetration = 0;
    uint elasticity = 0;
    uint specialItemTotal = 0;
    uint specialItemScoreBase = 0;

    if ( _scene != null )
    {
      glove = _scene.gloveItemCnt;
      punch = _scene.punchItemCnt;
      kick = _scene.kickItemCnt;
      fullFire = _scene.fullfireItemCnt;
      penetration = _scene.penetrationItemCnt;
      elasticity = _scene.elasticityItemCnt;
      specialItemScoreBase = _scene.specialItemBaseScore;
    }

    // All six special item counts are summed into the total, which rolls up while each count rolls
    // down to 0.
    specialItemTotal = glove + punch + kick +
      fullFire + penetration + elasticity;

    if (_gloveCountText != null)
    {
      _gloveCountText.startRoll (
        glove, 0, duration
      );
    }

    if (_punchCountText != null)
    {
      _punchCountText.startRoll (
        punch, 0, duration
      );
    }

    if (_kickCountText != null)
    {
      _kickCountText.startRoll (
        kick, 0, duration
      );
    }

    if (_fullfireCountText != null)
    {
      _fullfireCountText.startRoll (
        fullFire, 0, duration
      );
    }

    if (_penetrationCountText != null)
    {
      _penetrationCountText.startRoll (
        penetration, 0, duration
      );
    }

    if (_elasticityCountText != null)
    {
      _elasticityCountText.startRoll (
        elasticity, 0, duration
      );
    }

    if (_specialItemTotalCountText != null)
    {
      _specialItemTotalCountText.startRoll (
        0, specialItemTotal, duration
      );
    }

    if (_specialItemBaseScoreText != null)
    {
      // The base label takes the scene's special item base score in place of the story data value
      // set in init.
      _specialItemBaseScoreText.text = specialItemScoreBase.ToString();
    }
  }
  #endregion PRIVATE_METHOD
}
