using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The body that parts attach to; AttachPoints sets how many parts a new robot gets.
/// </summary>
public class RobotRoot : MonoBehaviour
{
   public List<AttachmentPoint> AttachPoints;
    public Rigidbody2D rigidbody2D;
    // Start is called before the first frame update
    void Start()
    {
        // Filled only in Start, so it is null until the body's first frame.
        rigidbody2D = GetComponent<Rigidbody2D>();
    }
}
