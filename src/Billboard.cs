/*
 * Turns its object toward a camera every frame, and uses the main camera when none is assigned.
 */
using UnityEngine;

public class Billboard : MonoBehaviour {
	public Camera _targetCamera;
	public bool enableVerticalRotation;
	public Camera TargetCamera {
		get {
			return _targetCamera;
		}
		set {
			_targetCamera = value;
		}
	}
	
	private void Start() {
		if(_targetCamera == null) _targetCamera = Camera.main;
	}
	
	private void Update() {
		if(enableVerticalRotation) {
			transform.LookAt(_targetCamera.transform.position);
		}
		else {
			var pos = _targetCamera.transform.position;
			// Moving the target to the object's own height keeps the object upright, so it turns
			// only around the vertical axis.
			pos.y = transform.position.y;
			transform.LookAt(pos);
		}
	}
}
