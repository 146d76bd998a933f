/*
 * Spins a rigidbody wheel with the arrow keys and writes its spin rate, scaled and clamped, to the
 * _MotionAmount float of a material.
 */
using UnityEngine;

public partial class ExampleWheelController : MonoBehaviour
{
    public float acceleration;
    public Renderer motionVectorRenderer;		// add for meshmotionvectors sample

    private Rigidbody m_Rigidbody;

    // Use this for initialization
    void Start ()
    {
        m_Rigidbody = GetComponent<Rigidbody>();
        m_Rigidbody.maxAngularVelocity = 100f;
    }
	
	// Update is called once per frame
	void Update ()
    {
        // Up wins when both keys are held; the sign of the x torque sets the spin direction.
        if (Input.GetKey(KeyCode.UpArrow))
        {
            m_Rigidbody.AddRelativeTorque(new Vector3(-1 * acceleration, 0f, 0f), ForceMode.Acceleration);
        }
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            m_Rigidbody.AddRelativeTorque(new Vector3(1 * acceleration, 0f, 0f), ForceMode.Acceleration);
        }

        // maxAngularVelocity caps the spin at 100, so this lies in -1..1 before the clamp. For
        // example, -50 rad/s gives 0.5, which is clamped to 0.25.
        float motionAmount = (-m_Rigidbody.angularVelocity.x / 100);
        if (motionVectorRenderer)
        {
            motionVectorRenderer.material.SetFloat(Uniforms._MotionAmount, Mathf.Clamp(motionAmount, -0.25f, 0.25f));
        }        
    }

    static class Uniforms
    {
        internal static readonly int _MotionAmount = Shader.PropertyToID("_MotionAmount");
    }

}
