/*
 * Stand-in for the Unity engine: loading a scene by build index.
 */
namespace UnityEngine.SceneManagement;

public static class SceneManager
{
    // Loads at the end of the frame: all but the kept objects go, then the scene is built.
    public static void LoadScene(int sceneBuildIndex) => Host.pendingScene = sceneBuildIndex;
}
