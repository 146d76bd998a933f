/*
 * Adds no behaviour to its base class; the constructor is empty.
 */
using UnityEngine;

public class GPLocalNetMultiBattleUI : AbstractGPNetworkMultiBattleUIBase
{
	public GPLocalNetMultiBattleUI()
	{
	}
}
