// Stand-in of the Unity engine (UnityEngine.SceneManagement: SceneManager, Scene), written for
// running the game's scripts here. One scene is loaded at a time; the host sets its build index.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal int index;
        public int buildIndex => index;
    }

    public static class SceneManager
    {
        internal static int activeIndex;
        public static Scene GetActiveScene() => new Scene { index = activeIndex };
        public static Scene GetSceneAt(int index) => new Scene { index = activeIndex };
    }
}
