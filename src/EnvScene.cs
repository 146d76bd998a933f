/*
 * Component exposing the cameras assigned to it in the Unity inspector.
 */
using UnityEngine;

public class EnvScene : MonoBehaviour {

	[SerializeField]
	private Camera[] _cameras;

	public Camera[] cameras { get { return _cameras; } }
}
