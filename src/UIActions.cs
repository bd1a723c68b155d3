using UnityEngine.SceneManagement;

/// <summary>
/// Actions shared by the SDK's sample screens.
/// </summary>
public static class UIActions
{
    public static void LoadLevel(string sceneName)
    {
        SceneManager.LoadScene(sceneName);
    }
}
