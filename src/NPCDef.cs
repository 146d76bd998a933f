/*
 * Defines the weighting rules that turn game state into additive scores for NPC decisions. Each
 * evaluator derived from AbstractCalc reads one raw value from a map cell, a player, NPC memory or
 * a revenge cart. Any negative reading, such as INVALID_VAL, means the condition is absent.
 * AbstractCalc.calc then scales or substitutes that reading according to its CALC_TYPE and
 * coefficient. The four Coefficient structs hold arrays of these evaluators and sum their outputs
 * for one target, and NPCDesire adds those sums together on each update. DirTable separately keeps
 * a front, right, left and back direction list whose side slots can be shuffled.
 */
using System.Diagnostics;
using UnityEngine;

/// <summary>
/// NPC定義.
/// </summary>
public static class NPCDef
{
	/// <summary>
	/// 無効な値.
	/// </summary>
	private const float	INVALID_VAL	= -1.0f;

	/// <summary>
	/// プレイヤースキル毎の脅威度.
	/// </summary>
	private static readonly float[] PLAYER_SKILL_THREAT_LEVELS = new float[]{
		0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 1.0f,
		0.0f, 0.0f, 0.5f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f,
		0.0f,
	};

	/// <summary>
	/// マップにある値の計算タイプ.
	/// </summary>
	public enum MAP_VAL_TYPE
	{
		/// <summary> 砕けるブロック. </summary>
		BREAKABLE_BLOCK = 0,

		/// <summary> 砕けないブロック. </summary>
		UNBREAKABLE_BLOCK,

		/// <summary> 爆発スケジュール. </summary>
		EXPLOSION_SCHEDULE,

		/// <summary> 火. </summary>
		FIRE,

		/// <summary> ポジティブアイテム. </summary>
		ITEM_POSITIVE,

		/// <summary> ネガティブアイテム. </summary>
		ITEM_NEGATIVE,

		/// <summary> 壁係数. </summary>
		SHIELD_FACTOR,

		/// <summary> 他プレイヤー距離. </summary>
		PLAYER_DISTANCE,

		/// <summary> 他プレイヤー脅威度. </summary>
		PLAYER_THREAT_LEVEL,

		/// <summary> 高さ. </summary>
		HEIGHT,

		/// <summary> 脱出可能か. </summary>
		ESCAPABLE,

		/// <summary> 周囲に空きがある数. </summary>
		EMPTY_COUNT,

		/// <summary> このセルから壊せるブロックがある数. </summary>
		BREAKABLE_BLOCK_COUNT,

		/// <summary> 爆風予報. </summary>
		PRESSURE_PRESAGE,

		/// <summary> カートの存在する危険度. </summary>
		DANGER_RATE,

		/// <summary> 爆弾オブジェクト. </summary>
		BOMB,

		/// <summary> 爆弾の重み. </summary>
		BOMB_VAL,

		/// <summary> 獲得希望のあるポジティブアイテム割合. </summary>
		EFFECTABLE_POSITIVE_ITEM_RATE,

		/// <summary> スケジュールの落ちるブロック. </summary>
		SCHEDULE_FALL_BLOCK,
	}

	/// <summary>
	/// 計算タイプ.
	/// </summary>
	public enum CALC_TYPE
	{
		/// <summary>
		/// These values select the branch in AbstractCalc.calc that turns a raw reading into a
		/// score.
		/// </summary>
		NORMAL = 0,
		NORMAL_INV,
		SUBSTITUTE_WHEN_VALID,
		SUBSTITUTE_WHEN_INVALID,
	}

	/// <summary>
	/// プレイヤーのある値の計算タイプ.
	/// </summary>
	public enum PLAYER_VAL_TYPE
	{
		/// <summary> ボム所持数. </summary>
		BOMB_COUNT = 0,

		/// <summary> 速さ. </summary>
		SPEED,

		/// <summary> ボムけりが使用可能か. </summary>
		BOMB_KICKABLE,

		/// <summary> ボムパンチが使用可能か. </summary>
		BOMB_PUNCHABLE,

		/// <summary> ボムもちが使用可能か. </summary>
		BOMB_LIFTABLE,

		/// <summary> ボム投げが使用可能か. </summary>
		BOMB_THROWABLE,

		/// <summary> 必殺ボム所持数. </summary>
		SPECIAL_BOMB_COUNT,

		/// <summary> 必殺技を所持しているか. </summary>
		HAVE_SPECIAL_SKILL,

		/// <summary> 必殺技を所持していて溜まり状態か. </summary>
		HAVE_CHARGEABLE_SPECIAL_SKILL,

		/// <summary> 必殺技の溜まり具合. </summary>
		SPECIAL_SKILL_CHARGE_RATE,
	}

	/// <summary>
	/// The members are used as bit positions, because RecieveMessageParam tests (int)messageType
	/// against its Bit32 mask. The member order therefore decides which bit each message uses, and
	/// reordering the members changes what every configured mask accepts.
	/// </summary>
	public enum MESSAGE_TYPE
	{
		/// <summary> センター並び. </summary>
		ON_CENTER = 0,

		/// <summary> アイテム位置到達時点. 取得可能なアイテムのみ. </summary>
		ON_ITEM_GET_POSITIVE,

		/// <summary> アイテム位置到達時点. 取得可能なアイテムのみ. </summary>
		ON_ITEM_GET_NEGATIVE,

		/// <summary> ボム設置(通常), 設置できなかった時は何もしない. </summary>
		ON_BOMB_PUT,

		/// <summary> ボムキック, できなくてもする. </summary>
		ON_BOMB_KICK,

		/// <summary> ボムパンチ, できなくてもする. </summary>
		ON_BOMB_PUNCH,

		/// <summary> ボムもち, できなくてもする. </summary>
		ON_BOMB_LIFT,

		/// <summary> ボム投げ, できなくてもする. </summary>
		ON_BOMB_THROW,

		/// <summary> ボム設置(特殊), できなくてもする. </summary>
		ON_BOMB_PUT_SPECIAL,
	}

	/// <summary>
	/// リベンジカートのある値の計算タイプ.
	/// </summary>
	public enum REVENGE_CART_VAL_TYPE
	{
		/// <summary> 投げのできるボムが存在するか. </summary>
		BOMB_THROWABLE = 0,
	}

	public enum COMPARISON_TYPE
	{
		/// <summary> 未満. </summary>
		LESS = 0,

		/// <summary> 以下. </summary>
		LESS_EQUAL,

		/// <summary> 等しい. </summary>
		EQUAL,

		/// <summary> 等しくない. </summary>
		NOT_EQUAL,

		/// <summary> より大きい. </summary>
		GREATER,

		/// <summary> 以上. </summary>
		GREATER_EQUAL,
	}

	/// <summary>
	/// マップ値の計算抽象クラス.
	/// </summary>
	public abstract class AbstractCalc
	{
		/// <summary>
		/// 計算係数.
		/// </summary>
		private float _coefficient = 0.0f;

		/// <summary>
		/// 計算タイプ.
		/// </summary>
		private CALC_TYPE _calcType = CALC_TYPE.NORMAL;

		/// <summary>
		/// The coefficient and calc type are set only here and stay fixed afterwards, so each
		/// evaluator instance stands for one weighting rule.
		/// </summary>
		protected AbstractCalc( float coefficient, CALC_TYPE calcType )
		{
			_coefficient	= coefficient;
			_calcType		= calcType;
		}

		/// <summary>
		/// 計算.
		/// </summary>
		protected float calc( float val )
		{
			// Any negative input counts as invalid, not only INVALID_VAL. With coefficient 2 and
			// val 0.25, NORMAL gives 0.5, NORMAL_INV gives 1.5, SUBSTITUTE_WHEN_VALID gives 2 and
			// SUBSTITUTE_WHEN_INVALID gives 0. With val -1 the same four give 0, 0, 0 and 2.
			switch( _calcType ){
			case CALC_TYPE.NORMAL:				return ( ( val < 0.0f )? 0.0f : val * _coefficient );
			case CALC_TYPE.NORMAL_INV:			return ( ( val < 0.0f )? 0.0f : ( 1.0f - val ) * _coefficient );
			// This is the only branch that turns an invalid reading into a non-zero score, so it
			// is how an evaluator rewards the absence of a condition.
			case CALC_TYPE.SUBSTITUTE_WHEN_INVALID:	return ( ( val < 0.0f )? _coefficient : 0.0f );
			case CALC_TYPE.SUBSTITUTE_WHEN_VALID:	return ( ( val < 0.0f )? 0.0f : _coefficient );
			}

			// 想定外.
			return 0.0f;
		}
	}

	/// <summary>
	/// マップ値の計算用抽象クラス.
	/// </summary>
	public abstract class AbstractCalcMapVal : AbstractCalc
	{

		/// <summary>
		/// 値を返す.
		/// </summary>
		protected abstract float getVal( NPC npc, NPC.AbstractMapInfo mapInfo, InfluenceMap.Node node );

		protected AbstractCalcMapVal( float coefficient, CALC_TYPE calcType ) : base( coefficient, calcType )
		{
		}

		/// <summary>
		/// 計算.
		/// </summary>
		public float calc( NPC npc, NPC.AbstractMapInfo mapInfo, InfluenceMap.Node node )
		{
			// The subclass supplies the raw reading through getVal, and the base calc turns it
			// into the weighted score. Callers only use this public overload.
			return calc( getVal( npc, mapInfo, node ) );
		}
	}

	/// <summary>
	/// マップの値計算用クラス.
	/// </summary>
	[DebuggerDisplay( "{_mapValType} ({_calcType}) : {_coefficient}" )]
	public class CalcMapVal : AbstractCalcMapVal
	{
		private MAP_VAL_TYPE _mapValType = MAP_VAL_TYPE.BREAKABLE_BLOCK;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public CalcMapVal( MAP_VAL_TYPE mapValType, float coefficient, CALC_TYPE calcType ) : base( coefficient, calcType )
		{
			_mapValType = mapValType;
		}

		/// <summary>
		/// 値を返す.
		/// </summary>
		protected override float getVal( NPC npc, NPC.AbstractMapInfo mapInfo, InfluenceMap.Node node )
		{
			// A node without a map element yields INVALID_VAL for every value type, so the
			// evaluator contributes 0 unless its type is SUBSTITUTE_WHEN_INVALID. node itself must
			// be non-null, and MapCoefficient.calc checks that before calling.
			Map.MapElement elem = node.elem;
			if( elem == null ) return INVALID_VAL;

			// Boolean conditions map to 1 or INVALID_VAL, so under NORMAL they score either the
			// full coefficient or nothing. The other cases pass a magnitude precomputed in mapInfo
			// or the node straight through.
			switch( _mapValType ){
			case MAP_VAL_TYPE.BREAKABLE_BLOCK:			return mapInfo.breakableBlockDistanceInv;
			case MAP_VAL_TYPE.UNBREAKABLE_BLOCK:			return ( ( elem.isExistBlock && ! elem.block.breakable )? 1.0f : INVALID_VAL );
			// Only cells that isExplosionSchedule marks as pending report a value. That value is
			// the bomb weight from getBombVal, not a flag.
			case MAP_VAL_TYPE.EXPLOSION_SCHEDULE:		return ( ( isExplosionSchedule( npc, node ) )? getBombVal( npc, node.bomb ) : INVALID_VAL );
			case MAP_VAL_TYPE.FIRE:				return ( ( elem.isExplosion )? 1.0f : INVALID_VAL );
			case MAP_VAL_TYPE.ITEM_POSITIVE:			return mapInfo.positiveItemDistanceInv;
			case MAP_VAL_TYPE.ITEM_NEGATIVE:			return mapInfo.negativeItemDistanceInv;
			case MAP_VAL_TYPE.SHIELD_FACTOR:			return node.shieldFactor;
			case MAP_VAL_TYPE.PLAYER_DISTANCE:			return mapInfo.otherPlayerDistanceInv;
			case MAP_VAL_TYPE.PLAYER_THREAT_LEVEL:			return getPlayerThreatLevel( npc, mapInfo );
			case MAP_VAL_TYPE.HEIGHT:					return node.height;
			case MAP_VAL_TYPE.ESCAPABLE:				return ( ( mapInfo.escapable )? 1.0f : INVALID_VAL );
			// An emptyCount of 0 is reported as invalid instead of passing emptyCountInv through.
			case MAP_VAL_TYPE.EMPTY_COUNT:				return ( ( mapInfo.emptyCount > 0 )? mapInfo.emptyCountInv : INVALID_VAL );
			// A reading of zero or below becomes INVALID_VAL, so only a positive value reaches the
			// scaling step.
			case MAP_VAL_TYPE.BREAKABLE_BLOCK_COUNT:		return ( ( mapInfo.breakableBlockCountInFirepowerInv > 0.0f )? mapInfo.breakableBlockCountInFirepowerInv : INVALID_VAL );
			case MAP_VAL_TYPE.PRESSURE_PRESAGE:			return ( ( node.pressurePresage )? 1.0f : INVALID_VAL );
			case MAP_VAL_TYPE.DANGER_RATE:				return ( ( mapInfo.dangerRate > 0.0f )? mapInfo.dangerRate : INVALID_VAL );
			// This case checks elem.bomb, whereas BOMB_VAL and EXPLOSION_SCHEDULE read node.bomb
			// from the influence-map node.
			case MAP_VAL_TYPE.BOMB:					return ( ( elem.bomb != null )? 1.0f : INVALID_VAL );
			case MAP_VAL_TYPE.BOMB_VAL:				return ( ( node.bomb != null )? node.bombValInv : INVALID_VAL );
			// The value comes from the nearest positive item recorded in mapInfo, not from an item
			// on this cell.
			case MAP_VAL_TYPE.EFFECTABLE_POSITIVE_ITEM_RATE:	return getItemEffectableRate( npc, mapInfo.nearestPositiveItem );
			case MAP_VAL_TYPE.SCHEDULE_FALL_BLOCK:		return ( ( elem.isScheduledFallBlock )? 1.0f : INVALID_VAL );
			}

			// 想定外.
			return INVALID_VAL;
		}

		/// <summary>
		/// 爆発する予定のセルか.
		/// </summary>
		private bool isExplosionSchedule( NPC npc, InfluenceMap.Node node )
		{
			// A missing node or a node without a bomb is never scheduled.
			if( node == null || node.bomb == null ) return false;

			float bombVal	= node.bombVal;
			int bombPower	= node.bomb.firepower;

			// waveProb stays 0 unless the bomb belongs to another player and the NPC has an AI. In
			// that case it takes the AI's prudence rate, so a more prudent NPC treats more cells
			// near other players' bombs as scheduled.
			float waveProb = 0.0f;
			if( npc != null && npc.player != null ){
				if( npc.player.playerIndex != node.bomb.ownerId ){
					if( npc.ai != null ){
						waveProb = npc.ai.prudenceRate.val;
					}
				}
			}
			// Example: firepower 3, prudence 0.5 and bombVal 1.0 give -1.5 + 1.0 = -0.5, so the
			// cell counts as scheduled. For the NPC's own bomb, newVal is simply bombVal.
			float newVal	= ( - bombPower * waveProb ) + bombVal;

			// Only a strictly negative result counts, so exactly 0 is not scheduled.
			return ( newVal < 0.0f );
		}

		/// <summary>
		/// ボムの重み.
		/// </summary>
		private float getBombVal( NPC npc, Bomb bomb ){
			if( bomb == null ) return INVALID_VAL;

			// Another player's bomb gets 0.3 added and the NPC's own bomb gets nothing. With no
			// npc or no player, the bomb is treated as another player's.
			float addWeight	= 0.3f;
			if( npc != null && npc.player != null ){
				if( bomb.ownerId == npc.player.playerIndex ){
					addWeight	= 0.0f;
				}
			}
			// Example: bomb.time 1.5 with putExplosionTime 3 gives 0.5, or 0.8 for another
			// player's bomb. The result is not clamped.
			return ( bomb.time / SingletonBase<DefineManager>.getInstance().bombDef.putExplosionTime ) + addWeight;
		}

		/// <summary>
		/// プレイヤーの脅威度.
		/// </summary>
		private float getPlayerThreatLevel( NPC npc, NPC.AbstractMapInfo mapInfo )
		{
			float threatLevel = 0.0f;
			// The loop scans player indices 0 through 7 and counts only those flagged in
			// nearestOtherPlayerBits. Players that are absent or have isInit or isDead set are
			// skipped.
			for( int i = 0; i < 8; i++ ){
				if( ! mapInfo.nearestOtherPlayerBits.isUp( i ) ) continue;
				Player player = npc.playerCtrl.getPlayer( i );
				if( player == null || player.isInit || player.isDead ) continue;

				Player.IStatus status = player.status;
				// The normal skill counts at its full table value. The special skill also receives
				// its cool time, so its threat is scaled by how ready it is.
				threatLevel += getPlayerSkillThreatLevel( status.normalSkillInfo );
				threatLevel += getPlayerSkillThreatLevel( status.specialSkillInfo, status.specialSkillCoolTime );
			}

			// A total of 0 means no flagged player has a threatening skill, and it becomes
			// INVALID_VAL rather than a zero reading.
			return ( ( 0.0f < threatLevel )? threatLevel : INVALID_VAL );
		}

		/// <summary>
		/// プレイヤースキルの脅威度.
		/// </summary>
		private float getPlayerSkillThreatLevel( Player.ISKillInfo skillInfo, Player.ICoolTime coolTime = null )
		{
			if( skillInfo == null ) return 0.0f;

			// The skill type's integer value indexes PLAYER_SKILL_THREAT_LEVELS. A null skill, or
			// an index outside the table, contributes 0.
			int skillIdx = (int)skillInfo.skillType;
			if( ! PLAYER_SKILL_THREAT_LEVELS.isValidIndex( skillIdx ) ) return 0.0f;

			float threatLevel = PLAYER_SKILL_THREAT_LEVELS[skillIdx];
			if( coolTime != null ){
				// canUseRate is 1 minus the remaining share of the cool time, and safeDivide is
				// given 0 as its fallback. Example: remaining 2 of cool time 4 gives 0.5, so a
				// table value of 1.0 becomes 0.5.
				float coolTimeRate		= MathUtility.safeDivide( coolTime.remainingTime, coolTime.coolTime, 0.0f );
				float canUseRate		= 1.0f - coolTimeRate;
				threatLevel			*= canUseRate;
			}

			return threatLevel;
		}

		/// <summary>
		/// アイテムを有効に使用できる確率.
		/// </summary>
		private float getItemEffectableRate( NPC npc, Item item )
		{
			// The result is 1 when the NPC wants to acquire this item's type and INVALID_VAL
			// otherwise. A missing NPC or item is also invalid.
			if( npc == null || item == null ) return INVALID_VAL;

			ItemTypedef.TYPE itemType = item.type;
			return ( ( npc.isWantAcquireItem( itemType ) )? 1.0f : INVALID_VAL );
		}
	}

	/// <summary>
	/// プレイヤー距離（自分ともしかしたらチームには行かない）の値計算用クラス.
	/// </summary>
	public class CalcMapValPlayerDistanceExclude : AbstractCalcMapVal
	{
		/// <summary>
		/// 除外するプレイヤーのインデックス.
		/// </summary>
		private int _excludePlayerIndex = -1;

		/// <summary>
		/// チームも含むか.
		/// </summary>
		private bool _isIncludeTeamMember = false;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public CalcMapValPlayerDistanceExclude( int excludePlayerIndex, bool isIncludeTeamMember, float coefficient, CALC_TYPE calcType ) : base( coefficient, calcType )
		{
			// An exclude index of -1 matches no loop index, so no player is excluded by index.
			// When _isIncludeTeamMember is false, every player in the NPC's teamMemberPlayerBits
			// is skipped as well.
			_excludePlayerIndex		= excludePlayerIndex;
			_isIncludeTeamMember	= isIncludeTeamMember;
		}

		/// <summary>
		/// 値を返す.
		/// </summary>
		protected override float getVal( NPC npc, NPC.AbstractMapInfo mapInfo, InfluenceMap.Node node )
		{
			Map.MapElement elem = node.elem;
			if( elem == null ) return INVALID_VAL;
			// This tests presence on this cell only. It returns 1 as soon as any player index from
			// 0 to 7 that is not excluded exists on the element, and INVALID_VAL otherwise.
			for( int i = 0; i < 8; i++ ){
				if( i == _excludePlayerIndex ) continue;
				// npc is dereferenced here only when team members are excluded.
				if( ! _isIncludeTeamMember && npc.teamMemberPlayerBits.isUp( i ) ) continue;
				if( ! elem.isExist( i ) ) continue;

				return 1.0f;
			}

			return INVALID_VAL;
		}
	}

	/// <summary>
	/// Npc RevengeCart値を計算するクラス.
	/// </summary>
	public abstract class AbstractCalcRevengeCartVal : AbstractCalc 
	{
		/// <summary>
		/// 値を返す.
		/// </summary>
		protected abstract float getVal( RevengeCart revengeCart );

		protected AbstractCalcRevengeCartVal( float coefficient, CALC_TYPE calcType ) : base( coefficient, calcType )
		{
		}

		/// <summary>
		/// 計算.
		/// </summary>
		public float calc( RevengeCart revengeCart )
		{
			// getVal reads the cart and the base calc weights that reading.
			return calc( getVal( revengeCart ) );
		}
	}

	/// <summary>
	/// Npc RevengeCartのStatusの値を計算するクラス.
	/// </summary>
	public class CalcRevengeCartStatusVal : AbstractCalcRevengeCartVal
	{
		/// <summary>
		/// 必要なリベンジカートの値計算タイプ.
		/// </summary>
		private REVENGE_CART_VAL_TYPE _revengeCartValType = REVENGE_CART_VAL_TYPE.BOMB_THROWABLE;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public CalcRevengeCartStatusVal( REVENGE_CART_VAL_TYPE revengeCartValType, float coefficient, CALC_TYPE calcType ) : base( coefficient, calcType )
		{
			_revengeCartValType = revengeCartValType;
		}

		/// <summary>
		/// 値を返す.
		/// </summary>
		protected override float getVal( RevengeCart revengeCart )
		{
			switch( _revengeCartValType ){
			// The BOMB_THROWABLE reading is revengeCart.isReloaded, giving 1 or INVALID_VAL.
			// revengeCart must be non-null, and RevengeCartStatusCoefficient.calc filters out null
			// before calling.
			case REVENGE_CART_VAL_TYPE.BOMB_THROWABLE:	return ( ( revengeCart.isReloaded )? 1.0f : INVALID_VAL );
			}

			// 想定外.
			return INVALID_VAL;
		}
	}
	/// <summary>
	/// プレイヤーのある値計算用クラス.
	/// </summary>
	[DebuggerDisplay( "{_playerValType} ({_calcType}) : {_coefficient}" )]
	public class CalcPlayerVal : AbstractCalc
	{
		private PLAYER_VAL_TYPE _playerValType = PLAYER_VAL_TYPE.BOMB_COUNT;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public CalcPlayerVal( PLAYER_VAL_TYPE playerValType, float coefficient, CALC_TYPE calcType ) : base( coefficient, calcType )
		{
			_playerValType = playerValType;
		}

		/// <summary>
		/// 計算.
		/// </summary>
		public float calc( Player player )
		{
			// player must be non-null, and PlayerStatusCoefficient.calc filters out null before
			// calling.
			return calc( getVal( player ) );
		}

		/// <summary>
		/// 値を返す.
		/// </summary>
		private float getVal( Player player )
		{
			PlayerDefData playerDef = SingletonBase< DefineManager >.getInstance().playerDef;
			Player.IStatus status = player.status;
			switch( _playerValType ){
			// Example: bombMax 4 and bombCount 1 give 0.75, and the value falls to 0 as bombCount
			// reaches bombMax.
			case PLAYER_VAL_TYPE.BOMB_COUNT:			return (float)(status.bombMax - status.bombCount) / (float)status.bombMax;
			// This is speed relative to the defined base speed, so 1.0 means base speed and
			// NORMAL_INV would turn it into 0.
			case PLAYER_VAL_TYPE.SPEED:				return status.speed / playerDef.baseSpeed;
			case PLAYER_VAL_TYPE.BOMB_KICKABLE:			return ( ( status.kickable )? 1.0f : INVALID_VAL );
			case PLAYER_VAL_TYPE.BOMB_PUNCHABLE:		return ( ( status.punchable )? 1.0f : INVALID_VAL );
			case PLAYER_VAL_TYPE.BOMB_LIFTABLE:			return ( ( status.liftable )? 1.0f : INVALID_VAL );
			// This flag is read from player.isLift rather than from a status field.
			case PLAYER_VAL_TYPE.BOMB_THROWABLE:		return ( ( player.isLift )? 1.0f : INVALID_VAL );
			// The divisor is the shared maxSpecialBombMax from the player definition, not a
			// per-player maximum. Example: a maximum of 3 and a count of 1 give about 0.667.
			case PLAYER_VAL_TYPE.SPECIAL_BOMB_COUNT:		return (float)(playerDef.maxSpecialBombMax - status.specialBombCount) / (float)playerDef.maxSpecialBombMax;
			case PLAYER_VAL_TYPE.HAVE_SPECIAL_SKILL:		return ( ( status.haveSpecialSkill )? 1.0f : INVALID_VAL );
			case PLAYER_VAL_TYPE.HAVE_CHARGEABLE_SPECIAL_SKILL:	return ( ( status.haveSpecialSkill && status.specialSkillInfo.chargeable )? 1.0f : INVALID_VAL );
			// The charge rate is reported only for a special skill that exists and is chargeable.
			// Otherwise the reading is INVALID_VAL, which NORMAL scores as 0.
			case PLAYER_VAL_TYPE.SPECIAL_SKILL_CHARGE_RATE:	return ( ( status.haveSpecialSkill && status.specialSkillInfo.chargeable )? status.specialSkillInfo.chargeRate : INVALID_VAL );
			}

			// 想定外.
			return INVALID_VAL;
		}
	}

	/// <summary>
	/// Npc値を計算するクラス.
	/// </summary>
	public abstract class AbstractCalcNpcVal : AbstractCalc 
	{
		/// <summary>
		/// 値を返す.
		/// </summary>
		protected abstract float getVal( NPC npc );

		protected AbstractCalcNpcVal( float coefficient, CALC_TYPE calcType ) : base( coefficient, calcType )
		{
		}

		/// <summary>
		/// 計算.
		/// </summary>
		public float calc( NPC npc  )
		{
			return calc( getVal( npc ) );
		}
	}

	/// <summary>
	/// 入力履歴に基づいた 値を計算するクラス.
	/// </summary>
	[DebuggerDisplay( "act : {_actCmd} mov : {_movCmd} ({_calcType}) : {_coefficient}" )]
	public class CalcNpcMemoryVal : AbstractCalcNpcVal 
	{
		/// <summary>
		/// 行動コマンド.
		/// </summary>
		private Player.ACT_CMD _actCmd = Player.ACT_CMD.NONE;

		/// <summary>
		/// 移動コマンド.
		/// </summary>
		private Player.MOV_CMD _movCmd = Player.MOV_CMD.NONE;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public CalcNpcMemoryVal( Player.ACT_CMD actCmd, Player.MOV_CMD movCmd, float coefficient, CALC_TYPE calcType ) : base( coefficient, calcType )
		{
			_actCmd = actCmd;
			_movCmd = movCmd;
		}

		/// <summary>
		/// 値を返す.
		/// </summary>
		protected override float getVal( NPC npc )
		{
			if( npc == null ) 	return INVALID_VAL;
			NPCMemory memory = npc.memory;
			if( memory == null )	return INVALID_VAL;

			// The reading matches only when both the action and the move command of the newest
			// memory entry (getCmd(0)) equal the configured pair. A missing NPC or memory gives
			// INVALID_VAL.
			Player.Cmd cmd = memory.getCmd( 0 );
			if( cmd.actCmd == _actCmd && cmd.movCmd == _movCmd ){
				return 1.0f;
			}

			return INVALID_VAL;
		}
	}

	/// <summary>
	/// マップ値を計算するクラスをまとめた構造体.
	/// </summary>
	public struct MapCoefficient
	{
		/// <summary>
		/// マップの値を計算するクラス群.
		/// </summary>
		private AbstractCalcMapVal[] _calcMapVals;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public MapCoefficient( AbstractCalcMapVal[] calcMapVals )
		{
			_calcMapVals = calcMapVals;
		}

		/// <summary>
		/// 評価値の係数を返す.
		/// </summary>
		public float calc( NPC npc, NPC.AbstractMapInfo mapInfo, InfluenceMap.Node node )
		{
			// Every evaluator's weighted score for this cell is summed, and null entries are
			// skipped. A default-constructed struct has a null array and scores 0, as does a null
			// node.
			if( node == null || _calcMapVals == null ) return 0.0f;
			float coefficient = 0.0f;
			for( int i = 0; i < _calcMapVals.Length; i++ ){
				AbstractCalcMapVal calcMapVal = _calcMapVals[i];
				if( calcMapVal == null ) continue;
				coefficient += calcMapVal.calc( npc, mapInfo, node );
			}

			return coefficient;
		}
	}

	/// <summary>
	/// プレイヤーのある値を計算するクラスをまとめた構造体.
	/// </summary>
	public struct PlayerStatusCoefficient
	{
		/// <summary>
		/// プレイヤーの値を計算するクラス群.
		/// </summary>
		private CalcPlayerVal[] _calcPlayerVals;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public PlayerStatusCoefficient( CalcPlayerVal[] calcPlayerVals )
		{
			_calcPlayerVals = calcPlayerVals;
		}

		/// <summary>
		/// 評価値の係数を返す.
		/// </summary>
		public float calc( Player player )
		{
			// Player evaluators are summed the same way, and a null player or a null array yields
			// 0.
			if( player == null || _calcPlayerVals == null ) return 0.0f;
			float coefficient = 0.0f;
			for( int i = 0; i < _calcPlayerVals.Length; i++ ){
				CalcPlayerVal calcPlayerVal = _calcPlayerVals[i];
				if( calcPlayerVal == null ) continue;
				coefficient += calcPlayerVal.calc( player );
			}

			return coefficient;
		}
	}

	/// <summary>
	/// Npc値を計算するクラスをまとめた構造体.
	/// </summary>
	public struct NpcStatusCoefficient
	{
		/// <summary>
		/// Npcの値を計算するクラス群.
		/// </summary>
		private AbstractCalcNpcVal[] _calcNpcVals;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public NpcStatusCoefficient( AbstractCalcNpcVal[] calcNpcVal )
		{
			_calcNpcVals = calcNpcVal;
		}

		/// <summary>
		/// Npc評価値の係数を返す.
		/// </summary>
		public float calc( NPC npc )
		{
			// NPC evaluators are summed, skipping null entries, and a null NPC or a null array
			// yields 0.
			if( npc == null || _calcNpcVals == null ) return 0.0f;
			float coefficient = 0.0f;
			for( int i = 0; i < _calcNpcVals.Length; i++ ){
				AbstractCalcNpcVal calcNpcVal = _calcNpcVals[i];
				if( calcNpcVal == null ) continue;
				coefficient += calcNpcVal.calc( npc );
			}

			return coefficient;
		}
	}

	/// <summary>
	/// Npc RevengeCart値を計算するクラスをまとめた構造体.
	/// </summary>
	public struct RevengeCartStatusCoefficient
	{
		/// <summary>
		/// 評価値を計算するクラス群.
		/// </summary>
		private AbstractCalcRevengeCartVal[] _calcRevengeCartVals;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public RevengeCartStatusCoefficient( AbstractCalcRevengeCartVal[] calcRevengeCartVal )
		{
			_calcRevengeCartVals = calcRevengeCartVal;
		}

		/// <summary>
		/// Npc評価値の係数を返す.
		/// </summary>
		public float calc( RevengeCart revengeCart )
		{
			// Cart evaluators are summed, and a null cart yields 0, so every getVal behind this
			// call can dereference its cart.
			if( revengeCart == null || _calcRevengeCartVals == null ) return 0.0f;
			float coefficient = 0.0f;
			for( int i = 0; i < _calcRevengeCartVals.Length; i++ ){
				AbstractCalcRevengeCartVal calcRevengeCartVals = _calcRevengeCartVals[i];
				if( calcRevengeCartVals == null) continue;
				coefficient += calcRevengeCartVals.calc( revengeCart );
			}

			return coefficient;
		}
	}

	/// <summary>
	/// Holds four directions relative to a facing. After update, slot 0 holds the front, and the
	/// other three slots hold right, left and back at the indices chosen by shuffleArrayIdx.
	/// </summary>
	public class DirTable
	{
		/// <summary> 前右左後. </summary>
		private MapDef.DIR[] _dirs = new MapDef.DIR[4]{ MapDef.DIR.AXIS_Z_PLUS, MapDef.DIR.AXIS_X_PLUS, MapDef.DIR.AXIS_Z_MINUS, MapDef.DIR.AXIS_X_MINUS };
		
		/// <summary> 右側のindex. </summary>
		private int _rightIdx = 1;
		
		/// <summary> 左側のindex. </summary>
		private int _leftIdx = 2;

		/// <summary> 後側のindex. </summary>
		private int _backIdx = 3;
		
		/// <summary> indexシャッフル用の配列. </summary>
		private static int[] _indices = new int[3]{ 1, 2, 3 };
		
		public DirTable(){}

		/// <summary>
		/// This returns the live array, so callers see the effect of later update calls.
		/// </summary>
		public MapDef.DIR[] dirs{
			get{ return _dirs; }
		}

		#region method
		/// <summary>
		/// 現在の状況に合わせて方向の配列を更新する.
		/// </summary>
		public void update( IntVector3 forwardVec )
		{
			// With the default indices, right goes to slot 1, its inverse to slot 2 and the
			// inverse of front to slot 3. If a shuffle set _rightIdx 3, _leftIdx 1 and _backIdx 2,
			// the array would become front, left, back, right.
			MapDef.DIR front = MapDef.getDir( forwardVec );
			MapDef.DIR right = MapDef.rotateRight( front, 1 );
			_dirs[0]	 = front;
			_dirs[_rightIdx] = right;
			_dirs[_leftIdx]	 = MapDef.getInv( right );
			_dirs[_backIdx]	 = MapDef.getInv( front );
		}

		/// <summary>
		/// 前以外の方向のインデックスをシャッフル.
		/// </summary>
		public void shuffleArrayIdx()
		{
			// _indices is static, so each shuffle starts from the permutation left by the previous
			// call on any DirTable. Swapping only within the array keeps its contents as 1, 2 and
			// 3 in some order, so slot 0 is never chosen.
			for( int i = 0; i < _indices.Length; i++ ){
				int tmp = _indices[i];
				int randVal = SingletonBase<RandomManager>.getInstance().range( 0, _indices.Length );
				_indices[i] = _indices[randVal];
				_indices[randVal] = tmp;
			}

			// The new indices affect _dirs only on the next update call, so dirs keeps its old
			// order until then.
			_rightIdx = _indices[0];
			_leftIdx  = _indices[1];
			_backIdx  = _indices[2];
		}
		#endregion
	}
}
