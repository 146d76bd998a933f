/*
 * Base asset type for sub-entries nested in other process assets, with an empty default onGui
 * hook.
 */
using UnityEngine;

public abstract class AbstractEnemyProcessSubProcessData : ScriptableObject {
	public virtual void onGui() {}
}
