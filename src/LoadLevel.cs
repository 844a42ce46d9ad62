/*
 * Loads the scene at the given build index, replacing the current one.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
public class LoadLevel : MonoBehaviour
{
    public void LoadALevel(int index)
    {
        SceneManager.LoadScene(index);
    }

}
