/*
 * Animator-parameter process that sets its named bool to the value given at construction; a null
 * Animator does nothing.
 */
using UnityEngine;

public class EnemyProcessSetAnimBool : AbstractEnemyProcessSetAnimParam {

	private bool _val;

	public EnemyProcessSetAnimBool( string paramName, bool val ) : base( paramName ) {
		_val = val;
	}

	protected override void setAnimParam( Animator anim, int animParamNameHash ) {
		if ( anim == null ) {
			return;
		}

		anim.SetBool( animParamNameHash, _val );
	}
}
