/*
 * Loads a fixed set of game tuning tables from one resource pack and keeps them in a single shared
 * instance for the rest of the game to read. The init coroutine requests the pack, yields until
 * the resource manager reports it loaded, reads each table out of it by sheet name, then releases
 * the pack handle. Read-only properties hand out the stored tables, and resetInternal tears each
 * one down again. Each table appears in four places: a field, a property, a load line in init and
 * a destroy line in resetInternal. All four must be kept in step when a table is added or removed.
 */
using System.Collections;

/// <summary>
/// Derives from SingletonBase, which supplies the shared instance; resetInternal below overrides
/// the base class's reset hook. Callers reach every table through that one instance.
/// </summary>
public class DefineManager : SingletonBase<DefineManager>
{
	public static class CommonDefines { public enum CharaDefId {} }
    /// <summary>
    /// Until init has passed its load loop, these fields hold their default values. Every property
    /// below then returns that default rather than data, so callers must wait for the coroutine to
    /// finish.
    /// </summary>
    private BattleDefData				_battleDef;
	private MultiBattleDefData			_multiBattleDef;
	private InetBattleDefData			_inetBattleDef;
	private GPInetReadyDefData			_gpInetReadyDef;
	private GPBattleDefData				_gpBattleDef;
	private GPDemoDefData				_gpDemoDef;
	private GPBattleResultDefData		_gpBattleResultDef;
	private PlayerDefData				_playerDef;
	private PlayerSkillAttractDefData	_playerSkillAttractDef;
	private PlayerSkillSpeedUpDefData	_playerSkillSpeedUpDef;
	private PlayerSkillShieldDefData	_playerSkillShieldDef;
	private PlayerSkillTemptationFieldDefData _playerSkillTemptationFieldDef;
	private PlayerSkillKillerDefData	_playerSkillKillerDef;
	private PlayerSkillWarpDefData		_playerSkillWarpDef;
	private PlayerSkillSwapWarpDefData	_playerSkillSwapWarpDef;
	private PlayerSkillContinuousBombDefData _playerSkillContBombDef;
	private PlayerSkillBombSlideMineDefData  _playerSkillBombSlideMineDef;
	private PlayerSkillGrantFireToleranceDefData _playerSkillGrantFireToleranceDef;
	private PlayerSkillSourceOfSickDefData _playerSkillSourceOfSickDef;
	private PlayerSkillBombExplosionShotDefData		_playerSkillBombExplosionShotDef;
	private PlayerSkillBombInvalidateShotDefData	_playerSkillBombInvalidateShotDef;
	private RevengeCartDefData			_revengeCartDef;
	private EscortTargetDefData			_escortTargetDef;
	private BombDefData					_bombDef;
	private GimmickDefData				_gimmickDef;
	private WorldResultDefData			_worldResultDef;
	private DebuffDefData				_debuffDef;

	/// <summary>
	/// The properties only return the stored reference; they neither load lazily nor check whether
	/// a reset has happened. Reading one after resetInternal gives whatever ResetUtility.destroy
	/// left in the field.
	/// </summary>
	public BattleDefData battleDef
	{
		get{ return _battleDef;	}
	}

	public MultiBattleDefData multiBattleDef
	{
		get{ return _multiBattleDef; }
	}

	public InetBattleDefData inetBattleDef
	{
		get{ return _inetBattleDef; }
	}

	public GPInetReadyDefData gpInetReadyDef
	{
		get{ return _gpInetReadyDef; }
	}

	public GPBattleDefData gpBattleDef
	{
		get{ return _gpBattleDef; }
	}

	public GPDemoDefData gpDemoDef
	{
		get{ return _gpDemoDef; }
	}

	public GPBattleResultDefData gpBattleResultDef
	{
		get{ return _gpBattleResultDef; }
	}

	public PlayerDefData playerDef
	{
		get{ return _playerDef; }
	}

	public PlayerSkillAttractDefData playerSkilAttractlDef
	{
		get{ return _playerSkillAttractDef; }
	}

	public PlayerSkillSpeedUpDefData playerSkillSpeedUpDef
	{
		get{ return _playerSkillSpeedUpDef; }
	}

	public PlayerSkillShieldDefData playerSkillShieldDef
	{
		get{ return _playerSkillShieldDef; }
	}

	public PlayerSkillTemptationFieldDefData playerSkillTemptationFieldDef
	{
		get{ return _playerSkillTemptationFieldDef; }
	}

	public PlayerSkillKillerDefData playerSkillKillerDef
	{
		get{ return _playerSkillKillerDef; }
	}

	public PlayerSkillWarpDefData playerSkillWarpDef
	{
		get{ return _playerSkillWarpDef; }
	}

	public PlayerSkillSwapWarpDefData playerSkillSwapWarpDef
	{
		get{ return _playerSkillSwapWarpDef; }
	}	

	public PlayerSkillContinuousBombDefData playerSkillContBombDef
	{
		get{ return _playerSkillContBombDef; }
	}

	public PlayerSkillBombSlideMineDefData playerSkillBombSlideMineDef
	{
		get{ return _playerSkillBombSlideMineDef; }
	}

	public PlayerSkillGrantFireToleranceDefData playerSkillGrantFireToleranceDef
	{
		get{ return _playerSkillGrantFireToleranceDef; }
	}

	public PlayerSkillSourceOfSickDefData playerSkillSourceOfSickDef
	{
		get{ return _playerSkillSourceOfSickDef; }
	}

	public PlayerSkillBombExplosionShotDefData playerSkillBombExplosionShotDefData
	{
		get{ return _playerSkillBombExplosionShotDef; }
	}

	public PlayerSkillBombInvalidateShotDefData playerSkillBombInvalidateShotDefData
	{
		get{ return _playerSkillBombInvalidateShotDef; }
	}

	public RevengeCartDefData revengeCartDef
	{
		get{ return _revengeCartDef; }
	}

	public EscortTargetDefData escortTargetDef
	{
		get{ return _escortTargetDef; }
	}

	public BombDefData bombDef
	{
		get{ return _bombDef; }
	}

	public GimmickDefData gimmickDef
	{
		get { return _gimmickDef; }
	}

	public WorldResultDefData worldResultDef
	{
		get { return _worldResultDef; }
	}

	public DebuffDefData debuffDef
	{
		get { return _debuffDef; }
	}

	/// <summary>
	/// Runs as a coroutine and must be iterated to completion before any table is available. The
	/// wait loop has no timeout, and the fields are assigned only after isLoaded returns true for
	/// the handle.
	/// </summary>
	public IEnumerator init()
    {
		ResourceManager	resMgr			= ResourceManager.getInstance();
		// One handle covers every table, and each sheet name passed below is looked up inside this
		// single pack.
		IHandle			resHdl			= resMgr.load("define/define_pack");
	
		// Checks once per resumption; yielding null hands control back to whoever drives the
		// enumerator, so loading can progress between checks.
		while( !resMgr.isLoaded( resHdl ) )
		{
			yield return null;
		}

		// Here each sheet name is identical to its target type name; for example, BattleDefData is
		// read from the sheet "BattleDefData". A new table follows the same pattern, with a field,
		// a property, a line here and a destroy line.
		_battleDef						= resMgr.cloneExcelData< BattleDefData >( resHdl, "BattleDefData" );
		_multiBattleDef					= resMgr.cloneExcelData< MultiBattleDefData >( resHdl, "MultiBattleDefData" );
		_inetBattleDef					= resMgr.cloneExcelData< InetBattleDefData >( resHdl, "InetBattleDefData" );
		_gpInetReadyDef					= resMgr.cloneExcelData< GPInetReadyDefData >( resHdl, "GPInetReadyDefData" );
		_gpBattleDef					= resMgr.cloneExcelData< GPBattleDefData >( resHdl, "GPBattleDefData" );
		_gpDemoDef						= resMgr.cloneExcelData< GPDemoDefData >( resHdl, "GPDemoDefData" );
		_gpBattleResultDef				= resMgr.cloneExcelData< GPBattleResultDefData >( resHdl, "GPBattleResultDefData" );
		_playerDef						= resMgr.cloneExcelData< PlayerDefData >( resHdl, "PlayerDefData" );
		_playerSkillAttractDef			= resMgr.cloneExcelData< PlayerSkillAttractDefData >( resHdl, "PlayerSkillAttractDefData" );
		_playerSkillSpeedUpDef			= resMgr.cloneExcelData< PlayerSkillSpeedUpDefData >( resHdl, "PlayerSkillSpeedUpDefData" );
		_playerSkillShieldDef			= resMgr.cloneExcelData< PlayerSkillShieldDefData >( resHdl, "PlayerSkillShieldDefData" );
		_playerSkillTemptationFieldDef	= resMgr.cloneExcelData< PlayerSkillTemptationFieldDefData >( resHdl, "PlayerSkillTemptationFieldDefData" );
		_playerSkillKillerDef			= resMgr.cloneExcelData< PlayerSkillKillerDefData >( resHdl, "PlayerSkillKillerDefData" );
		_playerSkillWarpDef				= resMgr.cloneExcelData< PlayerSkillWarpDefData >( resHdl, "PlayerSkillWarpDefData" );
		_playerSkillSwapWarpDef			= resMgr.cloneExcelData< PlayerSkillSwapWarpDefData >( resHdl, "PlayerSkillSwapWarpDefData" );

		_playerSkillContBombDef			= resMgr.cloneExcelData< PlayerSkillContinuousBombDefData >( resHdl, "PlayerSkillContinuousBombDefData" );
		_playerSkillBombSlideMineDef	= resMgr.cloneExcelData< PlayerSkillBombSlideMineDefData >( resHdl, "PlayerSkillBombSlideMineDefData" );

		_playerSkillGrantFireToleranceDef = resMgr.cloneExcelData< PlayerSkillGrantFireToleranceDefData >( resHdl, "PlayerSkillGrantFireToleranceDefData" );
		_playerSkillSourceOfSickDef		= resMgr.cloneExcelData< PlayerSkillSourceOfSickDefData >( resHdl, "PlayerSkillSourceOfSickDefData" );
		_playerSkillBombExplosionShotDef	= resMgr.cloneExcelData< PlayerSkillBombExplosionShotDefData >( resHdl, "PlayerSkillBombExplosionShotDefData" );
		_playerSkillBombInvalidateShotDef	= resMgr.cloneExcelData< PlayerSkillBombInvalidateShotDefData >( resHdl, "PlayerSkillBombInvalidateShotDefData" );
		_revengeCartDef					= resMgr.cloneExcelData< RevengeCartDefData >( resHdl, "RevengeCartDefData" );
		_escortTargetDef				= resMgr.cloneExcelData< EscortTargetDefData >( resHdl, "EscortTargetDefData" );
		_bombDef						= resMgr.cloneExcelData< BombDefData >( resHdl, "BombDefData" );
		_gimmickDef						= resMgr.cloneExcelData< GimmickDefData >( resHdl, "GimmickDefData" );
		_worldResultDef					= resMgr.cloneExcelData< WorldResultDefData >( resHdl, "WorldResultDefData" );
		_debuffDef						= resMgr.cloneExcelData< DebuffDefData >( resHdl, "DebuffDefData" );

		// Released only after every table has been read, because the reads go through this handle.
		// The fields keep their references once the handle is unloaded.
		resMgr.unload( resHdl );
	}

	/// <summary>
	/// Undoes init table by table, in the same order as the load lines. A table left out here stays
	/// referenced by its field after a reset.
	/// </summary>
	protected override void resetInternal()
	{
		// destroy receives the field by ref, so it can act on the field itself as well as on the
		// object it refers to.
		ResetUtility.destroy< BattleDefData >( ref _battleDef );
		ResetUtility.destroy< MultiBattleDefData >( ref _multiBattleDef );
		ResetUtility.destroy< InetBattleDefData >( ref _inetBattleDef );
		ResetUtility.destroy< GPInetReadyDefData >( ref _gpInetReadyDef );
		ResetUtility.destroy< GPBattleDefData >( ref _gpBattleDef );
		ResetUtility.destroy< GPDemoDefData >( ref _gpDemoDef );
		ResetUtility.destroy< GPBattleResultDefData >( ref _gpBattleResultDef );
		ResetUtility.destroy< PlayerDefData >( ref _playerDef );
		ResetUtility.destroy< PlayerSkillAttractDefData >( ref _playerSkillAttractDef );
		ResetUtility.destroy< PlayerSkillSpeedUpDefData >( ref _playerSkillSpeedUpDef );
		ResetUtility.destroy< PlayerSkillShieldDefData >( ref _playerSkillShieldDef );
		ResetUtility.destroy< PlayerSkillTemptationFieldDefData >( ref _playerSkillTemptationFieldDef );
		ResetUtility.destroy< PlayerSkillKillerDefData >( ref _playerSkillKillerDef );
		ResetUtility.destroy< PlayerSkillWarpDefData >( ref _playerSkillWarpDef );
		ResetUtility.destroy< PlayerSkillSwapWarpDefData >( ref _playerSkillSwapWarpDef );
		ResetUtility.destroy< PlayerSkillContinuousBombDefData >( ref _playerSkillContBombDef );
		ResetUtility.destroy< PlayerSkillBombSlideMineDefData	>( ref _playerSkillBombSlideMineDef );
		ResetUtility.destroy< PlayerSkillGrantFireToleranceDefData >( ref _playerSkillGrantFireToleranceDef );
		ResetUtility.destroy< PlayerSkillSourceOfSickDefData >( ref _playerSkillSourceOfSickDef );
		ResetUtility.destroy< PlayerSkillBombExplosionShotDefData >( ref _playerSkillBombExplosionShotDef );
		ResetUtility.destroy< PlayerSkillBombInvalidateShotDefData >( ref _playerSkillBombInvalidateShotDef );
		ResetUtility.destroy< RevengeCartDefData >( ref _revengeCartDef );
		ResetUtility.destroy< EscortTargetDefData >( ref _escortTargetDef );
		ResetUtility.destroy< BombDefData >( ref _bombDef );
		ResetUtility.destroy< GimmickDefData >( ref _gimmickDef );
		ResetUtility.destroy< WorldResultDefData >( ref _worldResultDef );
		ResetUtility.destroy< DebuffDefData >( ref _debuffDef );
	}

}
