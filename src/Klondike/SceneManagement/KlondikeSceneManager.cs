/*
 * Switches between the home and game scenes by build index, and may show an interstitial ad before
 * each load. NewGame picks a fresh seed and deletes the stored game. RestartGame deletes it but
 * keeps the seed. LoadSavedGame leaves the stored game in place for the game scene.
 */
using Klondike.GameUI;
using UnityEngine;
using UnityEngine.Advertisements;
using VelteVio.ScriptableArchitecture.Variables;
using SceneManager = UnityEngine.SceneManagement.SceneManager;

namespace Klondike.SceneManagement
{
    [CreateAssetMenu]
    public class KlondikeSceneManager : ScriptableObject
    {
        private readonly int HomeScene = 2;
        private readonly int GameScene = 3;

        [SerializeField]
        private IntReference gameRandomSeed;

        static int interstitialCount;
        static void ShowInterstitial(int every = 0)
        {
            // The counter is static, so every caller shares it. With every = 0 an ad shows
            // whenever one is ready. With every = 3, counts 1, 2, 3 trigger on the third call.
            // While no ad is ready the count keeps rising, so the next ready call shows one.
            if (++interstitialCount>=every && Advertisement.IsReady())
            {
                interstitialCount = 0;
                Advertisement.Show();
            }
        }
        public void LoadHome()
        {
            ShowInterstitial();
            SceneManager.LoadScene(HomeScene);
        }
        public void NewGame()
        {
            // The int overload excludes the upper bound, so seeds fall in 1 to int.MaxValue - 1.
            gameRandomSeed.Value = UnityEngine.Random.Range(1, int.MaxValue);
            GameSaves.Instance.Delete();
            ShowInterstitial(3);
            SceneManager.LoadScene(GameScene);
        }
        public void RestartGame()
        {
            ShowInterstitial(3);
            GameSaves.Instance.Delete();

            SceneManager.LoadScene(GameScene);
        }
        public void LoadSavedGame()
        {
            ShowInterstitial(3);
            SceneManager.LoadScene(GameScene);
        }
        public void QuitApp()
        {
            Application.Quit();
        }

    }
}
