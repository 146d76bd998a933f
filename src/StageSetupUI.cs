/*
 * Fills the story stage-setup screen from shared singletons. init stores the owning
 * StageSetupScene and loads story save data into battle parameters. It then writes the mode, stage
 * number, goal, stock and clear mark, and fills one stats panel per player slot from StoryManager
 * items and GameSceneManager character parameters. Finally it hands itself to the character dialog
 * and opens it. Later calls forward scene moves to the stored scene, and closeCharaDialog redraws
 * the panels from the current character parameters. Before init, the scene-forwarding methods do
 * nothing.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ストーリーステージセットアップUI.
/// </summary>
public partial class StageSetupUI : AbstractUIBase {

    /// <summary>
    /// プレイヤー情報.
    /// </summary>
    [System.Serializable]
    public class PlayerInfo {
        /// <summary> ルートオブジェクト. </summary>
        public GameObject _rootPlayerInfoObj;
        /// <summary> キャラクターアイコンイメージ. </summary>
        public Image _characterIconImage;
        /// <summary> 火力テキスト. </summary>
        public Text _fireText;
        /// <summary> ボム数テキスト. </summary>
        public Text _bombText;
        /// <summary> スピードテキスト. </summary>
        public Text _speedText;
        /// <summary> グローブイメージ. </summary>
        public GameObject _gloveImage;
        /// <summary> パンチイメージ. </summary>
        public GameObject _punchImage;
        /// <summary> キックイメージ. </summary>
        public GameObject _kickImage;
        /// <summary> 貫通イメージ. </summary>
        public GameObject _penetrationImage;
        /// <summary> バウンドイメージ. </summary>
        public GameObject _elasticityImage;
        /// <summary> フルファイヤーイメージ. </summary>
        public GameObject _fullFireImage;

        /// <summary>
        /// アクティブ情報を登録.
        /// </summary>
        /// <param name="isActive">アクティブか.</param>
        public void setActive(bool isActive) {
            // Returns early when the root is already in the requested state, so repeated calls
            // make no redundant SetActive call. A missing root makes the method a no-op.
            if (_rootPlayerInfoObj == null || _rootPlayerInfoObj.activeSelf == isActive) {
                return;
            }
            _rootPlayerInfoObj.SetActive(isActive);
        }

        /// <summary>
        /// アイコン登録.
        /// </summary>
        /// <param name="icon">アイコン.</param>
        public void setIcon(Sprite icon) {
            if (_characterIconImage == null) {
                return;
            }
            _characterIconImage.sprite = icon;
            // Resizes the image to the sprite's pixel size, so a panel's icon takes the size of
            // whatever sprite is assigned.
            _characterIconImage.SetNativeSize();
        }

        /// <summary>
        /// アイテム情報登録.
        /// </summary>
        /// <param name="firePower">火力.</param>
        /// <param name="bombNum">ボム数.</param>
        /// <param name="speed">スピード.</param>
        public void setItem(int firePower, int bombNum, int speed) {
            // All three texts are required; if any one is unassigned, none of them is updated and
            // the old numbers stay.
            if (_fireText == null || 
                _bombText == null || 
                _speedText == null) {
                return;
            }
            _fireText.text = firePower.ToString();
            _bombText.text = bombNum.ToString();
            _speedText.text = speed.ToString();
        }

        /// <summary>
        /// 特殊アイテム情報登録.
        /// </summary>
        /// <param name="isPunch">パンチか.</param>
        /// <param name="isGlove">グローブか.</param>
        /// <param name="isFireFull">フルファイヤーか.</param>
        /// <param name="isKick">キックか.</param>
        /// <param name="bombType">ボムタイプ.</param>
        public void setSpecial(bool isPunch, bool isGlove, bool isFireFull, bool isKick, Bomb.TYPE bombType) {
            // All six icons are required; if any one is missing, no icon is changed at all.
            if (_punchImage == null || _gloveImage == null || _fullFireImage == null ||
                _kickImage == null || _elasticityImage == null || _penetrationImage == null) {
                return;
            }
            // Every icon is cleared first because the bomb-type icons below are only ever switched
            // on. Without the reset, a panel moving from ELASTICITY to a normal bomb would keep
            // the old icon lit.
            _punchImage.SetActive(false);
            _gloveImage.SetActive(false);
            _fullFireImage.SetActive(false);
            _kickImage.SetActive(false);
            _elasticityImage.SetActive(false);
            _penetrationImage.SetActive(false);
            _punchImage.SetActive(isPunch);
            _gloveImage.SetActive(isGlove);
            _fullFireImage.SetActive(isFireFull);
            _kickImage.SetActive(isKick);
            // At most one bomb-type icon shows. For example, PENETRATION lights only
            // _penetrationImage, and any other type leaves both off.
            switch (bombType) {
            case Bomb.TYPE.ELASTICITY:
                _elasticityImage.SetActive(true);
                break;
            case Bomb.TYPE.PENETRATION:
                _penetrationImage.SetActive(true);
                break;
            default:
                // 普通ボムは何もしない.
                break;
            }
        }
    }

    /// <summary> ステージ番号テキスト. </summary>
    [SerializeField] private LocaleString _stageNumberText = null;
    /// <summary> ゴール条件テキスト. </summary>
    [SerializeField] private LocaleString _goalCondition = null;
    /// <summary> モードテキスト. </summary>
    [SerializeField] private LocaleString _modeText = null;
    /// <summary>  残機数テキスト. </summary>
    [SerializeField] private Text _stockText = null;
    /// <summary>  クリアアイコン. </summary>
    [SerializeField] private GameObject _clearIcon = null;
    /// <summary> キャラクター情報. </summary>
    [SerializeField] private PlayerInfo[] _playerInfos = null;
    /// <summary> キャラクターダイアログ. </summary>
    [SerializeField] private CharacterSelectDialog _charaDialog = null;
    /// <summary> ワールドイメージ. </summary>
    [SerializeField] private Image _worldImage = null;

    /// <summary> ステージ番号キー. </summary>
    private const int STAGE_KEY = 556;
    /// <summary> ゴール条件キー. </summary>
    private const int GOAL_KEY = 557;
    /// <summary> 初期化操作プレイヤー数. </summary>
    private const int INIT_CONTROL_PLAYER = 1;
    /// <summary> ステージセットアップシーン. </summary>
    private StageSetupScene _scene = null;

    /// <summary>
    /// Stays null until init runs.
    /// </summary>
    public StageSetupScene scene {
        get { return _scene; }
    }

    /// <summary>
    /// 初期化.
    /// </summary>
    /// <param name="scene">ステージセットアップシーン.</param>
    /// <param name="storyInfo">ストーリー情報.</param>
    public void init(StageSetupScene scene, StoryMapInfoDataTable.StoryMapInfoData storyInfo, Sprite worldImage) {
        // Stored first, so that moveNextScene and backToMainMenu can forward to this scene once
        // init has run.
        _scene = scene;
        StoryManager storyMgr = StoryManager.getInstance();
        GameSceneManager sceneMgr = GameSceneManager.getInstance();
        SaveDataManager saveMgr = SaveDataManager.getInstance();
        // Called before the reads of difficulty, stock and player items below, so that those
        // values come from the save data loaded here.
        storyMgr.setFromSaveDataToBattleParams(saveMgr.storyData);
        if (_modeText != null) {
            _modeText.setLocaleString(storyMgr.curDifficultyData.dispName);
        }
        if (_stageNumberText != null) {
            _stageNumberText.setLocaleString(STAGE_KEY, new LocaleUtility.StageSetupStageNameReplaceProc(storyInfo));
        }
        if (_goalCondition != null) {
            _goalCondition.setLocaleString(GOAL_KEY, new LocaleUtility.StageSetupStageGoalConditionReplaceProc(storyInfo));
        }
        if (_stockText != null) {
            _stockText.text = storyMgr.playerStockNum.ToString();
        }
        if (_clearIcon != null) {
            // Any nonzero clear count shows the icon; for example, 0 hides it and 1 shows it.
            bool isViewClearIcon = saveMgr.systemData.storyClearCount != 0;
            _clearIcon.SetActive(isViewClearIcon);
        }
        // UI panel i pairs with StoryManager player i and character parameter i. Slots that
        // StoryManager does not hold are skipped, and their panels keep their current state.
        for (int i = 0; i < _playerInfos.Length; ++i) {
            if (!storyMgr.playerInfos.isValidIndex(i)) {
                continue;
            }
            PlayerInfo info = _playerInfos[i];
            if (info == null) {
                continue;
            }
            StoryManager.PlayerInfo playerInfo = storyMgr.playerInfos[i];
            PlayerItemBase item = playerInfo.playerItem;
            MoveSceneParam.CharacterParam charaData = sceneMgr.param.characterParams[i];
            // An INVALID_ID slot keeps whatever sprite the panel already has.
            if (charaData.characterId != CharacterDataManager.CharacterID.INVALID_ID) {
                setIcon(i, charaData.characterId);
            }
            int firePower = 0;
            int bombNum = 0;
            int speed = 0;
            // The zero starting values are replaced through the out parameters, which
            // calcPlayerParam must assign before it returns.
            UIUtility.calcPlayerParam(item, out firePower, out bombNum, out speed);
            info.setItem(firePower, bombNum, speed);
            // A count of one or more is enough to show an icon; the count itself is not displayed.
            bool isPunch = item.getItemCount(ItemTypedef.TYPE.PUNCH) > 0;
            bool isGlove = item.getItemCount(ItemTypedef.TYPE.POWER_GLOVE) > 0;
            bool isFireFull = item.getItemCount(ItemTypedef.TYPE.FIRE_FULL) > 0;
            bool isKick = item.getItemCount(ItemTypedef.TYPE.KICK) > 0;
            Bomb.TYPE bombType = item.getBombType();
            info.setSpecial(isPunch, isGlove, isFireFull, isKick, bombType);
            // Only NONE and COM slots are hidden here. PLAYER slots are never switched on by init,
            // so they keep their current active state.
            if (charaData.controlType == BattleDef.CONTROL_TYPE.NONE ||
                charaData.controlType == BattleDef.CONTROL_TYPE.COM) {
                info.setActive(false);
            }
        }
        if (_worldImage != null) {
            _worldImage.sprite = worldImage;
        }
        if (_charaDialog != null) {
            // Passes INIT_CONTROL_PLAYER, which is 1, and opens the dialog at once, so the screen
            // starts with character selection showing.
            _charaDialog.init(this, INIT_CONTROL_PLAYER);
            _charaDialog.open(0);  // 初期起動.
        }
    }

    /// <summary>
    /// アイコン設定.
    /// </summary>
    /// <param name="playerIndex">プレイヤーインデックス.</param>
    /// <param name="characterId">キャラクターID.</param>
    public void setIcon(int playerIndex, CharacterDataManager.CharacterID characterId) {
        // An index outside the panel array, a missing panel or unknown character data each leave
        // the icon unchanged and raise no error.
        if (_playerInfos == null || !_playerInfos.isValidIndex(playerIndex)) {
            return;
        }
        PlayerInfo info = _playerInfos[playerIndex];
        if (info == null) {
            return;
        }
        CharacterDataManager charaMgr = CharacterDataManager.getInstance();
        CharacterInfoDataTable.CharacterInfoData data = charaMgr.getCharacterInfo(characterId);
        if (data == null) {
            return;
        }
        ContentManager contentMgr = ContentManager.getInstance();
        // Uses the character's largeIcon entry, loaded through ContentManager.
        info.setIcon(contentMgr.getCharacterIcon(characterId, data.largeIcon));
    }

    /// <summary>
    /// アクティブ情報設定.
    /// </summary>
    /// <param name="playerIndex">プレイヤーインデックス.</param>
    /// <param name="isActive">アクティブか.</param>
    public void setActiveInfo(int playerIndex, bool isActive) {
        if (_playerInfos == null || !_playerInfos.isValidIndex(playerIndex)) {
            return;
        }
        PlayerInfo info = _playerInfos[playerIndex];
        if (info == null) {
            return;
        }
        info.setActive(isActive);
    }

    /// <summary>
    /// 次のシーンに移動.
    /// </summary>
    /// <param name="controlPlayerCount">操作プレイヤー数.</param>
    public void moveNextScene(int controlPlayerCount) {
        // Does nothing before init has stored a scene; otherwise it passes controlPlayerCount to
        // the scene unchanged.
        if (_scene == null) {
            return;
        }
        _scene.moveNextScene(controlPlayerCount);
    }

    /// <summary>
    /// メインメニューに戻る.
    /// ステージ選択にいく.
    /// </summary>
    public void backToMainMenu() {
        // Same guard as moveNextScene: does nothing until init has set the scene.
        if (_scene == null) {
            return;
        }
        _scene.backToMainMenu();
    }

    /// <summary>
    /// ダイアログを開く.
    /// </summary>
    /// <param name="dialog">ダイアログ.</param>
    public void openDialog(Dialog dialog) {
        // Shared helper for any Dialog; a null argument is ignored. It opens with the same
        // argument 0 that the character dialog uses.
        if (dialog == null) {
            return;
        }
        dialog.open(0);
    }

    /// <summary>
    /// ダイアログを閉じる.
    /// </summary>
    /// <param name="dialog">ダイアログ.</param>
    public void closeDialog(Dialog dialog) {
        if (dialog == null) {
            return;
        }
        dialog.close();
    }

    /// <summary>
    /// キャラクターダイアログを開く.
    /// </summary>
    public void openCharaDialog() {
        if (_charaDialog == null) {
            return;
        }
        _charaDialog.open(0);
    }

    /// <summary>
    /// キャラクターダイアログを閉じる.
    /// </summary>
    public void closeCharaDialog() {
        if (_charaDialog == null) {
            return;
        }
        // After closing, every panel is rebuilt from the current character parameters. PLAYER
        // slots are shown, while NONE and COM slots are hidden, unlike init, which only ever hides
        // panels.
        _charaDialog.close();
        GameSceneManager sceneMgr = GameSceneManager.getInstance();
        // Walks characterParams rather than the panel array, so slots without a matching panel
        // still go through the checks but change nothing on screen.
        for (int i = 0; i < sceneMgr.param.characterParams.Length; ++i) {
            MoveSceneParam.CharacterParam charaData = sceneMgr.param.characterParams[i];
            bool isActive = charaData.controlType == BattleDef.CONTROL_TYPE.PLAYER;
            if (_playerInfos != null && _playerInfos.isValidIndex(i)) {
                PlayerInfo info = _playerInfos[i];
                info.setActive(isActive);
            }
            if (!isActive) {
                // アクティブ状態でないならスキップ.
                continue;
            }
            // Refreshes the icon only for shown slots, so a character picked in the dialog
            // replaces the icon set during init.
            setIcon(i, charaData.characterId);
        }
    }

    /// <summary>
    /// ボイス再生中か.
    /// </summary>
    /// <returns>ボイス再生中ならtrue.</returns>
    public bool isPlayingVoices() {
        // Reports false when no dialog is assigned, so callers waiting for voices to finish do not
        // wait forever.
        if (_charaDialog == null) {
            return false;
        }
        return _charaDialog.isPlayingVoices();
    }

    /// <summary>
    /// ボイスフェードアウト.
    /// </summary>
    public void voiceFadeOut() {
        if (_charaDialog == null) {
            return;
        }
        _charaDialog.voiceFadeOut();
    }

    /// <summary>
    /// シーン移行時に呼び出す.
    /// </summary>
    public void onMoveScene() {
        // Asks the dialog to return its character models; with no dialog assigned, there is
        // nothing to release.
        if (_charaDialog == null) {
            return;
        }
        _charaDialog.returnCharacterModels();
    }
}
