/*
 * Animates a half-transparent ghost of a card from where it spawns to a destination, then fades it
 * out and destroys it. Init must be called to supply the target and the timing, and Start waits
 * frame by frame until it has been.
 */
using System.Collections;
using UnityEngine;

namespace Klondike.GameUI
{
    public class HintPhantom : MonoBehaviour
    {
        private Vector3 destination;
        private float duration;
        private bool inited;

        public void Init(Vector3 destination, float duration, bool flip)
        {
            this.destination = destination;
            this.duration = duration;
            inited = true;
            if (flip)
                transform.rotation = Quaternion.Euler(0, 180, 0);
        }

        private IEnumerator Start()
        {
            while (!inited)
                yield return null;
            var startTime = Time.time;
            var endTime = startTime + duration;
            var tr = transform;
            var startPosition = tr.position;
            var sprites = GetComponentsInChildren<SpriteRenderer>();
            SetAlpha(sprites, 0.5f);
            // Moves linearly over duration seconds. Lerp clamps its factor, so a last frame past
            // endTime still lands exactly on destination. With duration zero, this loop and the
            // fade are both skipped and the object is destroyed where it started.
            while (Time.time < endTime)
            {
                yield return null;
                tr.position = Vector3.Lerp(startPosition, destination, (Time.time - startTime) / (endTime - startTime));
            }

            startTime = Time.time;
            endTime = startTime + duration;
            while (Time.time < endTime)
            {
                yield return null;
                // Alpha falls from 0.5 to 0 over a second span of the same length.
                SetAlpha(sprites, 0.5f - 0.5f * Mathf.Clamp01((Time.time - startTime) / (endTime - startTime)));
            }

            Destroy(gameObject);
        }

        private void SetAlpha(SpriteRenderer[] sprites, float alpha)
        {
            foreach (var spriteRenderer in sprites)
            {
                var color = spriteRenderer.color;
                color.a = alpha;
                spriteRenderer.color = color;
            }
        }

        [ContextMenu("Test")]
        private void Test()
        {
            Init(transform.position + Vector3.up, 0.5f, false);
        }
    }
}
