/*
 * Forwards this object's trigger enter and exit events to two callbacks. It passes its own
 * collider first, so one handler can serve several receivers.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class CollisionEventReceiver : MonoBehaviour
{
	public delegate void TriggerCallback(Collider self, Collider eventCollider);

	private TriggerCallback _onTrigEnter;
	private TriggerCallback _onTrigExit;
	private Collider		_self;


	/// <summary>
	/// Replaces both callbacks at once; a null callback makes that event do nothing.
	/// </summary>
	public void registerCallback(TriggerCallback onTrigEnter, TriggerCallback onTrigExit)
	{
		_onTrigEnter = onTrigEnter;
		_onTrigExit  = onTrigExit;
	}

	// Use this for initialization
	void Start ()
	{
		_self = GetComponent<Collider>();
	}

	void OnTriggerEnter(Collider collider)
	{
		if (_onTrigEnter == null) { return; }
		_onTrigEnter(_self, collider);
	}

	void OnTriggerExit(Collider collider)
	{
		if (_onTrigExit == null) { return; }
		_onTrigExit(_self, collider);
	}
	
}
