/*
 * Tracks enabled pause panels in one static list shared by all instances, so AnyActive can report
 * whether any registered panel is active and enabled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Klondike.GameUI
{
    public class PausePanel : MonoBehaviour
    {
        private static readonly List<PausePanel> activePanels = new List<PausePanel>();

        public static bool AnyActive
        {
            get
            {
                foreach (var panel in activePanels)
                {
                    if (panel.isActiveAndEnabled)
                        return true;
                }

                return false;
            }
        }

        private void OnEnable()
        {
            // The guard keeps a panel from being listed twice.
            if (!activePanels.Contains(this))
                activePanels.Add(this);
        }

        private void OnDisable() => activePanels.Remove(this);
    }
}
