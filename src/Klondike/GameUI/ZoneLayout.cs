/*
 * Places cards within one zone and reports drops on it. CardPosition and CardRotation take a
 * card's index plus a per-tableau count array and return its world pose. OnDrop writes the dropped
 * card and this zone into the shared GameData asset for other code to consume.
 */
using Klondike.Rules;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.EventSystems;

namespace Klondike.GameUI
{
    public class ZoneLayout : MonoBehaviour
    {
        [SerializeField] private GameData system;
        [SerializeField] private ZoneKind zoneKind;
        [SerializeField] private int zoneIndex;
        [SerializeField] private Vector3 cardOffset = new Vector3(0, 0, -0.01f);
        [SerializeField] private Vector3 cardOffset2 = new Vector3(0, 0, -0.01f);
        [SerializeField] private RectTransform bottomLimit;
        [SerializeField] private float zOffset = -0.01f;

        public void OnDrop(PointerEventData eventData)
        {
            var cardUI = eventData.pointerDrag.GetComponent<CardUI>();
            Debug.Log($"OnDrop {cardUI}", this);
            // Only objects carrying a CardUI count as card drops, and other drags leave dropped
            // unchanged.
            if (cardUI)
                system.dropped = new DropData {card = cardUI.card, zone = Zone};
        }

        public Zone Zone => new Zone(zoneKind, zoneIndex);

        public Vector3 CardPosition(int i, int total, int[] faceUpTableau)
        {
            // Cards below index offset are spaced by cardOffset, and the rest by cardOffset2. In
            // the waste only the top three fan out: with total 5, offset is 2, so card 4 gets two
            // steps of each.
            int offset;
            switch (zoneKind)
            {
                case ZoneKind.Waste:
                    offset = Mathf.Max(total - 3, 0);
                    break;
                case ZoneKind.Tableau:
                    offset = faceUpTableau[zoneIndex];
                    break;
                default:
                    offset = 0;
                    break;
            }

            var localCardOffset = Mathf.Min(i, offset) * cardOffset;
            var localCardOffset2 = Mathf.Max(0, i - offset) * cardOffset2;

            // Squeezes the second spacing so the whole run fits above bottomLimit. Example: the
            // limit is 3 below and the first section ends at y -0.5, so there is room for -2.5.
            // Ten steps of -0.4 reach -4, so each step is scaled by 0.625.
            if (bottomLimit && i > offset)
            {
                var bottomOffset = GetBottomLimitOffset() - localCardOffset.y;
                var maxOffset = Mathf.Max(0, total - offset) * cardOffset2;
                if (Mathf.Abs(maxOffset.y) > Mathf.Abs(bottomOffset))
                    localCardOffset2.y *= bottomOffset / maxOffset.y;
            }

            return transform.position + localCardOffset + localCardOffset2 + new Vector3(0, 0, zOffset);
        }

        public float CardRotation(int i, int[] faceUpTableau)
        {
            switch (zoneKind)
            {
                case ZoneKind.Talon:
                    return 180;
                case ZoneKind.Tableau:
                    return i < faceUpTableau[zoneIndex] ? 180 : 0;
                default:
                    return 0;
            }
        }

        private float GetBottomLimitOffset() => bottomLimit?.position.y - transform.position.y ?? 0;

        private void OnDrawGizmosSelected()
        {
            if (bottomLimit)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawLine(transform.position, transform.position + Vector3.up * GetBottomLimitOffset());
            }
        }

        [ContextMenu("Print World Position")]
        private void PrintPosition() => Debug.Log($"Position: {transform.position}");
    }
}
