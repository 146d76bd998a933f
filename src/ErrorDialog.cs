/*
 * Shows an error message and closes it on any input. open and close set the state machine to OPEN
 * or CLOSE, and Update executes it every frame. In OPEN, execOpen polls for input, closes the
 * dialog and plays a sound. CLOSE has no callbacks, so a closed dialog ignores input.
 */
using UnityEngine;

//============================================================
//============================================================
public class ErrorDialog : NotificationDialog
{
	//============================================================
	private FsmSystem	_fsm = new FsmSystem();

	//============================================================
	private struct STATE {
		public const string CLOSE	= "close";
		public const string OPEN	= "open";
	}
	
	//============================================================
	public override void open(string showString) {
		base.open(showString);
		_fsm.setState(STATE.OPEN);
	}
	
	public override void close() {
		base.close();
		_fsm.setState(STATE.CLOSE);
	}
	
	//============================================================
	private void Awake()
	{
		_fsm.init( new IFsmState[] {
			new FsmState(STATE.CLOSE),
			new FsmState(STATE.OPEN,		null, execOpen)
		});
	}
	
	private void Update() {
		_fsm.execute();
	}

	//============================================================
	protected FsmSystem.ACTION execOpen(FsmSystem fsm) {
		// Any input dismisses the dialog, and close puts the machine in CLOSE so later frames do
		// nothing.
		if(UIUtility.isInputAny() == true) {
			close();
			UIUtility.playUISE("SE_sys_cmn_00");
		}
		
		return	FsmSystem.ACTION.END;
	}
}
