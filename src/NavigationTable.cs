/*
 * Holds one UI entry's four neighbour links for directional navigation and switches its Animator
 * between a normal and a highlighted look. getObject turns a MoveDirection into the neighbour set
 * in the inspector. The state methods only fire Animator triggers.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class NavigationTable : MonoBehaviour
{
    /// <summary>
    /// Trigger names are hashed once, so SetTrigger calls skip the string lookup.
    /// </summary>
    private static readonly int ANIMATOR_NORMAL_VALUE     = Animator.StringToHash("Normal");
    private static readonly int ANIMATOR_HIGHLIGHTED_VALUE  = Animator.StringToHash("Highlighted");

    [SerializeField]
    private Button      _mainButton     = null;     // 遷移先。
    [SerializeField]
    private Animator    _animator       = null;
    [SerializeField]
    private NavigationTable    _upObj          = null;
    [SerializeField]
    private NavigationTable    _downObj        = null;
    [SerializeField]
    private NavigationTable    _leftObj        = null;
    [SerializeField]
    private NavigationTable    _rightObj       = null;

    public  Button      mainButton  { get { return _mainButton; } }     // 遷移先。
    public  NavigationTable    upObj  { get { return _upObj; } }     // 遷移先。
    public  NavigationTable    downObj  { get { return _downObj; } }     // 遷移先。
    public  NavigationTable    leftObj  { get { return _leftObj; } }     // 遷移先。
    public  NavigationTable    rightObj  { get { return _rightObj; } }     // 遷移先。

    /// <summary>
    /// Returns null for None and for any link left empty, so callers must null-check before moving.
    /// </summary>
    public NavigationTable getObject(MoveDirection direction)
    {
        switch(direction){
            case MoveDirection.Down:
                    return _downObj;

            case MoveDirection.Up:
                    return _upObj;

            case MoveDirection.Left:
                    return _leftObj;

            case MoveDirection.Right:
                    return _rightObj;

            default:
                    return null;

        }
    }

    /// <summary>
    /// Sets a trigger rather than forcing a state; with no Animator the call does nothing.
    /// </summary>
    public void setNormalState()
    {
        if (null == _animator)
        {
            return;
        }

        _animator.SetTrigger(ANIMATOR_NORMAL_VALUE);
    }

    public void setHighlitedState()
    {
        if (null == _animator)
        {
            return;
        }

        _animator.SetTrigger(ANIMATOR_HIGHLIGHTED_VALUE);
    }
}
