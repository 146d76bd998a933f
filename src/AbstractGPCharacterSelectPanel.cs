/*
 * Runs a six-slot, two-team character select screen. reset places each control player on a display
 * slot (blue on 0, 2, 4 and red on 1, 3, 5, in order of appearance), seeds that slot's info panel
 * and viewer from the scene parameters, and records the chosen character, topknot and status per
 * display slot. The change methods rebuild viewer resources only when a value differs, and
 * canFixSelectedParams checks confirmed teammates for duplicates. init must run before emblems can
 * show, because it stores the sprite controller that setEmblemIcon needs. Most arrays are indexed
 * by display slot; _controlViewers and _isJoins are indexed by control player.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using CharacterID = CharacterDataManager.CharacterID;
using TopKnotID = CharacterDataManager.TopKnotID;

using CharacterParam = MoveSceneParam.CharacterParam;
using GPTeamParam = MoveSceneParam.GPTeamParam;
using GPPlayerParam = MoveSceneParam.MultiplayParam.PlayerParam;

/// <summary>
/// Per-slot character values are used as indices for getCharacterInfoFromSorted, so the index
/// returned by a subclass's getCharacterIndex becomes one of those values when reset runs.
/// </summary>
public abstract class AbstractGPCharacterSelectPanel : PanelButtonSelector, ICharacterDataController, ITopknotDataController
{
	#region constants
	/// <summary>
	/// Serves two purposes: it marks an empty character record, and it marks a display slot that no
	/// control player owns in _controlIndicies.
	/// </summary>
	public const int INVALID_CHARACTER = -1;
	public static readonly TopKnotID INVALID_TOPKNOT = TopKnotID.INVALID_ID;
	/// <summary>
	/// Status 1 is the reset default. changeStatusInfo refuses 0, and compareCharacterInfos ignores
	/// status 0 when it looks for duplicates.
	/// </summary>
	public const int DEFAULT_CASSETTE_STATUS_ID = 1;

	/// <summary>
	/// The two teams interleave: red takes the odd slots and blue the even ones, so teammates are
	/// always two slots apart. readonly fixes only the reference, so a caller of
	/// getTeamViewerIndices could still change the contents.
	/// </summary>
	protected static readonly int[] RED_TEAM_VIEWER_INDICES = new int[]{ 1, 3, 5 };
	protected static readonly int[] BLUE_TEAM_VIEWER_INDICES = new int[]{ 0, 2, 4 };
	protected const int INVALID_VIEWER_INDEX = -1;
	protected const int INVALID_DISP_INDEX = -1;

	private const int DEFAULT_CHARA_ID_MIN = 0;
	/// <summary>
	/// Exclusive upper bound, so the random fallback in getUnusedCharacterIndex chooses among ids 0
	/// to 7.
	/// </summary>
	private const int DEFAULT_CHARA_ID_MAX = 8;

	/// <summary>
	/// Fade in seconds when a slot's voice is replaced by a new one; voiceFadeOut uses the longer
	/// force fade below.
	/// </summary>
	private const float VOICE_FADE_TIME = 0.25f;
	private const float VOICE_FORCE_FADE_TIME = 0.5f;
	#endregion // constants

	#region implement SerializeField
	[SerializeField] Image[]							_emblems			= null;
	[SerializeField] AbstractGPCharacterSelectInfo[]	_playerInfos		= null;
	[SerializeField] GPCharacterSelectViewer[]			_characterViewers	= null;
	[SerializeField] CustomInputModule					_inputModule		= null;
	#endregion // implement SerializeField

	#region instance variables
    private IIconSpriteController _spriteController = null;

    /// <summary>
    /// Per-player countdown for cursor auto-repeat in updateCursorInput. At 0 or below, the next
    /// held direction is applied.
    /// </summary>
    private float[] _inputTimers					= new float[6];

    /// <summary>
    /// Indexed by control player; the value is the display slot that player was placed on.
    /// resetParameters sets it to identity before reset fills it in.
    /// </summary>
    private int[] _controlViewers					= new int[6];
    /// <summary>
    /// Indexed by display slot; the value is the owning control player, or INVALID_CHARACTER for
    /// COM and unowned slots.
    /// </summary>
    private int[] _controlIndicies					= new int[6];
    /// <summary>
    /// Set by reset to the slot of the player for whom isHostPlayer is true. resetParameters does
    /// not clear it, so an earlier value survives a reset that finds no host.
    /// </summary>
    private int _hostDisplayIndex					= INVALID_DISP_INDEX;

    /// <summary>
    /// Sorted character index per display slot, or -1 when there is none. COM slots are left at -1
    /// by reset.
    /// </summary>
    private int[] _currentCharacterIds			= new int[6];
    private TopKnotID[] _currentTopknotIds		= new TopKnotID[6];
    private int[] _currentStatusIds				= new int[6];

    /// <summary>
    /// SoundManager handle of the last select voice per slot, or SoundManager.INVALID_ID.
    /// </summary>
    private int[] _voiceIds						= new int[6];

    /// <summary>
    /// Number of control players that reset walks. setPlayerCount also shows or hides viewers to
    /// match it.
    /// </summary>
    private int _maxPlayerCount						= 6;
    private bool[] _isJoins						= new bool[6];
    #endregion // instance variables

    #region properties
    /// <summary>
    /// Returns the live array, so writes by subclasses change this panel's own mapping.
    /// </summary>
    protected int[] controlViewers
    {
        get { return _controlViewers; }
    }
    
    protected int[] controlIndices
    {
        get { return _controlIndicies; }
    }
    
    protected int hostDisplayIndex
    {
        get { return _hostDisplayIndex; }
    }

    protected int maxPlayerCount
    {
        get { return _maxPlayerCount; }
        set { _maxPlayerCount = value; }
    }

    protected bool[] isJoins
    {
        get { return _isJoins; }
    }

    protected IIconSpriteController spriteController
    {
        get { return _spriteController; }
    }
    #endregion // properties

    #region public methods
    /// <summary>
    /// Clears all per-slot state, then initialises each slot's info with its slot index and an
    /// INVALID control type. Each viewer is initialised only once because of its isInit guard, so
    /// calling init again does not rebuild viewers.
    /// </summary>
    public virtual void init(IIconSpriteController spriteController, IHandle cassetHdl)
	{
        resetParameters();

		// プレイヤー情報生成
		for(int i = 0; i < 6; ++i)
		{
			AbstractGPCharacterSelectInfo info = getCharacterInfo( i );
			// A missing info also skips that slot's viewer initialisation.
			if( info == null ) continue;
			info.init( this, spriteController, cassetHdl, i, BattleDef.CONTROL_TYPE.INVALID );

            GPCharacterSelectViewer viewer = getCharacterViewer(i);
            if( viewer == null ) continue;

            if (!viewer.isInit)
            {
                viewer.init(i);
            }
        }

        // Stored only after the loop. Until this runs, both setEmblemIcon overloads hide the
        // emblem.
        _spriteController = spriteController;
	}
    
	/// <summary>
	/// Returns 0, not -1, when no infos are assigned, so loops bounded by it simply do nothing.
	/// </summary>
	public int getCharacterInfosLength()
	{
	    if( _playerInfos == null )
		{
			return 0;
		}

		return _playerInfos.Length;
	}

	public AbstractGPCharacterSelectInfo getCharacterInfo(int displayIndex)
	{
	    if( _playerInfos == null || !_playerInfos.isValidIndex( displayIndex ) )
		{
			return null;
		}

		return _playerInfos[displayIndex];
	}
    
    /// <summary>
    /// Rebuilds every slot from GameSceneManager's character and multiplay parameters. It resets
    /// all records first, so any earlier selections are lost.
    /// </summary>
    public virtual void reset()
    {
        resetParameters();

        var sceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		var inputAdapter = SingletonBaseWithGameObject<InputAdapter>.getInstance();
		GPPlayerParam[] gpPlayerParams		= sceneManager.param.multiplayParam.playerParams;
        int redIndex						= 0;
        int blueIndex						= 0;
        for (int i = 0; i < _maxPlayerCount; i++)
        {
            if (!sceneManager.param.characterParams.isValidIndex(i))
                continue;

            // Control player 0 is always treated as human. Every other player needs control type
            // PLAYER and a connected input to count as one.
            bool isPlayer = true;
            if (i != 0)
                if(sceneManager.param.characterParams[i].controlType != BattleDef.CONTROL_TYPE.PLAYER || 
                   !inputAdapter.isConnected(i))
                {
                    isPlayer = false;
                }

			// A player with no multiplay entry is skipped completely: no info, no emblem and no
			// join flag, even though isPlayer was already worked out.
			if(!gpPlayerParams.isValidIndex( i ))	continue;
            
            // 赤チーム青チームの判定を行い、表示する場所、パラメータを作成する
			int team		= gpPlayerParams[i].team;

			// Fallback: if the team is neither colour or its three slots are already taken, the
			// player shows at its own index and _controlViewers keeps its identity value. Example:
			// teams RED, BLUE, RED for players 0 to 2 give slots 1, 0, 3.
			int displayIndex		= i;
			if(team == (int)GPTeamParam.TEAM_TYPE.BLUE && BLUE_TEAM_VIEWER_INDICES.isValidIndex(blueIndex))
			{
				_controlViewers[i]	= BLUE_TEAM_VIEWER_INDICES[blueIndex];
				displayIndex		= BLUE_TEAM_VIEWER_INDICES[blueIndex];
				blueIndex			+= 1;
			}
			else if(team == (int)GPTeamParam.TEAM_TYPE.RED && RED_TEAM_VIEWER_INDICES.isValidIndex(redIndex))
			{
				_controlViewers[i]	= RED_TEAM_VIEWER_INDICES[redIndex];
				displayIndex		= RED_TEAM_VIEWER_INDICES[redIndex];
				redIndex			+= 1;
			}
			
            // プレイヤー情報の表示
            int characterIndex = resetPlayerInfo(i, displayIndex, isPlayer);
            // For COM players resetPlayerInfo returns INVALID_CHARACTER, so the slot records no
            // character even though its info shows a randomly chosen one.
            setUsedCharacter(displayIndex, characterIndex);

            // Indexed by control player, not by display slot.
            if(isJoins != null && isJoins.isValidIndex(i))
            {
                isJoins[i] = isPlayer;
            }

            setEmblemIcon(displayIndex);
            
            // ホストの場所を指定
            if(isHostPlayer(i))
            {
                _hostDisplayIndex = displayIndex;
            }
        }
        
        // 使用しないプレイヤー情報を非表示にする
        for (int i = _maxPlayerCount; i < getCharacterInfosLength(); i++)
        {
            AbstractGPCharacterSelectInfo info = getCharacterInfo(i);
            if (info == null) continue;

            info.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Works out the team from the slot position: a slot in the red set uses RED, and any other
    /// slot uses team index 0. The emblem is shown only when the sprite controller is set and
    /// gpTeamParams holds that index; otherwise it is hidden.
    /// </summary>
    public void setEmblemIcon(int displayIndex)
    {
        if(_emblems == null || !_emblems.isValidIndex( displayIndex ))	return;
       
        Image emblem			= _emblems[displayIndex];
        if(emblem == null)	return;

        var sceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		int teamType			= 0;
		if(System.Array.IndexOf(RED_TEAM_VIEWER_INDICES, displayIndex) >= 0)
		{
			teamType			= (int)GPTeamParam.TEAM_TYPE.RED;
		}

        EmblemDataManager manager = EmblemDataManager.getInstance();
        if (_spriteController != null && sceneManager.param.gpTeamParams.isValidIndex(teamType))
        {
            EmblemDataManager.EmblemID emblemId = sceneManager.param.gpTeamParams[teamType].emblemId;
            emblem.sprite = manager.getEmblemIcon(emblemId, EmblemDataManager.EMBLEM_TYPE.NORMAL);
			emblem.enabled = true;
			// Virtual hook, so subclasses can change the tint that follows the sprite.
			setEmblemColor( displayIndex, (GPTeamParam.TEAM_TYPE)teamType );
		}
		else
		{
			emblem.enabled = false;
        }
    }

    /// <summary>
    /// Same as the overload above, but the caller supplies the team index instead of it being
    /// worked out from slot position.
    /// </summary>
    public void setEmblemIcon(int displayIndex, int teamIndex)
    {
        if(_emblems == null || !_emblems.isValidIndex( displayIndex ))	return;
        
        Image emblem			= _emblems[displayIndex];
        if (emblem == null)		return;

        var sceneManager		= SingletonBaseWithGameObject<GameSceneManager>.getInstance();
        EmblemDataManager manager = EmblemDataManager.getInstance();
        if (_spriteController != null && sceneManager.param.gpTeamParams.isValidIndex(teamIndex))
        {
            EmblemDataManager.EmblemID emblemId = sceneManager.param.gpTeamParams[teamIndex].emblemId;
            emblem.sprite = manager.getEmblemIcon(emblemId, EmblemDataManager.EMBLEM_TYPE.NORMAL);
			emblem.enabled = true;
			setEmblemColor( displayIndex, (GPTeamParam.TEAM_TYPE)teamIndex );
		}
		else
		{
			emblem.enabled = false;
        }
    }
    
    public int getCharacterDataLength()
    {
        var manager = CharacterDataManager.getInstance();
        if (manager == null)
        {
            return 0;
        }
        return manager.getTotalCharacterCount();
    }

    public CharacterInfoDataTable.CharacterInfoData getCharacterData(int id)
    {
        var manager = CharacterDataManager.getInstance();
        if (manager == null)
        {
            return null;
        }
        return manager.getCharacterInfoFromSorted(id);
    }

    public int getCharacterViewersLength()
    {
        // Returns -1, not 0, when viewers are missing. The loops bounded by this value run zero
        // times.
        if (_characterViewers == null)
            return -1;

        return _characterViewers.Length;
    }

    public int getTopknotDataLength()
    {
        var manager = CharacterDataManager.getInstance();
        if (manager == null)
        {
            return 0;
        }
        return manager.getTotalTopknotCount();
    }

    public TopKnotInfoDataTable.TopKnotInfoData getTopKnotData(TopKnotID topKnotId)
    {
        var manager = CharacterDataManager.getInstance();
        if (manager == null)
        {
            return null;
        }
        return manager.getTopKnotInfo(topKnotId);
    }

    public TopKnotInfoDataTable.TopKnotInfoData getTopKnotDataByTotalIndex(int totalTopKnotIndex)
    {
        var manager = CharacterDataManager.getInstance();
        if (manager == null)
        {
            return null;
        }
        return manager.getTopKnotInfoByTotalIndex(totalTopKnotIndex);
    }

    /// <summary>
    /// Does nothing when the slot is out of range or already holds this index, which avoids
    /// rebuilding the same model. The record is updated only after createCharacter, so if the data
    /// or viewer is missing the old value stays and a later call tries again.
    /// </summary>
    public void changeCharacterResource(int displayIndex, int characterIndex)
    {
        if (!_currentCharacterIds.isValidIndex( displayIndex ) ||
            _currentCharacterIds[displayIndex] == characterIndex)
        {
            return;
        }
        
        var manager = CharacterDataManager.getInstance();
        if (manager == null)
            return;

        CharacterInfoDataTable.CharacterInfoData charaData = manager.getCharacterInfoFromSorted(characterIndex);
        if (charaData == null)
            return;
        
        GPCharacterSelectViewer viewer = getCharacterViewer(displayIndex);
        if(viewer == null)	return;
		
        viewer.createCharacter( CharacterDataManager.getCharacterId( charaData ) );
        setUsedCharacter(displayIndex, characterIndex);
	}

    /// <summary>
    /// Follows the same rule as changeCharacterResource: nothing happens for an unchanged id, and
    /// the record changes only after createTopknot has run.
    /// </summary>
    public void changeTopKnotResource(int displayIndex, TopKnotID topKnotId)
    {
        if (!_currentTopknotIds.isValidIndex( displayIndex ) ||
            _currentTopknotIds[displayIndex] == topKnotId)
        {
            return;
        }
        
        var manager = CharacterDataManager.getInstance();
        if (manager == null)
            return;

        TopKnotInfoDataTable.TopKnotInfoData topKnotData = manager.getTopKnotInfo(topKnotId);
        if (topKnotData == null)
            return;
        
        GPCharacterSelectViewer viewer = getCharacterViewer(displayIndex);
        if(viewer == null)	return;
		
        viewer.createTopknot( topKnotData.topKnotPack, topKnotData.topKnotPrefab, topKnotData.rodEnable );
        setUsedTopknot(displayIndex, topKnotId);
	}

	/// <summary>
	/// A status of 0 is never applied, and an unchanged status does not push the cassette info
	/// again.
	/// </summary>
	public void changeStatusInfo(int displayIndex, int statusId)
	{
        if (!_currentStatusIds.isValidIndex(displayIndex) ||
            _currentStatusIds[displayIndex] == statusId ||
            statusId == 0)
        {
			return;
		}
        
        AbstractGPCharacterSelectInfo playerInfo = getCharacterInfo(displayIndex);
        if (playerInfo == null)
            return;

        playerInfo.setForceCassetteInfo(statusId);
        setUsedStatus(displayIndex, statusId);
    }
    
    public void rotateCharacter(int displayIndex, bool isCharacterSelect)
    {
        GPCharacterSelectViewer viewer = getCharacterViewer(displayIndex);
        if (viewer == null)
            return;

        viewer.rotateCharacter(isCharacterSelect);
    }

    /// <summary>
    /// Returns every viewer's character model. Null viewers are skipped.
    /// </summary>
    public void onMoveScene()
    {
        int viewerCount = getCharacterViewersLength();
        for (int i = 0; i < viewerCount; i++)
        {
            GPCharacterSelectViewer viewer = getCharacterViewer(i);
            if (viewer == null)
                continue;
            viewer.returnCharacterModel();
        }
    }
    
    /// <summary>
    /// Picks a random character id from 0 to 7 that neither teammate slot currently holds, and
    /// returns 0 when the slot is out of range.
    /// </summary>
    public int getUnusedCharacterIndex(int displayIndex)
    {
        if (!_currentCharacterIds.isValidIndex(displayIndex))
        {
            return 0;
        }

        // 上下の人に割り当てられていないキャラクターの中でランダムに指定
        int upIndex         = (displayIndex + 2).repeat(0, 6);
        int downIndex       = (upIndex + 2).repeat(0, 6);
        const int invalid   = -1;

        // Clears this slot's own record as a side effect, so until the caller records again the
        // slot counts as having no character.
        _currentCharacterIds[displayIndex] = invalid;
        
        int unusedNum       = 0;
        // First pass counts the candidates. Example: teammates hold 3 and 5, which leaves 0, 1, 2,
        // 4, 6 and 7, so unusedNum is 6.
        for (int i = DEFAULT_CHARA_ID_MIN; i < DEFAULT_CHARA_ID_MAX; i++)
        {
            if((_currentCharacterIds.isValidIndex(upIndex)    && _currentCharacterIds[upIndex]    == i)	||
                (_currentCharacterIds.isValidIndex(downIndex) && _currentCharacterIds[downIndex]  == i))
            {
                continue;
            }
            unusedNum += 1;
        }
        // Whether the upper bound can be returned depends on RandomManager.range.
        int targetNum       = SingletonBase<RandomManager>.getInstance().range(0, unusedNum);
        
        int count           = 0;
        int selectNum       = 0;
        for (int i = DEFAULT_CHARA_ID_MIN; i < DEFAULT_CHARA_ID_MAX; i++)
        {
            if((_currentCharacterIds.isValidIndex(upIndex)      && _currentCharacterIds[upIndex]    == i) ||
                (_currentCharacterIds.isValidIndex(downIndex)   && _currentCharacterIds[downIndex]  == i))
            {
                continue;
            }

            // Second pass takes the targetNum-th candidate. With teammates on 3 and 5 and
            // targetNum 4, count reaches 4 at i = 6, so 6 is returned.
            if (count >= targetNum)
            {
                selectNum = i;
                break;
            }
            count += 1;
        }

        // If no candidate is reached, the result stays 0.
        return selectNum;
    }
    
    public void setUsedCharacter(int displayIndex, int selectedCharacterIndex)
    {
        if( _currentCharacterIds == null ||
            !_currentCharacterIds.isValidIndex( displayIndex ) )
        {
            return;
        }

        _currentCharacterIds[displayIndex] = selectedCharacterIndex;
    }

    public void setUsedTopknot(int displayIndex, TopKnotID selectedTopknotId)
    {
        if( _currentTopknotIds == null ||
            !_currentTopknotIds.isValidIndex( displayIndex ) )
        {
            return;
        }

        _currentTopknotIds[displayIndex] = selectedTopknotId;
    }

    public void setUsedStatus(int displayIndex, int selectedStatusId)
    {
        if( _currentStatusIds == null ||
            !_currentStatusIds.isValidIndex( displayIndex ) )
        {
            return;
        }

        _currentStatusIds[displayIndex] = selectedStatusId;
    }
    
    /// <summary>
    /// Does not call reset. It only stores the count and shows or hides viewers, so call reset
    /// afterwards to refill the slots.
    /// </summary>
    public void setPlayerCount(int playerCount)
    {
        _maxPlayerCount = playerCount;
        setActivePanelBytMaxPlayerCount(_maxPlayerCount);
    }
    
    /// <summary>
    /// With no preset, the default is the builtin character whose id equals the control player
    /// number. This gives each player a different default.
    /// </summary>
    public int getPresetCharacterIndex(int controlPlayer)
    {
        CharacterParam characterParam = getCharacterParams(controlPlayer);

        CharacterID characterId = characterParam.characterId;
        if (characterId == CharacterID.INVALID_ID)
        {
            characterId.contentType = CharacterInfoTypedef.CONTENT_TYPE.BUILTIN;
            characterId.characterId = (byte)controlPlayer;
        }

        return getCharacterIndex(characterId);
    }

    /// <summary>
    /// With no preset, the default is builtin topknot 0 for every player.
    /// </summary>
    public TopKnotID getPresetTopknotId(int controlPlayer)
    {
        CharacterParam characterParam = getCharacterParams(controlPlayer);

        TopKnotID topKnotId = characterParam.topKnotId;
        if (topKnotId == TopKnotID.INVALID_ID)
        {
            topKnotId.contentType = TopKnotInfoTypedef.CONTENT_TYPE.BUILTIN;
            topKnotId.topKnotId = 0;
        }
        return topKnotId;
    }

    /// <summary>
    /// Returns cassette id 0 when the status id is unknown or has no cassette data.
    /// </summary>
    public int getPresetCassetteId(int controlPlayer)
    {
        var manager = CharacterDataManager.getInstance();

        CharacterParam characterParam = getCharacterParams(controlPlayer);
        int statusId = characterParam.statusId;
        int cassetteId = 0;
        if (manager.isExistByStatusId(statusId))
        {
            CassetteInfoDataTable.CassetteInfoData cassetteData = manager.getCassetteData(statusId);
            if (cassetteData != null)
            {
                cassetteId = cassetteData.id;
            }
        }
        return cassetteId;
    }
    
    public virtual void setCharacterJoinState(int displayIndex, bool isJoin)
    {
        GPCharacterSelectViewer viewer = getCharacterViewer(displayIndex);
        if(viewer == null)	return;
        
        viewer.setJoinState( isJoin );
    }
    
    /// <summary>
    /// Acts only when the confirmed state really changes, so the viewer's submit objects and the
    /// voice are not re-triggered.
    /// </summary>
    public void setSubmitState(int displayIndex, bool isSubmit)
    {
        AbstractGPCharacterSelectInfo info = getCharacterInfo(displayIndex);
        if ((info == null) || (info.isFix == isSubmit))
            return;

        info.isFix = isSubmit;

        setSubmitObjectsActive(displayIndex, isSubmit);
    }

    /// <summary>
    /// The select voice plays only when the submit objects are switched on, and only when their
    /// state actually changes.
    /// </summary>
    public void setSubmitObjectsActive(int displayIndex, bool isActive)
    {
        GPCharacterSelectViewer viewer = getCharacterViewer(displayIndex);
        if((viewer == null) || (viewer.getActiveSubmitObject() == isActive))
			return;

        viewer.setActiveSubmitObject(isActive);        
        if(isActive)
        {
            playCharacterVoice(displayIndex);
        }
	}
    
    /// <summary>
    /// Returns false when a confirmed teammate already uses the same character or the same non-zero
    /// status. The out flags report which of the two clashed. A slot in neither team set always
    /// passes.
    /// </summary>
    public bool canFixSelectedParams(int displayIndex, out bool isSingleCharacter, out bool isSingleSkill)
    {
        isSingleCharacter   = true;
        isSingleSkill       = true;

		if( System.Array.IndexOf( RED_TEAM_VIEWER_INDICES, displayIndex ) >= 0)
        {
            if (compareCharacterInfos(RED_TEAM_VIEWER_INDICES, displayIndex, out isSingleCharacter, out isSingleSkill))
            {
                return false;
            }
        }
        else if( System.Array.IndexOf( BLUE_TEAM_VIEWER_INDICES, displayIndex ) >= 0 )
        {
            if (compareCharacterInfos(BLUE_TEAM_VIEWER_INDICES, displayIndex, out isSingleCharacter, out isSingleSkill))
            {
                return false;
            }
        }
        
        return true;
    }

    /// <summary>
    /// Returns true when a duplicate is found. Both flags start as true and are cleared
    /// independently.
    /// </summary>
    private bool compareCharacterInfos(int[] displayIndices, int myIndex, out bool isSingleChara, out bool isSingleSkill)
    {
        isSingleChara = true;
        isSingleSkill = true;

        // 候補となるキャラクターを覚える
        AbstractGPCharacterSelectInfo myInfo = getCharacterInfo( myIndex );
        int targetCharacterId   = myInfo.characterList.getSelectedCharaId();
        int targetStatusIndex   = myInfo.characterParam.statusId;

        for (int i = 0; i < displayIndices.Length; i++)
        {
            // 自分を飛ばす
            int viewerIndex = displayIndices[i];
			// Skips its own slot and any slot number at or above maxPlayerCount. Example: with 4
			// players on the red team, slot 5 is ignored.
			if( viewerIndex == myIndex || viewerIndex >= maxPlayerCount ) continue;

            AbstractGPCharacterSelectInfo info = getCharacterInfo( viewerIndex );
            // 他の人が被るかどうか確認
            if (!info.isFix) continue;
            // Compares this slot's currently highlighted character with the teammate's recorded
            // one, not with this slot's own record.
            if (targetCharacterId == getUsedCharacterId(viewerIndex))
            {
                isSingleChara = false;
            }

            if (targetStatusIndex != 0
                && targetStatusIndex == getUsedStatusIndex(viewerIndex))
            {
                isSingleSkill = false;
            }
        }

        if (!isSingleChara || !isSingleSkill)
        {
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Fades out the slot's previous voice, then plays a random clip from the select list of the
    /// slot's recorded character. If the character or its select list is missing, nothing new
    /// plays.
    /// </summary>
    public void playCharacterVoice(int playerId)
    {
        if (_voiceIds == null || !_voiceIds.isValidIndex(playerId))
        {
            return;
        }

        var manager     = CharacterDataManager.getInstance();
        var soundMgr    = SingletonBaseWithGameObject<SoundManager>.getInstance();

        int id = _voiceIds[playerId];
        if (id != SoundManager.INVALID_ID)
        {
            soundMgr.stop(id, VOICE_FADE_TIME);
            id = SoundManager.INVALID_ID;
        }

        if (_currentCharacterIds == null || !_currentCharacterIds.isValidIndex(playerId))
        {
            return;
        }

        // ボイス再生
        // 名前からボイスを検索
        CharacterInfoDataTable.CharacterInfoData charaData = manager.getCharacterInfoFromSorted(_currentCharacterIds[playerId]);
        if(charaData != null)
        {
            // ボイスが決定キーに登録されていれば再生
            CharacterVoiceDataTable.CharacterVoiceData voiceData = manager.characterVoices.findByCharKey(charaData.charKey);
            if (voiceData != null && voiceData.select != null && voiceData.select.Length > 0)
            {
                _voiceIds[playerId] = soundMgr.playRandom(voiceData.select, -1f);
            }
        }
    }
    
    /// <summary>
    /// Returns true if any slot's stored handle is still playing.
    /// </summary>
    public bool isPlayingVoices()
    {
        var soundMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();
        for (int i = 0; i < _voiceIds.Length; i++)
        {
            if (_voiceIds[i] != SoundManager.INVALID_ID && soundMgr.isPlaying(_voiceIds[i]))
            {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Fades out and forgets only the voices that are still playing. Handles of voices that have
    /// already ended stay stored.
    /// </summary>
    public void voiceFadeOut()
    {
        var soundMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();
        for (int i = 0; i < _voiceIds.Length; i++)
        {
            int playVoice = _voiceIds[i];
            if( playVoice == SoundManager.INVALID_ID ) continue;

            if( soundMgr.isPlaying( playVoice ) == false ) continue;

            soundMgr.stop(playVoice, VOICE_FORCE_FADE_TIME);
            _voiceIds[i] = SoundManager.INVALID_ID;
        }
    }

    public void setPadIndex(int displayIndex, int padIndex)
    {
        GPCharacterSelectViewer viewer = getCharacterViewer(displayIndex);
        if (viewer == null)
        {
            return;
        }

        viewer.setPadIndex(padIndex);
    }
    
    public void playCancelSE()
    {
		UIUtility.playUISE( "SE_sys_cmn_01" );
    }
    
    public void playInactiveSE()
    {
		UIUtility.playUISE( "SE_sys_cmn_03" );
    }
    
    /// <summary>
    /// This overload passes the display index as the player index. Nothing happens until the viewer
    /// has been initialised.
    /// </summary>
    public virtual void setPlayerName(int dispIndex, string playerName, string localeKey)
    {
        GPCharacterSelectViewer viewer = getCharacterViewer(dispIndex);
        if (viewer == null || !viewer.isInit)
            return;

        viewer.setPlayerName(dispIndex, playerName, localeKey);
    }
    public virtual void setPlayerName(int dispIndex, int playerIndex, string playerName, string localeKey)
    {
        GPCharacterSelectViewer viewer = getCharacterViewer(dispIndex);
        if (viewer == null || !viewer.isInit)
            return;

        viewer.setPlayerName(playerIndex, playerName, localeKey);
    }

    /// <summary>
    /// Returns the shared static arrays themselves, or null for any other team value.
    /// </summary>
    public int[] getTeamViewerIndices(GPTeamParam.TEAM_TYPE team)
    {
        switch (team)
        {
            case GPTeamParam.TEAM_TYPE.RED:
                return RED_TEAM_VIEWER_INDICES;
            case GPTeamParam.TEAM_TYPE.BLUE:
                return BLUE_TEAM_VIEWER_INDICES;
        }

        return null;
    }
    #endregion // public methods

    #region abstract methods
    protected abstract int getCharacterIndex(CharacterID characterId);
    #endregion // abstract methods

    #region protected methods
    /// <summary>
    /// After the base selector update, ticks each slot's info once per frame. Slots with no info
    /// return null and are skipped.
    /// </summary>
    protected override void Update()
    {
		base.Update();
        
		for(int i = 0; i < 8; ++i)
		{
			AbstractGPCharacterSelectInfo info = getCharacterInfo( i );
			if( info == null ) continue;

			info.update();
		}
    }

    /// <summary>
    /// Clears the per-slot selections, join flags, timers and voice handles, and resets the
    /// player-to-slot mapping to identity. It does not touch _hostDisplayIndex or _maxPlayerCount.
    /// </summary>
    protected virtual void resetParameters()
    {
        for (int i = 0; i < 8; ++i)
        {
            if (_currentCharacterIds.isValidIndex(i))
                _currentCharacterIds[i] = -1;
        }

        for (int i = 0; i < _isJoins.Length; ++i)
        {
            _isJoins[i] = false;
        }

        for (int i = 0; i < 8; ++i)
        {
            if( _inputTimers.isValidIndex( i ) )
			{
				_inputTimers[i] = 0.0f;
            }
		}
        
		for(int i = 0; i < _controlViewers.Length; ++i )
		{
			_controlViewers[i] = i;
		}
		   
		for(int i = 0; i < _controlIndicies.Length; ++i )
		{
			_controlIndicies[i]	= INVALID_CHARACTER;
		}

        for (int i = 0; i < _voiceIds.Length; i++)
        {
            _voiceIds[i] = SoundManager.INVALID_ID;
        }

        for (int i = 0; i < _currentCharacterIds.Length; i++)
        {
            _currentCharacterIds[i] = INVALID_CHARACTER;
        }
        for (int i = 0; i < _currentTopknotIds.Length; i++)
        {
            _currentTopknotIds[i] = INVALID_TOPKNOT;
        }
        for (int i = 0; i < _currentStatusIds.Length; i++)
        {
            // Status starts at 1, not 0, so an unchosen slot still compares as holding status 1.
            _currentStatusIds[i] = DEFAULT_CASSETTE_STATUS_ID;
        }
    }

    /// <summary>
    /// Resets one slot to the same defaults that resetParameters uses.
    /// </summary>
    protected void resetSelectedParamater(int displayIndex)
    {
        if (_currentCharacterIds.isValidIndex(displayIndex))
        {
            _currentCharacterIds[displayIndex] = INVALID_CHARACTER;
        }

        if (_currentTopknotIds.isValidIndex(displayIndex))
        {
            _currentTopknotIds[displayIndex] = INVALID_TOPKNOT;
        }

        if (_currentStatusIds.isValidIndex(displayIndex))
        {
            _currentStatusIds[displayIndex] = DEFAULT_CASSETTE_STATUS_ID;
        }
    }

    /// <summary>
    /// Returns the info only when no control player owns the slot, that is, when _controlIndicies
    /// holds INVALID_CHARACTER.
    /// </summary>
    protected AbstractGPCharacterSelectInfo getSelectedCharacterInfo(int index)
	{
        if (_playerInfos == null || !_playerInfos.isValidIndex(index) )
		{
			return null;
		}

        AbstractGPCharacterSelectInfo playerInfo = _playerInfos[index]; 
        if( playerInfo == null )
        {
            return null;
        }

        // 所有者を確認
        if (_controlIndicies[index] != INVALID_CHARACTER )
        {
            return null;
        }

		return playerInfo;
	}
    
    protected GPCharacterSelectViewer getCharacterViewer(int displayIndex)
    {
        if( _characterViewers == null || !_characterViewers.isValidIndex( displayIndex ))
        {
            return null;
        }

        return _characterViewers[displayIndex];
    }
    
    /// <summary>
    /// Resets a slot's info and opens it as PLAYER or COM. It returns the preset character index
    /// for a human and INVALID_CHARACTER for COM or a missing info or viewer.
    /// </summary>
    protected int resetPlayerInfo(int controlPlayer, int displayIndex, bool isPlayer)
    {
        AbstractGPCharacterSelectInfo playerInfo	= getCharacterInfo(displayIndex);
        GPCharacterSelectViewer viewer				= getCharacterViewer( displayIndex );
        if ((playerInfo == null) || (viewer == null))
            return INVALID_CHARACTER;

        playerInfo.resetState();
		
		int characterIndex		= getPresetCharacterIndex(controlPlayer);
        TopKnotID topKnotId		= getPresetTopknotId(controlPlayer);
        int statusIndex			= getPresetCassetteId(controlPlayer);
		// A human gets all three presets and takes ownership of the slot. A COM gets a random
		// character avoiding its teammates, the preset topknot and cassette 0, and leaves the slot
		// unowned.
		if(isPlayer)
		{
			playerInfo.setCharacter( characterIndex );
			playerInfo.setTopknot( topKnotId );
			playerInfo.setCassette( statusIndex );
			playerInfo.open( BattleDef.CONTROL_TYPE.PLAYER );

            if (_controlIndicies.isValidIndex(displayIndex))
            {
                _controlIndicies[displayIndex] = controlPlayer;
            }
        }
		else
		{
            characterIndex = getUnusedCharacterIndex(displayIndex);
            playerInfo.setCharacter(characterIndex);
            playerInfo.setTopknot(topKnotId);
            playerInfo.setCassette(0);
            playerInfo.open(BattleDef.CONTROL_TYPE.COM);
            characterIndex = INVALID_CHARACTER;

            if (_controlIndicies.isValidIndex(displayIndex))
            {
                _controlIndicies[displayIndex] = INVALID_CHARACTER;
            }
        }

        viewer.setJoinState(isPlayer);
        return characterIndex;
    }

    /// <summary>
    /// Returns default(CharacterParam) when the index is out of range. The preset getters then fall
    /// back to their builtin defaults only if that value equals the invalid ids.
    /// </summary>
    protected virtual CharacterParam getCharacterParams(int controlIndex)
	{
        var sceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
        if(!sceneManager.param.characterParams.isValidIndex( controlIndex ))
		{
			return default( CharacterParam );
        }

		return sceneManager.param.characterParams[controlIndex];
    }
    
    protected virtual bool isHostPlayer(int playerIndex)
    {
        return playerIndex == 0;
    }

    /// <summary>
    /// Unconfirmed slots are skipped when their info is not player-controlled. So only an
    /// unconfirmed player-controlled slot prevents the check from passing.
    /// </summary>
    protected virtual bool isAllPlayerFix()
    {
        for (int i = 0; i < getCharacterInfosLength(); i++)
        {
            AbstractGPCharacterSelectInfo playerInfo = getCharacterInfo(i);
            if( playerInfo == null ) continue;

            if (!playerInfo.isFix)
            {
                if(playerInfo.characterParam.controlType != BattleDef.CONTROL_TYPE.PLAYER)
                continue;

                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Handles held-direction repeat for one player. The first press acts at once, then repeats
    /// every inputInterval seconds while the direction is held.
    /// </summary>
    protected void updateCursorInput(int playerIndex, AbstractGPCharacterSelectInfo playerInfo)
    {
		if( playerInfo == null ) return;

        if( !_inputTimers.isValidIndex( playerIndex ) ) return;

        // 入力待ち時間更新
		_inputTimers[playerIndex] -= Time.deltaTime;
        
        // 選択内容を更新
		MoveDirection direction = UIUtility.getInputDirection(playerIndex);
        if (direction != MoveDirection.None)
        {
            // Example: with inputInterval 0.2 at 60 frames per second, a held direction moves
            // about every 12 frames.
            if (_inputTimers[playerIndex] <= 0)
            {
                playerInfo.updateContents(direction);
                if (_inputModule != null)
                {
                    // Without an input module the timer is not refilled, so a held direction
                    // applies on every frame.
                    _inputTimers[playerIndex] = _inputModule.inputInterval;
                }
			}
		}
		else
		{
			// Releasing the direction zeroes the timer, so the next press acts immediately.
			_inputTimers[playerIndex] = 0.0f;
        }
    }

    /// <summary>
    /// Shows viewers below the player count and hides the rest. A null viewer array (length -1)
    /// makes both loops do nothing.
    /// </summary>
    protected void setActivePanelBytMaxPlayerCount(int maxPlayerCount)
    {
		int viewerCount	 = getCharacterViewersLength();

		int i			 = 0;
        for (; i < maxPlayerCount && i < viewerCount; i++)
        {
			GPCharacterSelectViewer viewer = getCharacterViewer( i );
            if (viewer == null)
            {
                continue;
            }

            viewer.gameObject.SetActive(true);
        }

		// Continues from where the first loop stopped, so every viewer is either shown or hidden
		// exactly once.
		for(; i < viewerCount; ++i )
		{
			GPCharacterSelectViewer viewer	= getCharacterViewer( i );
			if( viewer == null ) continue;

			viewer.gameObject.SetActive( false );
		}
    }

    protected Image getEmblem(int displayIndex)
    {
        if(_emblems == null || !_emblems.isValidIndex( displayIndex ))
        {
            return null;
        }

        return _emblems[displayIndex];
    }

    protected int getUsedCharacterId(int displayIndex)
    {
        if (!_currentCharacterIds.isValidIndex(displayIndex))
        {
            return INVALID_CHARACTER;
        }
        return _currentCharacterIds[displayIndex];
    }

    protected int getUsedStatusIndex(int displayIndex)
    {
        if (!_currentStatusIds.isValidIndex(displayIndex))
        {
            return DEFAULT_CASSETTE_STATUS_ID;
        }
        return _currentStatusIds[displayIndex];
    }
    
    /// <summary>
    /// Tints the emblem with the team colour. Nothing happens when BattleDef.TEAM_COLORS has no
    /// entry for the team.
    /// </summary>
    protected virtual void setEmblemColor(int displayIndex, GPTeamParam.TEAM_TYPE team)
    {
		int teamColorIndex	= (int)team;

		if(!BattleDef.TEAM_COLORS.isValidIndex( teamColorIndex ))	return;

		Image emblem		= getEmblem(displayIndex);
		if(emblem == null)	return;

		Color32 emblemColor	= BattleDef.TEAM_COLORS[teamColorIndex];
		// Alpha 144 out of 255 gives about 56% opacity.
		emblemColor.a		= 144;
		emblem.color		= emblemColor;
	}
    #endregion // protected methods
}
