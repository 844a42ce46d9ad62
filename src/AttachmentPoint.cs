using UnityEngine;

/// <summary>
/// Marker component; DragAndDropPart only treats a collider as a socket when it carries this.
/// </summary>
public class AttachmentPoint : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
