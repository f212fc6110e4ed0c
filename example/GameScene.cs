// The Game scene (build index 3), built as its Unity scene would be, and the table's commands.
using System;
using System.Collections.Generic;
using System.Linq;
using Klondike.Audio;
using Klondike.GameUI;
using Klondike.Localization;
using Klondike.Rules;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.UI;
using VelteVio.ScriptableArchitecture.Components;
using VelteVio.ScriptableArchitecture.GameEvents;
using VelteVio.ScriptableArchitecture.Variables;

namespace Klondike.Example
{
    public partial class Host
    {
        private CardUI cardPrefab;
        private GameZoneLayout portrait, landscape;

        private void CreatePrefabs()
        {
            var card = new GameObject("Card");
            var ui = card.AddComponent<CardUI>();
            Set(ui, "system", data);
            Set(ui, "sprites", cardSprites);
            foreach (var part in new[] { "rank", "suitBig", "suitSmall" })
            {
                var child = new GameObject(part);
                child.transform.SetParent(card.transform);
                Set(ui, part, child.AddComponent<SpriteRenderer>());
            }
            cardPrefab = ui;
        }

        private void BuildGame()
        {
            BuildCameraAndMusic();

            // Portrait: foundations and waste over the seven columns, the talon at the right. Landscape: talon and
            // waste at the left, foundations down the right.
            portrait = BuildLayout("Portrait", i => new Vector3(-2.4f + 0.8f * i, 4f), new Vector3(0.8f, 4f), new Vector3(2.4f, 4f),
                i => new Vector3(-2.4f + 0.8f * i, 3.25f), new Vector3(0.4f, 0));
            landscape = BuildLayout("Landscape", i => new Vector3(3.4f, 4f - 1.25f * i), new Vector3(-4.6f, 2.5f), new Vector3(-4.6f, 4f),
                i => new Vector3(-3f + 0.8f * i, 4f), new Vector3(0, -0.5f));

            var game = new GameObject("Game").AddComponent<Game>();
            Set(game, "cardPrefab", cardPrefab);
            Set(game, "data", data);
            Set(game, "options", options);
            Set(game, "randomSeed", Ref<IntReference>(seed));
            Set(game, "portraitLayout", portrait);
            Set(game, "landscapeLayout", landscape);
            Set(game, "moveSound", new GameObject("Move Sound").AddComponent<AudioSource>());
            Set(game, "noMoveSound", new GameObject("No Move Sound").AddComponent<AudioSource>());
            Set(game, "score", Ref<IntReference>(score));
            Set(game, "moves", Ref<IntReference>(moves));
            Set(game, "totalScore", Ref<LongReference>(totalScore));
            Set(game, "timeMin", Ref<IntReference>(timeMin));
            Set(game, "timeSec", Ref<IntReference>(timeSec));
            Get<UnityEvent>(game, "onWin").AddListener(() => result.Value = "You won!");
            Get<UnityEvent>(game, "onLoss").AddListener(() => result.Value = "No moves left");
            Get<UnityEvent>(game, "onWin").AddListener(gameOver.Raise);
            Get<UnityEvent>(game, "onLoss").AddListener(gameOver.Raise);

            var hud = new GameObject("HUD");
            LocalizedText("Score", "Score", hud.transform, score);
            LocalizedText("Moves", "Moves", hud.transform, moves);
            var clock = AddComponent<SetTMProFormat>("Time", hud.transform);
            clock.text = clock.GetComponent<TextMeshProUGUI>();
            clock.format = new StringReference("{0:00}:{1:00}");
            clock.args = new Variable[] { timeMin, timeSec };
            timeSec.ValueChanged += clock.SetValue;
            clock.SetValue();
            AddButton("home", sceneManager.LoadHome, hud.transform);
            AddButton("hint", () => data.HintRequested = true, hud.transform);
            AddButton("undo", () => data.UndoRequested = true, hud.transform);

            var pausePanel = AddComponent<PausePanel>("Pause Panel", null).gameObject;
            AddButton("pause", () => pausePanel.SetActive(true), hud.transform);
            AddButton("resume", () => pausePanel.SetActive(false), pausePanel.transform);
            pausePanel.SetActive(false);

            var resultPanel = new GameObject("Result");
            var resultText = AddComponent<SetText>("Result Text", resultPanel.transform);
            resultText.text = resultText.GetComponent<Text>();
            resultText.value = Ref<StringReference>(result);
            AddButton("new", sceneManager.NewGame, resultPanel.transform);
            var listener = AddComponent<GameEventListener>("Game Over Listener", null);
            Set(listener, "listenTo", gameOver);
            listener.Raised += resultText.SetValue;
            listener.Raised += () => resultPanel.SetActive(true);
            resultPanel.SetActive(false);
            BuildGameSocial();
        }

        private void BuildCameraAndMusic()
        {
            var camera = new GameObject("Main Camera");
            camera.transform.position = new Vector3(0, 0, -10);
            camera.AddComponent<Camera>();
            camera.AddComponent<Physics2DRaycaster>().eventMask = LayerMask.GetMask("Cards");
            var background = camera.AddComponent<BackgroundColor>();
            Set(background, "options", options);
            Set(background, "colors", backgrounds);

            var bgm = new GameObject("BGM").AddComponent<BgmController>();
            Set(bgm, "options", options);
            Set(bgm, "audioManager", audioManager);
        }

        private GameZoneLayout BuildLayout(string name, Func<int, Vector3> foundation, Vector3 waste, Vector3 talon,
            Func<int, Vector3> tableau, Vector3 wasteFan)
        {
            var layout = new GameObject(name).AddComponent<GameZoneLayout>();
            ZoneLayout Zone(ZoneKind kind, int index, Vector3 position, Vector3 offset, Vector3 offset2)
            {
                var go = new GameObject(ZoneName(new Zone(kind, index)));
                go.transform.SetParent(layout.transform);
                go.transform.position = position;
                var zone = go.AddComponent<ZoneDropHandler>().GetComponent<ZoneLayout>();
                Set(zone, "system", data);
                Set(zone, "zoneKind", kind);
                Set(zone, "zoneIndex", index);
                Set(zone, "cardOffset", offset);
                Set(zone, "cardOffset2", offset2);
                return zone;
            }
            var stack = new Vector3(0, 0, -0.01f);
            layout.foundations = Enumerable.Range(0, 4).Select(i => Zone(ZoneKind.Foundation, i, foundation(i), stack, stack)).ToArray();
            layout.tableaux = Enumerable.Range(0, 7)
                .Select(i => Zone(ZoneKind.Tableau, i, tableau(i), new Vector3(0, -0.25f, -0.01f), new Vector3(0, -0.25f, -0.01f))).ToArray();
            layout.waste = Zone(ZoneKind.Waste, 0, waste, stack, wasteFan + stack);
            layout.talon = Zone(ZoneKind.Talon, 0, talon, stack, stack);
            layout.talon.gameObject.AddComponent<ZoneClickHandler>().Clicked += _ => data.TalonClicked = true;
            return layout;
        }

        private T AddComponent<T>(string name, Transform parent) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent);
            return go.AddComponent<T>();
        }

        private void LocalizedText(string name, string phrase, Transform parent, params Variable[] args)
        {
            var text = AddComponent<LocalizedTextMeshProFormat>(name, parent);
            Set(text, "translationName", phrase);
            Set(text, "formatArgs", args);
        }

        internal static string ZoneName(Zone zone) => zone.Kind switch
        {
            ZoneKind.Tableau => $"t{zone.Index + 1}",
            ZoneKind.Foundation => $"f{zone.Index + 1}",
            _ => zone.Kind.ToString().ToLowerInvariant()
        };

        internal static string CardName(Card card) =>
            (card.Rank switch { 1 => "A", 11 => "J", 12 => "Q", 13 => "K", _ => card.Rank.ToString() }) + "HDCS"[(int)card.Suit];

        private GameZoneLayout Layout => Screen.width < Screen.height ? portrait : landscape;

        private static PointerEventData Pointer(GameObject target) =>
            new PointerEventData(null) { pressEventCamera = Camera.main, pointerDrag = target };

        /// <summary>
        /// The table's commands: tap, double, drag. Each goes to the handler Unity's EventSystem would send it to.
        /// </summary>
        private string TableCommand(string command, string[] args)
        {
            if (!(command is "tap" or "double" or "drag") || args.Length != (command == "drag" ? 2 : 1))
                return $"Unknown command '{string.Join(" ", new[] { command }.Concat(args))}'";
            if (Layout == null || !Layout)
                return "No table here";
            if (command == "tap" && args[0] == "talon")
            {
                var top = AllCards().Where(c => !c.GetComponent<HintPhantom>() && Near(c.transform.position, Layout.talon.transform.position))
                    .OrderBy(c => c.transform.position.z).FirstOrDefault();
                if (top != null)
                    top.OnPointerClick(Pointer(top.gameObject));
                else
                    Layout.talon.GetComponent<ZoneClickHandler>().OnPointerClick(Pointer(null));
                return null;
            }
            var card = AllCards().FirstOrDefault(c => !c.GetComponent<HintPhantom>() && CardName(c.card).Equals(args[0], StringComparison.OrdinalIgnoreCase));
            if (card == null)
                return $"No card '{args[0]}'";
            var pointer = Pointer(card.gameObject);
            switch (command)
            {
                case "tap":
                    card.OnPointerClick(pointer);
                    break;
                case "double":
                    card.OnPointerClick(pointer);
                    Engine.Step(FrameTime);
                    card.OnPointerClick(pointer);
                    break;
                default:
                    var zone = new[] { Layout.talon, Layout.waste }.Concat(Layout.foundations).Concat(Layout.tableaux)
                        .FirstOrDefault(z => ZoneName(z.Zone) == args[1].ToLowerInvariant());
                    if (zone == null)
                        return $"No zone '{args[1]}'";
                    pointer.pressPosition = pointer.position = new Vector2(Screen.width / 2f, Screen.height / 2f);
                    card.OnInitializePotentialDrag(pointer);
                    card.OnBeginDrag(pointer);
                    var delta = (zone.transform.position - card.transform.position) * (Screen.height / (2 * Camera.main.orthographicSize));
                    for (int i = 1; i <= 5; i++)
                    {
                        pointer.position = pointer.pressPosition + (Vector2)(delta * (i / 5f));
                        card.OnDrag(pointer);
                        Engine.Step(FrameTime);
                    }
                    zone.GetComponent<ZoneDropHandler>().OnDrop(pointer);
                    card.OnEndDrag(pointer);
                    break;
            }
            return null;
        }

        private static bool Near(Vector3 a, Vector3 b) => Math.Abs(a.x - b.x) < 0.3f && Math.Abs(a.y - b.y) < 0.3f;
    }
}
