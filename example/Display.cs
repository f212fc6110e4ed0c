// The host's screen as text: the active texts, the table drawn from the card objects' positions, rotations and depth,
// the buttons, and the camera's colour and the music.
using System;
using System.Linq;
using System.Text;
using Klondike.GameUI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Klondike.Example
{
    public partial class Host
    {
        private const float CharWidth = 0.1f, RowHeight = 0.25f;

        public void Print() => output.Write(Render());

        public string Render()
        {
            var text = new StringBuilder();
            text.AppendLine($"== {SceneManager.GetActiveScene().name} ==");
            foreach (var line in InScenes<Component>().Select(c => c is TextMeshProUGUI t ? t.text : (c as UnityEngine.UI.Text)?.text)
                         .Where(t => !string.IsNullOrEmpty(t)))
                text.AppendLine(line);
            if (Layout)
                text.Append(Table());
            var labels = buttons.Where(b => b.owner && b.owner.activeInHierarchy).Select(b => b.label).Distinct();
            text.AppendLine("[" + string.Join("] [", labels) + "]");
            var camera = Camera.main;
            var music = Get<AudioSource>(audioManager, "bgmInstance");
            if (camera)
                text.AppendLine($"background {Hex(camera.backgroundColor)}, music {(music && music.enabled ? "on" : "off")}");
            return text.ToString();
        }

        /// <summary>
        /// Each card at its place, far ones first so the topmost is drawn last; empty zones show their name. A hint's
        /// phantom card is marked with a star and named, whichever way it is turned.
        /// </summary>
        private string Table()
        {
            var zones = new[] { Layout.talon, Layout.waste }.Concat(Layout.foundations).Concat(Layout.tableaux).ToList();
            var cards = AllCards().OrderBy(c => c.SortingGroup.sortingOrder).ThenByDescending(c => c.transform.position.z).ToList();
            var points = zones.Select(z => z.transform.position).Concat(cards.Select(c => c.transform.position)).ToList();
            float left = points.Min(p => p.x), top = points.Max(p => p.y);
            int width = (int)Math.Round((points.Max(p => p.x) - left) / CharWidth) + 5;
            int height = (int)Math.Round((top - points.Min(p => p.y)) / RowHeight) + 1;
            var grid = Enumerable.Range(0, height).Select(_ => new StringBuilder(new string(' ', width))).ToArray();
            void Draw(Vector3 p, string label)
            {
                int row = (int)Math.Round((top - p.y) / RowHeight), col = (int)Math.Round((p.x - left) / CharWidth);
                for (int i = 0; i < label.Length && col + i < width; i++)
                    grid[row][col + i] = label[i];
            }
            foreach (var zone in zones)
                Draw(zone.transform.position, ZoneName(zone.Zone));
            foreach (var card in cards)
            {
                bool faceUp = (card.transform.rotation * Vector3.forward).z > 0;
                bool phantom = card.GetComponent<HintPhantom>();
                string label = faceUp || phantom ? CardName(card.card) : "##";
                Draw(card.transform.position, (phantom ? "*" + label : label).PadRight(5));
            }
            return string.Join(Environment.NewLine, grid.Select(r => r.ToString().TrimEnd())) + Environment.NewLine;
        }

        private static string Hex(Color c) => $"#{(int)(c.r * 255):X2}{(int)(c.g * 255):X2}{(int)(c.b * 255):X2}";
    }
}
