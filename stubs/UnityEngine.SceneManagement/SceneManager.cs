// Stand-in for UnityEngine.SceneManagement: the build scenes are the host's (Engine.RegisterScene); a load takes effect
// at the end of the frame and replaces the loaded scenes, keeping DontDestroyOnLoad objects.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    internal class SceneData
    {
        public readonly string name;
        public readonly List<GameObject> roots = new List<GameObject>();
        public bool loaded, building;

        public SceneData(string name)
        {
            this.name = name;
        }
    }

    public struct Scene
    {
        internal readonly SceneData data;

        internal Scene(SceneData data)
        {
            this.data = data;
        }

        public string name => data?.name;

        public GameObject[] GetRootGameObjects() => data.roots.ToArray();
    }

    public static class SceneManager
    {
        public static int sceneCount => Engine.loadedScenes.Count;

        public static int sceneCountInBuildSettings => Engine.BuildSceneCount;

        public static Scene GetSceneAt(int index) => new Scene(Engine.loadedScenes[index]);

        public static Scene GetActiveScene() => new Scene(Engine.ActiveScene);

        public static void LoadScene(int sceneBuildIndex) => Engine.RequestLoad(sceneBuildIndex);

        public static void LoadScene(string sceneName) => Engine.RequestLoad(sceneName);

        public static Scene CreateScene(string sceneName)
        {
            var data = new SceneData(sceneName) { loaded = true };
            Engine.loadedScenes.Add(data);
            return new Scene(data);
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            go.Scene?.roots.Remove(go);
            go.Scene = scene.data;
            scene.data.roots.Add(go);
            Engine.Refresh(go);
        }

        internal static void MoveGameObjectToScene(GameObject go, SceneData scene) => MoveGameObjectToScene(go, new Scene(scene));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // The scene is unloaded before this returns, and the operation is done at once. Unity
            // unloads over later frames.
            if (scene.data != null)
                Engine.Unload(scene.data);
            return new AsyncOperation();
        }
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex) => Engine.BuildScenePath(buildIndex);
    }
}
