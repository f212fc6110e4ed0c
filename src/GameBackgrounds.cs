using UnityEngine;

[CreateAssetMenu]
public class GameBackgrounds : ScriptableObject
{
    /// <summary>
    /// Camera background colours, picked by KlondikeOptions.GameBackgroundIndex.
    /// </summary>
    public Color[] colors;
}
