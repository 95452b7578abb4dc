using UnityEngine.SceneManagement;

public static class SSceneManager
{
    /// <summary>
    /// Loads the scene with this build index.
    /// </summary>
    public static void loadScene(int index)
    {
        SceneManager.LoadScene(index);
    }
}
