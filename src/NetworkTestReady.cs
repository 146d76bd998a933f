using UnityEngine;

/// <summary>
/// Network ready test: its debug panel (NetworkTestReady.Panel.cs) starts the network and matches with another process.
/// </summary>
public partial class NetworkTestReady : MonoBehaviour
{
}
