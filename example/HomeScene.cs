// The Home scene (build index 2), built as its Unity scene would be.
using Klondike.Info;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VelteVio.ScriptableArchitecture.Components;
using VelteVio.ScriptableArchitecture.Variables;

namespace Klondike.Example
{
    public partial class Host
    {
        private void BuildHome()
        {
            BuildCameraAndMusic();
            var menu = new GameObject("Menu");
            AddButton("new", sceneManager.NewGame, menu.transform);
            AddButton("continue", sceneManager.LoadSavedGame, menu.transform);
            AddButton("restart", sceneManager.RestartGame, menu.transform);
            AddButton("quit", sceneManager.QuitApp, menu.transform);
            BuildHomeSocial(menu.transform);

            var totals = AddComponent<SetTextFormat>("Totals", menu.transform);
            totals.text = totals.GetComponent<Text>();
            totals.format = new StringReference("Total score: {0}");
            totals.args = new Variable[] { totalScore };
            totalScore.ValueChanged += totals.SetValue;
            totals.SetValue();

            var versionText = AddComponent<SetText>("Version", menu.transform);
            versionText.text = versionText.GetComponent<Text>();
            versionText.value = Ref<StringReference>(version);
            version.ValueChanged += versionText.SetValue;
            versionText.SetValue();
            var appInfo = AddComponent<AppInfo>("App Info", null);
            Get<UnityEvent<string>>(appInfo, "appVersion").AddListener(v => version.Value = v);
        }
    }
}
