using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

/// <summary>
/// オフライン用　対戦時に表示されるUI.
/// </summary>
public partial class GPOfflineMultiBattleUI : AbstractGPMultiBattleUIBase
{
}
