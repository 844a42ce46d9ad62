using UnityEngine;

/// <summary>
/// Scrolls the main texture diagonally at 0.1 UV units per second on each axis.
/// </summary>
public class UVScroll : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        GetComponent<Renderer>().material.mainTextureOffset += new Vector2(0.1f* Time.deltaTime, 0.1f* Time.deltaTime);
    }
}
