/*
 * Returns a new ClassicFlyState when isClassic is true, otherwise a new FlyState.
 */
using UnityEngine;

public static class BattleUtility
{
	public static AbstractFlyState createFlyState(bool isClassic)
	{
		if (isClassic)
		{
			return new ClassicFlyState();
		}
		else
		{
			return new FlyState();
		}
	}
}
