using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// リザルトUI表示.
/// </summary>
public partial class GPResultUI : AbstractGPResultUIBase
{
}
