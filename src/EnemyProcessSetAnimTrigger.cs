/*
 * Animator-parameter process that fires its named trigger; a null Animator does nothing.
 */
using UnityEngine;

public class EnemyProcessSetAnimTrigger : AbstractEnemyProcessSetAnimParam {

	public EnemyProcessSetAnimTrigger( string triggerName ) : base( triggerName ) {

	}

	protected override void setAnimParam( Animator anim, int animParamNameHash )	{
		if ( anim == null ) {
			return;
		}

		anim.SetTrigger( animParamNameHash );
	}
}
