/*
 * Lets the player drag a 2D physics part with the mouse and, on release, either hinge it to an
 * AttachmentPoint under it or free it. Dragging moves the part on a plane facing the camera,
 * keeping the grab offset so the part doesn't jump to the cursor. Once StartMotor is called, all
 * mouse handling stops and Update spins the part with torque every frame. Attached is the flag
 * RobotMonitor checks to decide whether a robot is complete.
 */
using UnityEngine;

public class DragAndDropPart : MonoBehaviour {

    private Plane dragPlane;
    /// <summary>
    /// Difference between the part's position and the grab point, set on mouse down and re-added
    /// every drag frame.
    /// </summary>
    private Vector3 offset;

    private Camera myMainCamera;

    public float MotorStrength = 200;

    public HingeJoint2D Joint;

    public AttachmentPoint attachmentPoint;
    public bool Attached;
    /// <summary>
    /// Set only by StartMotor and never cleared here, so a started part can no longer be dragged.
    /// </summary>
    private bool MotorActive;
    // Use this for initialization
    void Start () {
        myMainCamera = Camera.main;
    }

    private void Update()
    {
        if(MotorActive)
        {
            // Negative torque turns the part clockwise, scaled by frame time so the spin rate
            // doesn't depend on frame rate.
            GetComponent<Rigidbody2D>().AddTorque(-MotorStrength * Time.deltaTime);
        }
    }
    public void Detach()
    {
        // Does nothing if the joint is already off, so repeated resets are harmless.
        if(Joint.enabled){
            Joint.enabled = false;
            Joint.connectedBody = null;
            attachmentPoint = null;
            Attached = false;
            Joint.useMotor = false;
            Joint.motor = new JointMotor2D();
        }

    }
    void OnMouseDown()
    {
        if(MotorActive)
        {
            return;
        }
        // The plane passes through the part's current position, so dragging keeps the part at its
        // own depth.
        dragPlane = new Plane(myMainCamera.transform.forward, transform.position);
             var camRay = myMainCamera.ScreenPointToRay(Input.mousePosition);
 
             float planeDist;
             dragPlane.Raycast(camRay, out planeDist);
             offset = transform.position - camRay.GetPoint(planeDist);
    }
 
    void OnMouseDrag()
    {
        if(MotorActive)
        {
            return;
        }
        var camRay = myMainCamera.ScreenPointToRay(Input.mousePosition);
 
        float planeDist;
        dragPlane.Raycast(camRay, out planeDist);
        transform.position = camRay.GetPoint(planeDist) + offset;
    }

    void OnMouseUp()
    {
        if(MotorActive)
        {
            return;
        }
        // Any AttachmentPoint collider within 0.25 units counts; if several overlap, the last one
        // in the array wins.
        Collider2D[] overlapping = Physics2D.OverlapCircleAll(transform.position, 0.25f);
        attachmentPoint = null;
        for (int i = 0; i < overlapping.Length; i++)
        {
            if(overlapping[i].GetComponent<AttachmentPoint>())
            {
                attachmentPoint = overlapping[i].GetComponent<AttachmentPoint>();
            }
        }
        if(attachmentPoint)
        {
            Attach();
        }
        else
        {
            Detach();
        }
    }
    void Attach()
    {
        JointMotor2D motor = new JointMotor2D ();
        motor.motorSpeed = 100.0f;
                
        Joint.useMotor = true;
        Joint.motor = motor;
        Joint.connectedBody = attachmentPoint.GetComponent<Rigidbody2D>();
        Joint.enabled = true;
        Attached = true;
    }

    public void StartMotor()
    {
        MotorActive = true;
   }
}
