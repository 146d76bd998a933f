/*
 * On start, asks the attached camera to render a depth texture when _writeDepth is set and the
 * platform supports the Depth render texture format.
 */
using UnityEngine;
using UnityEngine.Rendering;

/** 
 *	@brief
 *	カメラの設定
 */
[RequireComponent(typeof(Camera))]
public class CameraPropertySetter : MonoBehaviour
{
	[SerializeField]
	private bool	_writeDepth;


	// Use this for initialization
	void Start ()
	{
		Camera camera = GetComponent<Camera>();
		if (camera == null)	{ return; }
		
		if(_writeDepth && SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.Depth))
		{
			// The |= keeps any depth texture modes already requested.
			camera.depthTextureMode |= DepthTextureMode.Depth;
		}
		else
		{
		}
	}
	
}
