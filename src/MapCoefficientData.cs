/*
 * Assets that describe map-position scoring terms and turn them into runtime calculator objects
 * for one NPC. MapCoefficientData holds a list of term assets. createMapCoefficient asks each term
 * to build its calculator and wraps the resulting array in a MapCoefficient. Each term copies its
 * serialized settings into a new object on every call, so the asset keeps no per-NPC state.
 */
using UnityEngine;

public abstract class AbstractCalcMapValData : ScriptableObject {
	public abstract NPCDef.AbstractCalcMapVal createCalcMapVal( NPC npc );
}

public class CalcMapValData : AbstractCalcMapValData {
	[SerializeField]
	private NPCDef.MAP_VAL_TYPE				_mapValType	= NPCDef.MAP_VAL_TYPE.EMPTY_COUNT;
	[SerializeField]
	private float							_coefficient;
	[SerializeField]
	private NPCDef.CALC_TYPE				_calcType;

	public override NPCDef.AbstractCalcMapVal createCalcMapVal( NPC npc ) {
		return new NPCDef.CalcMapVal( _mapValType, _coefficient, _calcType );
	}
}

public class CalcMapValPlayerDistanceExcludeData : AbstractCalcMapValData {
	[SerializeField]
	private float							_coefficient;
	[SerializeField]
	private NPCDef.CALC_TYPE				_calcType;
	[SerializeField]
	private bool							_isIncludeTeamMember;

	public override NPCDef.AbstractCalcMapVal createCalcMapVal( NPC npc ) {
		// A missing NPC, or an NPC without a player, gives -1 instead of an error, and that -1 is
		// passed on unchanged.
		int playerIndex = (npc != null && npc.player != null) ? npc.player.playerIndex : -1;
		return new NPCDef.CalcMapValPlayerDistanceExclude( playerIndex, _isIncludeTeamMember, _coefficient, _calcType );
	}
}

/// <summary>
/// マップ座標評価関数的なものをデータ化したもの
/// </summary>
public class MapCoefficientData : ScriptableObject {

	[SerializeField]
	private AbstractCalcMapValData[]		_calcMapValDatas;

	public NPCDef.MapCoefficient createMapCoefficient( NPC npc ) {
		return new NPCDef.MapCoefficient( createCalcMapVals( npc ) );
	}

	private NPCDef.AbstractCalcMapVal[] createCalcMapVals( NPC npc ) {
		if( _calcMapValDatas == null ) {
			return null;
		}
		// Null slots in the asset list stay null at the same index, so the output keeps the
		// configured length and order.
		NPCDef.AbstractCalcMapVal[]	out_val	= new NPCDef.AbstractCalcMapVal[_calcMapValDatas.Length];
		for( int i = 0 ; i < _calcMapValDatas.Length ; i++ ) {
			AbstractCalcMapValData	data	= _calcMapValDatas[i];
			if( data == null ) {
				continue;
			}
			out_val[i]	= data.createCalcMapVal( npc );
		}
		return out_val;
	}
}
