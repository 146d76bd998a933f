/*
 * Button panel that, while its machine is in the main state, passes presses of the first utility
 * button by player index 0 to the registered listener.
 */
using Network;
using UniRx;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;
using static SettingTypedef;

public class GPUtilityButtonPanel : PanelButtonSelector
{
    private struct State
    {
        public int CLOSE;
        public int OPEN;
        public int MAIN;
    }
    private State STATE;
    public const int INPUT_UTILITY_01_PLAYER_INDEX = 0;

    public interface IInputUtility
    {
        void onInputUtility01();
    }

    private IInputUtility _listener;

    public void init(IInputUtility inputUtility)
    {
        _listener = inputUtility;
    }

    protected override void Awake()
    {
        // Replaces the base Awake and adds the states in close, open, main order.
        fsm.init(3);
        STATE.CLOSE = fsm.add(new FsmState("close", null, null, null));
        STATE.OPEN = fsm.add(new FsmState("open", entryOpen, execOpen, exitOpen));
        STATE.MAIN = fsm.add(new FsmState("main", null, execMain, null));
        fsm.execute();
    }

    private FsmSystem.ACTION execMain(FsmSystem fsm)
    {
        // Polled on each update in the main state; without a listener the press has no effect.
        if (!UIUtility.isInputUtil1(INPUT_UTILITY_01_PLAYER_INDEX))
        {
            return FsmSystem.ACTION.END;
        }

        if (_listener != null)
        {
            _listener.onInputUtility01();
        }
        return FsmSystem.ACTION.END;
    }
}
