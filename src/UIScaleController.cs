using UnityEngine;

/// <summary>
/// The component that a UI root carries to fit its canvas to the screen. The scripts only keep a
/// reference to it; the screen is not drawn here, so it has nothing to adjust.
/// </summary>
public class UIScaleController : MonoBehaviour
{
}
