/*
 * Keeps the camera's background color in step with the options' GameBackgroundIndex. It applies
 * the color when the component is enabled and again whenever a PropertyChanged event names that
 * property.
 */
using System.ComponentModel;
using Klondike.Options;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class BackgroundColor : MonoBehaviour
{
    
    [SerializeField]
    private KlondikeOptions options;
    [SerializeField]
    private GameBackgrounds colors;
    
    private Camera camera;

    
    private void OnEnable() {
        options.PropertyChanged += Options_PropertyChanged;
        UpdateBackground(options.GameBackgroundIndex);
    }

    private void OnDisable() {
        options.PropertyChanged -= Options_PropertyChanged;
    }

    private void Options_PropertyChanged(object sender, PropertyChangedEventArgs e) {
        if (e.PropertyName != nameof(KlondikeOptions.GameBackgroundIndex)) {
            return;
        }
        UpdateBackground(options.GameBackgroundIndex);
    }
    
    private void UpdateBackground(int gameBackgroundIndex) {
        // An index outside the colors array leaves the background unchanged; for example, index 5
        // with four colors does nothing.
        if (gameBackgroundIndex >= 0 && gameBackgroundIndex < colors.colors.Length) {
            gameObject.GetComponent(ref camera).backgroundColor = colors.colors[gameBackgroundIndex];
        }
    }
}
