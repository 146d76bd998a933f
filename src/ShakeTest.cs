/*
 * Moves this object along x around its starting position by the Shake amplitude, sampled over a
 * cycle of _time seconds that restarts when it runs out.
 */
using UnityEngine;

public partial class ShakeTest : MonoBehaviour
{
    [SerializeField]
    private float       _time;

    [SerializeField]
    private float       _currentTime;
    
    [SerializeField]
    private Shake       _shake;

    private Vector3     _basePosition = Vector3.zero;

	// Use this for initialization
	void Start ()
    {
        _basePosition   = transform.position;
        _currentTime    = _time;
	}
	
	// Update is called once per frame
	void Update ()
    {
        if(_shake == null)
        {
            return;
        }
        _currentTime    -= Time.deltaTime;
        if(_currentTime < 0.0f)
        {
            _currentTime    = _time;
        }
        Vector3 pos = _basePosition;
        // Progress runs from 0 to 1 over the cycle; for example, _time 2 and _currentTime 0.5 give
        // 0.75.
        pos.x       += _shake.getAmplitude((_time - _currentTime) / _time);
        transform.position  = pos;
	}
}
