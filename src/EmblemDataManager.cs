/*
 * Holds the emblem catalogue, made of a built-in table and a DLC table, and resolves emblem IDs to
 * their table rows and sprites. init loads a common pack and the UI pack, reads both tables and
 * prepares them with initTable. It then releases the common pack but keeps the UI handle, because
 * every icon lookup later fetches its sprite through that handle. An EmblemID pairs a content
 * type, which picks the table slot, with a byte id searched inside that table. The count and list
 * methods share the isUsableEmblem filter so their results agree, and resetInternal frees the UI
 * handle and both tables.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// エンブレムデータ管理
/// </summary>
public class EmblemDataManager : SingletonBase<EmblemDataManager>
{
	/// <summary>
	/// The postfix constants are compile-time values, so this dictionary can use them even though
	/// they are declared further down. Every EMBLEM_TYPE value has an entry, and NORMAL maps to an
	/// empty postfix so the plain asset name is used.
	/// </summary>
	private static readonly Dictionary<int, string>	EMBLEM_TYPE_TO_POST_FIX	= new Dictionary<int, string>()
	{
		{ (int)EMBLEM_TYPE.NORMAL	, string.Empty },
		{ (int)EMBLEM_TYPE.GRAY		, ASSET_NAME_GRAY_POSTFIX },
		{ (int)EMBLEM_TYPE.OUTLINE	, ASSET_NAME_OUTLINE_POSTFIX }
	};

	/// <summary>
	/// Serves as the releaseId that makes a built-in emblem usable, and, narrowed to a byte, as the
	/// id inside EmblemID.INVALID_ID.
	/// </summary>
	public const int INVALID_EMBLEM_ID			= -1;
	public const int	DEFAULT_USABLE_EMBLEM_ID	= -1;

	/// <summary> キャラクター選択画面に表示する際のアルファ値 </summary>
	public const int				CHARACTER_SELECT_COLOR_ALPHA	= 144;
	/// <summary> エンブレムカラーの標準値上書き色 </summary>
	public static readonly Color32	OVERRIDE_EMBLEM_COLOR			= new Color32( 0xFF, 0xFF, 0xFF, CHARACTER_SELECT_COLOR_ALPHA );

	public const string EVENT_OVERRIDE_EMBLEM_COLOR_ENABLE			= "OverrideEmblemColorEnable";
	public const string EVENT_OVERRIDE_EMBLEM_COLOR_DISABLE			= "OverrideEmblemColorDisable";

	public enum EMBLEM_TYPE
	{
		NORMAL,
		GRAY,
		OUTLINE
	}

	private const string	ASSET_NAME_GRAY_POSTFIX			= "_G";
	private const string	ASSET_NAME_OUTLINE_POSTFIX		= "_outline";

	/// <summary>
	/// エンブレムIDを取得
	/// </summary>
	/// <param name="emblemInfo">対象のエンブレム情報</param>
	/// <returns></returns>
	public static EmblemID getEmblemId( GPBattleEmblemInfoDataTable.GPBattleEmblemInfoData emblemInfo )
	{
		// A null info maps to INVALID_ID rather than to a zeroed struct, so callers can detect it
		// by comparing against INVALID_ID.
		if ( emblemInfo == null )
		{
			return EmblemID.INVALID_ID;
		}

		// The id is narrowed to a byte, so only ids from 0 to 255 keep their value in the
		// EmblemID.
		return new EmblemID(){ contentType = emblemInfo.contentType,	emblemId = (byte)emblemInfo.id };
	}

	/// <summary>
	/// 組み込みエンブレムのエンブレムIDを取得
	/// </summary>
	/// <param name="emblemIndex">エンブレムIndex</param>
	/// <returns></returns>
	public static EmblemID getBuiltInEmblemId( int emblemIndex )
	{
		return new EmblemID(){ contentType = GPBattleEmblemInfoTypedef.CONTENT_TYPE.BUILTIN,	emblemId = (byte)emblemIndex };
	}


	public IEnumerator init()
	{
		ResourceManager	resMgr								= SingletonBaseWithGameObject< ResourceManager >.getInstance();
		IHandle			comResHdl							= resMgr.load("common_pack");
		// Stored in a field rather than a local: the UI pack stays loaded after init so
		// getEmblemIcon can pull sprites from it until resetInternal unloads it.
		_uiCommonHdl										= resMgr.load( "ui/common" );

		// Waits for both packs: reading the tables needs the common pack, and icon lookups need
		// the UI pack.
		while( !resMgr.isLoaded( comResHdl ) || !resMgr.isLoaded( _uiCommonHdl ) )
		{
			yield return null;
		}

		// getEmblemInfos indexes this array by the numeric value of a content type. The slot a
		// table sits in therefore decides which content type reaches it: slot 0 holds the built-in
		// table and slot 1 the DLC table.
		_gpEmblemInfos = new GPBattleEmblemInfoDataTable[ 2 ];
		_gpEmblemInfos[ 0 ]	= resMgr.cloneExcelData<GPBattleEmblemInfoDataTable>( comResHdl, "GPBattleEmblemInfoDataTable_builtin" );
		_gpEmblemInfos[ 1 ]	= resMgr.cloneExcelData<GPBattleEmblemInfoDataTable>( comResHdl, "GPBattleEmblemInfoDataTable_dlc" );

		for ( int i = 0; i < _gpEmblemInfos.Length; ++i )
		{
			GPBattleEmblemInfoDataTable emblemInfoDataTable	= _gpEmblemInfos[ i ];
			// A slot can be null. This loop and every other loop over the array skip null slots
			// instead of dereferencing them.
			if ( emblemInfoDataTable == null )
			{
				continue;
			}

			// Each table is prepared here with initTable and torn down in resetInternal with
			// destroyTable.
			emblemInfoDataTable.initTable();
		}

		// Only the common pack is released. The tables read from it remain referenced by
		// _gpEmblemInfos.
		resMgr.unload( comResHdl );
	}

	/// <summary>
	/// エンブレムの情報群を取得
	/// </summary>
	/// <param name="contentType">コンテンツタイプ</param>
	/// <returns></returns>
	public GPBattleEmblemInfoDataTable getEmblemInfos( GPBattleEmblemInfoTypedef.CONTENT_TYPE contentType )
	{
		int contentTypeIndex	= (int)contentType;
		// isValidIndex guards the array access below, so a content type whose value is outside the
		// two slots returns null instead of indexing past the array.
		if ( ( _gpEmblemInfos == null ) || ( !_gpEmblemInfos.isValidIndex( contentTypeIndex ) ) )
		{
			return null;
		}

		return _gpEmblemInfos[ contentTypeIndex ];
	}

	/// <summary>
	/// エンブレムの情報を取得
	/// </summary>
	/// <param name="emblemId">エンブレムID</param>
	/// <returns>エンブレム情報、または入手してない時はnull</returns>
	public GPBattleEmblemInfoDataTable.GPBattleEmblemInfoData getEmblemInfo( EmblemID emblemId )
	{
		if ( _gpEmblemInfos == null )
		{
			return null;
		}

		// The content type selects the table, and the byte id is searched only within that table.
		// An emblem is therefore identified by the pair, not by the id alone.
		GPBattleEmblemInfoDataTable	infoDataTable	= getEmblemInfos( emblemId.contentType );
		if ( infoDataTable == null )
		{
			return null;
		}

		GPBattleEmblemInfoDataTable.GPBattleEmblemInfoData	emblemInfo	= infoDataTable.findById( emblemId.emblemId );

		return emblemInfo;
	}

	/// <summary>
	/// ユーザーが利用できるエンブレムの情報群を取得
	/// </summary>
	/// <returns></returns>
	public GPBattleEmblemInfoDataTable.GPBattleEmblemInfoData[] getUsableEmblemInfos()
	{
		if ( _gpEmblemInfos == null )
		{
			return null;
		}

		// The array is sized by a separate pass that uses the same loops and the same filter. As a
		// result exactly usableEmblemCount slots get filled, provided isUsableEmblem gives the
		// same answers in both passes.
		int		usableEmblemCount	= getUsableEmblemCount();
		GPBattleEmblemInfoDataTable.GPBattleEmblemInfoData[] returnEmblemInfos	= new GPBattleEmblemInfoDataTable.GPBattleEmblemInfoData[ usableEmblemCount ];

		// Next free slot. Results keep table order, with built-in rows before DLC rows and each
		// table in row order.
		int	registEmblemCount		= 0;
		for ( int i = 0; i < _gpEmblemInfos.Length; ++i )
		{
			GPBattleEmblemInfoDataTable	emblemInfoDataTable	= _gpEmblemInfos[ i ];
			if ( emblemInfoDataTable == null )
			{
				continue;
			}

			for ( int j = 0; j < emblemInfoDataTable.gpBattleEmblemInfoDataCount; ++j )
			{
				GPBattleEmblemInfoDataTable.GPBattleEmblemInfoData	emblemInfo	= emblemInfoDataTable.getGPBattleEmblemInfoData( j );
				if ( !isUsableEmblem( emblemInfo ) )
				{
					continue;
				}

				returnEmblemInfos[ registEmblemCount ]	= emblemInfo;
				++registEmblemCount;
			}
		}

		return returnEmblemInfos;
	}

	/// <summary>
	/// ユーザーが利用可能なエンブレムの数を取得
	/// </summary>
	/// <returns></returns>
	public int getUsableEmblemCount()
	{
		if ( _gpEmblemInfos == null )
		{
			return 0;
		}

		int	usableEmblemCount	= 0;

		for ( int i = 0; i < _gpEmblemInfos.Length; ++i )
		{
			GPBattleEmblemInfoDataTable	emblemInfoDataTable	= _gpEmblemInfos[ i ];
			if ( emblemInfoDataTable == null )
			{
				continue;
			}

			for ( int j = 0; j < emblemInfoDataTable.gpBattleEmblemInfoDataCount; ++j )
			{
				GPBattleEmblemInfoDataTable.GPBattleEmblemInfoData	emblemInfo	= emblemInfoDataTable.getGPBattleEmblemInfoData( j );
				if ( !isUsableEmblem( emblemInfo ) )
				{
					continue;
				}

				usableEmblemCount++;
			}
		}

		return usableEmblemCount;
	}

	/// <summary>
	/// エンブレムの総数を取得
	/// </summary>
	/// <returns></returns>
	public int getTotalEmblemCount()
	{
		// Counts every row in every non-null table whether usable or not, unlike
		// getUsableEmblemCount.
		if ( _gpEmblemInfos == null )
		{
			return 0;
		}

		int	totalEmblemCount	= 0;

		for ( int i = 0; i < _gpEmblemInfos.Length; ++i )
		{
			GPBattleEmblemInfoDataTable	emblemInfoDataTable	= _gpEmblemInfos[ i ];
			if ( emblemInfoDataTable == null )
			{
				continue;
			}

			totalEmblemCount	+= emblemInfoDataTable.gpBattleEmblemInfoDataCount;
		}

		return totalEmblemCount;
	}

	/// <summary>
	/// ユーザーが使用できるエンブレムか
	/// </summary>
	/// <param name="emblemInfo">指定する入手情報</param>
	/// <returns></returns>
	public bool isUsableEmblem( GPBattleEmblemInfoDataTable.GPBattleEmblemInfoData emblemInfo )
	{
		if ( emblemInfo == null )
		{
			return false;
		}

		int			releaseId			= emblemInfo.releaseId;
		// Built-in emblems are usable only when releaseId equals INVALID_EMBLEM_ID: a releaseId of
		// -1 gives true and 3 gives false. DLC and any other content type always give false here.
		switch ( emblemInfo.contentType )
		{
			case GPBattleEmblemInfoTypedef.CONTENT_TYPE.BUILTIN:
				if ( releaseId == INVALID_EMBLEM_ID )
				{
					return true;
				}
				
				return false;
			case GPBattleEmblemInfoTypedef.CONTENT_TYPE.DLC:
				return false;
			default:
				return false;
		}
	}

	/// <summary>
	/// ユーザーが使用できるようにする
	/// </summary>
	/// <param name="emblemInfo">エンブレム情報</param>
	public void toUsableEmblem( GPBattleEmblemInfoDataTable.GPBattleEmblemInfoData emblemInfo )
	{
		if ( emblemInfo == null )
		{
			return;
		}

		int								releaseId	= emblemInfo.releaseId;
		GPBattleEmblemInfoTypedef.CONTENT_TYPE	contentType	= emblemInfo.contentType;
		switch ( contentType )
		{
			case GPBattleEmblemInfoTypedef.CONTENT_TYPE.BUILTIN:
				if ( releaseId == INVALID_EMBLEM_ID )
				{
					return;
				}

				return;
		}
	}

	/// <summary>
	/// エンブレムのアイコンを指定の設定で取得
	/// </summary>
	/// <param name="emblemId">エンブレムID</param>
	/// <param name="type">エンブレムの読み込みタイプ</param>
	/// <returns></returns>
	public Sprite getEmblemIcon( EmblemID emblemId, EMBLEM_TYPE type )
	{
		// Resolves the ID first. An unknown content type or an id with no matching row returns
		// null before any asset lookup.
		GPBattleEmblemInfoDataTable.GPBattleEmblemInfoData	emblemInfo	= getEmblemInfo( emblemId );
		if ( emblemInfo == null )
		{
			return null;
		}

		return getEmblemIcon( emblemInfo, type );
	}

	/// <summary>
	/// エンブレムのアイコンを指定の設定で取得
	/// </summary>
	/// <param name="emblemInfo">エンブレム情報</param>
	/// <param name="type">エンブレムの読み込みタイプ</param>
	/// <returns></returns>
	public Sprite getEmblemIcon( GPBattleEmblemInfoDataTable.GPBattleEmblemInfoData emblemInfo, EMBLEM_TYPE type )
	{
		if ( emblemInfo == null )
		{
			return null;
		}

		string			typePostFix		= string.Empty;
		// Appends the type's postfix to the base name: with an asset name X, GRAY gives X_G,
		// OUTLINE gives X_outline and NORMAL gives X. If a type were missing, TryGetValue would
		// set the postfix to null, and concatenating null leaves the name unchanged.
		EMBLEM_TYPE_TO_POST_FIX.TryGetValue( (int)type, out typePostFix );

		ResourceManager	resMgr	= SingletonBaseWithGameObject< ResourceManager >.getInstance();
		// Requires init to have set _uiCommonHdl with no reset since, because the sprite comes
		// from the UI pack, not the common pack.
		return resMgr.getAsset< Sprite >( _uiCommonHdl, emblemInfo.assetName + typePostFix );
	}

	protected override void resetInternal()
	{
		ResourceManager	resMgr	= SingletonBaseWithGameObject< ResourceManager >.getInstance();
		// The null checks let a reset run even if init never started or the resource manager is
		// unavailable.
		if ( ( resMgr != null ) && ( _uiCommonHdl != null ) )
		{
			resMgr.unload( _uiCommonHdl );
			_uiCommonHdl										= null;
		}

		if ( _gpEmblemInfos != null )
		{
			for ( int i = 0; i < _gpEmblemInfos.Length; ++i )
			{
				GPBattleEmblemInfoDataTable emblemInfoDataTable	= _gpEmblemInfos[ i ];
				if ( emblemInfoDataTable == null )
				{
					continue;
				}

				// Each table is torn down while the array still references it, before the array
				// itself is passed to destroy.
				emblemInfoDataTable.destroyTable();
			}
		}

		ResetUtility.destroy< GPBattleEmblemInfoDataTable >( ref _gpEmblemInfos );
	}

	/// <summary>
	/// Value-type key made of two fields; ==, Equals and GetHashCode all work on the same pair, so
	/// equal IDs behave alike in dictionaries and comparisons.
	/// </summary>
	public struct EmblemID
	{
		public GPBattleEmblemInfoTypedef.CONTENT_TYPE	contentType;
		public byte										emblemId;

		/// <summary>
		/// Built by create with content type MAX and id 255, because -1 narrowed to a byte with
		/// unchecked wraps to 255.
		/// </summary>
		public static readonly EmblemID INVALID_ID	= create();

		public static EmblemID create()
		{
			EmblemID emblemId = new EmblemID();
			emblemId.contentType	= GPBattleEmblemInfoTypedef.CONTENT_TYPE.MAX;
			emblemId.emblemId	= unchecked( (byte)EmblemDataManager.INVALID_EMBLEM_ID );

			return emblemId;
		}

		public static bool operator ==( EmblemID v1,  EmblemID v2)
		{
			return ( ( v1.contentType == v2.contentType ) && ( v1.emblemId == v2.emblemId ) );
		}

		public static bool operator !=( EmblemID v1, EmblemID v2)
		{
			return !( v1 == v2 );
		}

		/// <summary>
		/// A null info leaves the ID unchanged instead of setting it to INVALID_ID. Because
		/// EmblemID is a struct, calling set on a copy changes only that copy.
		/// </summary>
		public void set( GPBattleEmblemInfoDataTable.GPBattleEmblemInfoData emblemInfo )
		{
			if ( emblemInfo == null )
			{
				return;
			}

			contentType		= emblemInfo.contentType;
			emblemId		= (byte)emblemInfo.id;
		}

		public override bool Equals( object comp )
		{
			// The type check guarantees comp is a boxed EmblemID before the cast. Any other object
			// returns false instead of throwing.
			if( comp == null || this.GetType() != comp.GetType())
			{
				return false;
			}

			EmblemID emblemId = (EmblemID)comp;

			return this == emblemId;
		}

		public override int GetHashCode()
		{
			// Equal pairs produce equal hashes, as Equals requires. The id is shifted left by 2
			// before the XOR; for example, id 3 contributes 12 to the content type's hash.
			return( contentType.GetHashCode() ^ ( emblemId.GetHashCode() << 2 ) );
		}
	}

	/// <summary>
	/// Indexed by the numeric content type, and null until init creates it.
	/// </summary>
	private GPBattleEmblemInfoDataTable[]	_gpEmblemInfos;
	private	IHandle							_uiCommonHdl;
}
