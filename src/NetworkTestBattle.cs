using UnityEngine;

/// <summary>
/// Network battle test: its debug panel (NetworkTestBattle.Panel.cs) syncs the battle input with another process.
/// </summary>
public partial class NetworkTestBattle : MonoBehaviour
{
}
