// Stand-in for UnityEngine.SceneManagement.SceneManager: the stand-in has one scene (built by the host), so a load destroys and rebuilds nothing and its operation is done at once.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => new AsyncOperation { isDone = true };
    }
}
