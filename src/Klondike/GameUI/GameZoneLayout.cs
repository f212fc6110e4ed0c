/*
 * Resolves a rules-level Zone to the ZoneLayout placed for it in the scene, and provides a context
 * asset that finds that layout by searching the loaded scenes.
 */
using System;
using System.Linq;
using Klondike.GameUI;
using Klondike.Rules;
using UnityEngine;
using UnityEngine.Analytics;
using VelteVio.ScriptableArchitecture.Contexts;
using Zone = Klondike.Rules.Zone;
using UnitySceneManager = UnityEngine.SceneManagement.SceneManager;

namespace Klondike.GameUI
{
    [ExecuteInEditMode]
    public class GameZoneLayout : MonoBehaviour
    {
        public ZoneLayout[] foundations;
        public ZoneLayout[] tableaux;
        public ZoneLayout talon;
        public ZoneLayout waste;

        /// <summary>
        /// Talon and waste are single slots, while tableau and foundation use zone.Index into their
        /// arrays, so an index past an array's length throws there.
        /// </summary>
        public ZoneLayout GetZone(Zone zone)
        {
            switch (zone.Kind)
            {
                case ZoneKind.Talon:
                    return talon;
                case ZoneKind.Waste:
                    return waste;
                case ZoneKind.Tableau:
                    return tableaux[zone.Index];
                case ZoneKind.Foundation:
                    return foundations[zone.Index];
                default:
                    throw new ArgumentOutOfRangeException(nameof(zone), "Kind");
            }
        }
    }
}

[CreateAssetMenu]
[Obsolete]
public class GameZoneLayoutContext : Context<GameZoneLayout, GameZoneLayoutContext.Factory>
{
    private void OnDisable() => Value = null;

    public struct Factory : IFactory<GameZoneLayout>
    {
        /// <summary>
        /// Walks every loaded scene's root objects and their children, and returns the first
        /// GameZoneLayout on an active object, or null when there is none.
        /// </summary>
        public GameZoneLayout Create()
        {
            Debug.Log("GZLC Create");
            return Enumerable.Range(0, UnitySceneManager.sceneCount)
                .SelectMany(i => UnitySceneManager.GetSceneAt(i).GetRootGameObjects())
                .SelectMany(root => root.GetComponentsInChildren<GameZoneLayout>())
                .FirstOrDefault();
        }
    }
}
