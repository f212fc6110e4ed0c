/*
 * Runs one Klondike game: it builds and shuffles 52 card objects from a seed, turns the clicks,
 * double-clicks, drags and drops recorded in the shared GameData into GameActions, and validates
 * and applies them to a GameState. Unity jobs then animate each card toward its layout pose.
 * OnEnable creates the cards, the state and the native buffers, and either starts a fresh deal
 * with a dealing animation or replays the saved move history. Each Update first finishes the deal,
 * then advances the timer, rebuilds the drag set, applies at most one move, and runs the drag and
 * lerp jobs to completion in the same frame. Score, moves, history and time go back to GameSaves
 * after every change, and OnDisable frees every native container.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Jobs;
using UnityEngine.SceneManagement;
using Unity.Collections;
using Unity.Jobs;
using VelteVio.ScriptableArchitecture.Variables;
using Klondike.Rules;
using Klondike.Options;
using Klondike.SceneManagement;

namespace Klondike.GameUI
{
    public class Game : MonoBehaviour
    {
        [SerializeField]
        private CardUI cardPrefab;

        [SerializeField]
        private GameData data;

        [SerializeField]
        private KlondikeOptions options;

        [SerializeField]
        private IntReference randomSeed;

        /// <summary>
        /// Entry i is the UI object for Card.FromIndex(i), so a Card value can index this list
        /// directly, as allCards[card] does throughout.
        /// </summary>
        private List<CardUI> allCards = new List<CardUI>(52);
        private Scene cardsScene;

        /// <summary>
        /// Slot 0 holds the target under the pointer and slots 1..n receive the current positions
        /// of the n dragged cards, so 53 slots cover a drag of all 52.
        /// </summary>
        private NativeArray<Vector3> dragPositions;
        private GameState gameState;
        private TransformAccessArray draggedCards;
        /// <summary>
        /// Indexed by card index and true for cards in the current dragged run, which the lerp job
        /// leaves out so only the drag jobs move them.
        /// </summary>
        private bool[] cardIsDragged = new bool[52];
        /// <summary>
        /// The drag card seen on the previous Update; comparing it with data.draggingCard is how a
        /// drag start, change or end is detected.
        /// </summary>
        private Card lastDraggingCard;

        [SerializeField]
        private GameZoneLayout portraitLayout, landscapeLayout;

        [SerializeField]
        private float animationDuration = 0.2f;

        /// <summary>
        /// While true, Update only drives the deal animation and returns before timer, input and
        /// lerp handling.
        /// </summary>
        private bool dealingAnimation = false;
        private DealingAnimationJob dealingAnimationJob;
        private JobHandle dealingAnimationJobHandle;
        private TransformAccessArray dealingAnimationTransforms;
        private float dealingAnimationEndTime;

        [SerializeField]
        private DealingAnimationSettings dealingAnimationSettings = new DealingAnimationSettings()
        {
            delayBetweenCards = 0.1f,
            translationSpeed = 20f,
            rotationDuration = 0.2f
        };

        /// <summary>
        /// Each dragged card aims at the card before it plus this offset, so the run fans downward
        /// and each card sits 0.01 further along -Z than the one it follows.
        /// </summary>
        public Vector3 dracOffsetBetweenCards = new Vector3(0f, -0.4f, -0.01f);

        /// <summary>
        /// When set, undraggedCards is rebuilt before the lerp job is scheduled; the array holds
        /// the transforms of every card not being dragged, in card-index order.
        /// </summary>
        private bool undraggedCardsDirty = false;
        private TransformAccessArray undraggedCards;

        private bool gameOver = false;

        /// <summary>
        /// Counts down once per Update from refreshAfterFrames; on the frame it reaches zero the
        /// layout positions are recomputed once, as if data.RefreshAllCards had been set.
        /// </summary>
        private int frameCount = 0;

        [SerializeField]
        private int refreshAfterFrames = 1;

        [SerializeField]
        private AudioSource moveSound, noMoveSound;

        [SerializeField]
        private FloatReference moveSoundStartLoop = 0.3f;

        [SerializeField]
        private FloatReference moveSoundEndLoop = 0.4f;

        [SerializeField]
        private IntReference score, moves;

        [SerializeField]
        private LongReference totalScore;

        [SerializeField]
        private UnityEngine.Events.UnityEvent 
            onWin = new UnityEngine.Events.UnityEvent(), 
            onLoss = new UnityEngine.Events.UnityEvent();

        /// <summary>
        /// Holds one entry per applied move plus one card-less entry per timer penalty; score is
        /// summed from it, it is saved, and a resumed game replays it.
        /// </summary>
        private List<ProcessedMove> history = new List<ProcessedMove>();
        /// <summary>
        /// Each undo is counted so the move counter can charge it twice even though the undone
        /// entry leaves history.
        /// </summary>
        private int undoPerformed = 0;

        [SerializeField]
        private IntReference timeMin, timeSec;
        private float gameTime = 0f;

        /// <summary>
        /// won is set once the win condition holds; winning stays true while tableau cards remain
        /// to be auto-played, one move per winningAnimationDelay.
        /// </summary>
        private bool winning = false, won = false;

        [SerializeField]
        private float winningAnimationDelay = 0.1f;
        private float winningAnimationCountdown;

        /// <summary>
        /// Holds start and end poses and start times per card index, read by the parallel lerp job
        /// every frame after the deal.
        /// </summary>
        private MassLerpJob cardAnimation;

        /// <summary>
        /// A square screen counts as landscape.
        /// </summary>
        private bool isPortrait => Screen.width < Screen.height;

        [ContextMenu("Delete Saved Game")]
        private void DeleteSave()
        {
            GameSaves.Instance.Delete();
        }

        private void OnEnable()
        {
            // The card objects live in their own scene, which OnDisable unloads.
            cardsScene = SceneManager.CreateScene("Cards");

            // A resumed game keeps the options it was saved with, so it replays under the same rules.
            var resumed = GameSaves.Instance.Current;
            if (resumed != null)
            {
                options.Vegas = resumed.vegas;
                options.Draw3 = resumed.draw3;
                options.Hints = resumed.hints;
                options.Timer = resumed.timer;
            }

            // The two options give four rulesets: Vegas or Classic, each with or without
            // draw-three.
            Ruleset rules = options.Vegas ? 
                (options.Draw3 ? Ruleset.VegasDraw3 : Ruleset.Vegas) : 
                (options.Draw3 ? Ruleset.ClassicDraw3 : Ruleset.Classic);

            gameState = new GameState(rules);

            history.Clear();

            var layout = isPortrait ? portraitLayout : landscapeLayout;

            var cam = Camera.main;
            // Cards are spawned one unit behind the camera along its forward axis and turned 180
            // degrees about Y; during a deal the 24 undealt cards stay there until the lerp job
            // first runs.
            Vector3 startingPoint = cam.transform.position - cam.transform.forward;
            for (int i = 0; i < 52; i++)
            {
                Card c = Card.FromIndex(i);
                var card = Instantiate(cardPrefab, startingPoint, Quaternion.Euler(0, 180, 0));
                card.name = c.ToString();
                SceneManager.MoveGameObjectToScene(card.gameObject, cardsScene);
                // The UI object keeps its Card so input written to GameData can name cards rather
                // than objects.
                card.card = c;
                allCards.Add(card);
            }

            // Persistent, because the drag jobs use it across the whole game; it is freed in
            // OnDisable.
            dragPositions = new NativeArray<Vector3>(53, Allocator.Persistent);

            NativeArray<Card> decklist = new NativeArray<Card>(52, Allocator.Temp);
            for (int i = 0; i < 52; i++)
            {
                decklist[i] = Card.FromIndex(i);
            }

            // The seed comes from the save when there is one, otherwise from randomSeed. Zero
            // picks a new seed in 1..int.MaxValue-1, since Random.Range excludes the upper bound
            // for ints. Saving the seed lets a resumed game redeal the same order before replaying
            // its history.
            int seed = GameSaves.Instance?.Current?.seed ?? randomSeed.Value;
            if(seed == 0)
            {
                seed = Random.Range(1, int.MaxValue);
            }
            System.Random rng = new System.Random(seed);

            // Forward Fisher–Yates shuffle: position i swaps with a uniformly chosen j in i..51,
            // so every order can occur; when j equals i there is nothing to swap.
            for (int i = 0; i < 52; i++)
            {
                int j = rng.Next(i, 52);
                if (i == j)
                {
                    continue;
                }
                (decklist[i], decklist[j]) = (decklist[j], decklist[i]);
            }

            // Tableau i takes the next i+1 cards, so the seven tableaux take 1+2+...+7 = 28 cards
            // and decklistIndex ends at 28; the talon receives the remaining 24.
            int decklistIndex = 0;
            for (int i = 0; i < 7; i++)
            {
                var tableauZone = gameState.tableaux[i];
                tableauZone.AddRange(decklist.Slice(decklistIndex, i + 1));
                decklistIndex += i + 1;
            }
            gameState.talon.AddRange(decklist.Slice(decklistIndex));

            // Transform k of the deal array is the k-th dealt card, matching animationData[k],
            // because InitializeDealingAnimation fills its entries in the same tableau-by-tableau
            // order.
            if (!GameSaves.Instance.HasSave)
            {
                dealingAnimationTransforms = new TransformAccessArray(
                    decklist
                        .Slice(0, decklistIndex)
                        .Select(i => allCards[i].transform)
                        .ToArray()
                );
                dealingAnimationJob = new DealingAnimationJob()
                {
                    animationData = new NativeArray<DealingAnimationData>(decklistIndex, Allocator.Persistent),
                    done = new NativeArray<byte>(decklistIndex, Allocator.Persistent),
                    startTime = Time.time,
                    currentTime = Time.time
                };
                InitializeDealingAnimation(layout);
                dealingAnimationEndTime = dealingAnimationJob.startTime + 0.5f + decklistIndex * 0.1f;

                dealingAnimationJobHandle = dealingAnimationJob.Schedule(dealingAnimationTransforms);
                dealingAnimation = true;

                // The save starts with the current options, the seed and the live history list;
                // UpdateScoreAndMoves later replaces save.history with a copy.
                GameSaves.Instance.Save(new GameSave
                {
                    vegas = options.Vegas,
                    draw3 = options.Draw3,
                    hints = options.Hints,
                    timer = options.Timer,
                    seed = seed,
                    history = history
                });
                GameSaves.Instance.Save();

                gameTime = 0f;
            }
            else
            {
                var save = GameSaves.Instance.Current;
                // Replays each saved entry against the fresh deal, passing the entry's first card
                // as the action's card. Entries without cards, such as timer penalties, are only
                // re-added to history because they change the score but move nothing.
                foreach (var entry in save.history)
                {
                    if(entry.cards?.Length > 0)
                    {
                        MoveProcessor.Process(new GameAction()
                        {
                            card = entry.cards[0],
                            source = entry.from,
                            dest = entry.to
                        }, gameState);
                    }
                    history.Add(entry);
                }

                // Restores the undo count and clock so the move counter and timer continue from
                // the saved values.
                undoPerformed = save.undoPerformed;
                gameTime = save.gameTime;
            }

            // Recomputes score and moves from history and rewrites the save; for a new game this
            // stores the still empty history.
            UpdateScoreAndMoves();

            // Splits seconds into minutes and remaining seconds; for example, 135.7 s shows as 2
            // and 15.
            timeMin.Value = Mathf.FloorToInt(gameTime / 60f);
            timeSec.Value = Mathf.FloorToInt(gameTime % 60f);

            decklist.Dispose();

            // Start and end poses are set equal below, so whatever t the first lerp pass computes,
            // each card lands on its layout pose with no visible motion.
            cardAnimation = new MassLerpJob()
            {
                cards = new NativeArray<Card>(52, Allocator.Persistent),
                startTimes = new NativeArray<float>(52, Allocator.Persistent),
                startPositions = new NativeArray<Vector3>(52, Allocator.Persistent),
                startRotations = new NativeArray<float>(52, Allocator.Persistent),
                endPositions = new NativeArray<Vector3>(52, Allocator.Persistent),
                endRotations = new NativeArray<float>(52, Allocator.Persistent),
                duration = animationDuration,
                currentTime = Time.time,
            };

            // Each card's zone, and its place in that zone's list, select its layout pose; for
            // example, the third card of a four-card tableau uses CardPosition(2, 4, ...).
            NativeArray<Zone> zones = new NativeArray<Zone>(52, Allocator.Temp);
            gameState.GetZones(zones);
            for (int i = 0; i < 52; i++)
            {
                Zone z = zones[i];
                var cards = gameState.GetZone(z);
                int indexInCardsStack = cards.IndexOf(Card.FromIndex(i));
                var zoneUI = layout.GetZone(z);
                cardAnimation.startPositions[i] = cardAnimation.endPositions[i] = zoneUI.CardPosition(indexInCardsStack, cards.Count, gameState.tableauxFaceUp);
                cardAnimation.startRotations[i] = cardAnimation.endRotations[i] = zoneUI.CardRotation(indexInCardsStack, gameState.tableauxFaceUp);
            }
            zones.Dispose();

            // Arms the countdown so the layout is recomputed once, refreshAfterFrames Updates from
            // now.
            frameCount = refreshAfterFrames;

            UnityEngine.Analytics.AnalyticsEvent.GameStart(new Dictionary<string, object>
            {
                { "vegas", options.Vegas },
                { "draw 3", options.Draw3 },
                { "timer", options.Timer },
                { "hints", options.Hints },
            });
        }

        /// <summary>
        /// Fills animationData in deal order: tableau t gets t+1 consecutive entries, and column c
        /// travels from talon slot deckIndex to position c of t's stack. Each card waits
        /// delayBetweenCards times its deal index (card 27 starts after 2.7 s with the defaults)
        /// and then moves at translationSpeed. Only the last card of each tableau rotates from 180
        /// to 0; the others stay at 180. Update calls this again on a layout refresh so that
        /// targets follow the current orientation.
        /// </summary>
        private void InitializeDealingAnimation(GameZoneLayout layout)
        {
            float translationTimeInv = 1f / dealingAnimationSettings.translationSpeed;
            int tableauIndex = 0;
            int deckIndex = 0;
            for (; tableauIndex < 7; tableauIndex++)
            {
                var tableauUI = layout.tableaux[tableauIndex];
                for (int column = 0; column <= tableauIndex; column++)
                {
                    dealingAnimationJob.animationData[deckIndex] = new DealingAnimationData()
                    {
                        startDelay = dealingAnimationSettings.delayBetweenCards * deckIndex,
                        translationStart = layout.talon.CardPosition(deckIndex, 52, gameState.tableauxFaceUp),
                        translationEnd = tableauUI.CardPosition(column, column + 1, gameState.tableauxFaceUp),
                        translationSpeedInv = translationTimeInv,
                        rotationStart = 180f,
                        rotationEnd = column == tableauIndex ? 0f : 180f,
                        rotationDuration = dealingAnimationSettings.rotationDuration
                    };
                    deckIndex++;
                }
            }
        }

        /// <summary>
        /// When doLoop is false, or the clip is not playing, the clip restarts. While looping and
        /// already playing, playback jumps back to moveSoundStartLoop once it passes
        /// moveSoundEndLoop. A burst of moves, such as dealing or the auto-win, therefore repeats
        /// one segment (0.3 to 0.4 s by default) instead of restarting every frame.
        /// </summary>
        private void PlayMoveSound(bool doLoop)
        {
            if (!doLoop || !moveSound.isPlaying)
            {
                moveSound.Play();
            }
            else if (moveSound.time > moveSoundEndLoop)
            {
                moveSound.time = moveSoundStartLoop;
            }
        }

        private void Update()
        {
            // True only on the frame the countdown goes from 1 to 0; once it is zero the decrement
            // is skipped and this stays false.
            bool animationUpdateRequired = (frameCount > 0) && (--frameCount == 0);
            if (dealingAnimation)
            {
                // The job scheduled on the previous Update must finish before its done flags are
                // read or its buffers are disposed.
                dealingAnimationJobHandle.Complete();
                // The deal ends when every card has finished rotating; its buffers are freed and
                // normal play starts on the next frame.
                if (dealingAnimationJob.done.All(b => b == 1))
                {
                    dealingAnimationTransforms.Dispose();
                    dealingAnimationJob.animationData.Dispose();
                    dealingAnimationJob.done.Dispose();
                    dealingAnimation = false;
                }
                else
                {
                    dealingAnimationJob.currentTime = Time.time;
                    // A refresh rebuilds every card's deal targets from the current layout while
                    // keeping the same start time, so cards already in motion continue toward the
                    // new positions.
                    if (data.RefreshAllCards || animationUpdateRequired)
                    {
                        InitializeDealingAnimation(isPortrait ? portraitLayout : landscapeLayout);
                    }
                    // Rescheduled every frame with the new time and no dependency; the next Update
                    // or OnDisable completes it.
                    dealingAnimationJobHandle = dealingAnimationJob.Schedule(dealingAnimationTransforms, new JobHandle());

                    if (options.Audio)
                    {
                        PlayMoveSound(true);
                    }
                }
                return;
            }
            else
            {
                if(!gameOver && !PausePanel.AnyActive)
                {
                    // A timer penalty fires each time gameTime crosses a multiple of 10 s; from
                    // 9.98 to 10.01 the step goes from 0 to 1 and a card-less -2 entry is added.
                    // That entry lowers the score but does not count as a move and cannot be
                    // undone. The clock stops while the game is over or any pause panel is open.
                    int prevTimeStep = Mathf.FloorToInt(gameTime / 10f);
                    gameTime += Time.deltaTime;

                    timeMin.Value = Mathf.FloorToInt(gameTime / 60f);
                    timeSec.Value = Mathf.FloorToInt(gameTime % 60f);

                    if (options.Timer && prevTimeStep != Mathf.FloorToInt(gameTime / 10f))
                    {
                        history.Add(new ProcessedMove { scoreDelta = -2 });
                        UpdateScoreAndMoves();
                    }

                    if (GameSaves.Instance.HasSave)
                    {
                        // Keeps the saved clock current so a resumed game continues from here.
                        GameSaves.Instance.Current.gameTime = gameTime;
                    }
                }

                // Only end positions are recomputed; rotations and start times are kept, so cards
                // whose animation has already finished (t clamped to 1) jump straight to their new
                // positions.
                if (data.RefreshAllCards || animationUpdateRequired)
                {
                    NativeArray<Zone> zones = new NativeArray<Zone>(52, Allocator.Temp);
                    gameState.GetZones(zones);
                    GameZoneLayout layout = isPortrait ? portraitLayout : landscapeLayout;
                    for (int i = 0; i < 52; i++)
                    {
                        var cards = gameState.GetZone(zones[i]);
                        int indexInCardsStack = cards.IndexOf(Card.FromIndex(i));
                        cardAnimation.endPositions[i] = layout.GetZone(zones[i]).CardPosition(indexInCardsStack, cards.Count, gameState.tableauxFaceUp);
                    }
                    zones.Dispose();
                    data.RefreshAllCards = false;
                }

                // Runs when a drag starts, changes or ends. The dragged set is rebuilt from
                // scratch, and every card's sorting order is reset to 0 before the new run is
                // raised.
                if(data.draggingCard != lastDraggingCard)
                {
                    if (draggedCards.isCreated)
                    {
                        draggedCards.Dispose();
                    }
                    // Capacity 52 lets a run of any length fit.
                    draggedCards = new TransformAccessArray(52);
                    System.Array.Clear(cardIsDragged, 0, 52);
                    undraggedCardsDirty = true;

                    foreach(var card in allCards)
                    {
                        card.SortingGroup.sortingOrder = 0;
                    }

                    // Only a playable card starts a drag. The cards that ZoneAfter yields for it
                    // form the run, in that order, and are drawn above the others with sorting
                    // order 1. Otherwise draggingCard is reset to Null, so the lerp job keeps
                    // control of those cards.
                    if (data.draggingCard.IsValid && MoveValidator.IsPlayable(data.draggingCard, gameState))
                    {
                        foreach(var card in gameState.ZoneAfter(data.draggingCard))
                        {
                            draggedCards.Add(allCards[card].transform);
                            allCards[card].SortingGroup.sortingOrder = 1;
                            cardIsDragged[card] = true;
                        }
                    }
                    else
                    {
                        data.draggingCard = Card.Null;
                    }

                    // When a drag ends, the cards in the previous drag card's zone animate from
                    // wherever they are now. Their rotations start at their end values, so nothing
                    // flips. If the drop becomes a move this frame, these start positions are
                    // kept, as movedByDrag shows below.
                    if (lastDraggingCard.IsValid)
                    {
                        float startTime = Time.time;
                        foreach (var card in gameState.GetZone(lastDraggingCard))
                        {
                            cardAnimation.startPositions[card] = allCards[card].transform.position;
                            cardAnimation.startRotations[card] = cardAnimation.endRotations[card];
                            cardAnimation.startTimes[card] = startTime;
                        }
                    }

                    lastDraggingCard = data.draggingCard;
                }

                // Validate moves
                GameAction? moveProposition = null;
                // Allows at most one move per frame. Inputs are tried in this order: drop,
                // double-click, talon card click, talon recycle, and ?? keeps the first proposal
                // that is not null. Each input flag is cleared whether or not it produced the
                // move, so later inputs in the same frame are dropped.
                bool movedByDrag = false;

                // During the auto-win, one generated move is proposed every winningAnimationDelay
                // seconds; adding the delay instead of resetting the countdown keeps the pace
                // steady when a frame overshoots.
                if (winning)
                {
                    winningAnimationCountdown -= Time.deltaTime;
                    if(winningAnimationCountdown <= 0f)
                    {
                        moveProposition = MoveGenerator.GenerateFirstValidMove(gameState);
                        winningAnimationCountdown += winningAnimationDelay;
                    }
                }
                else if(!won)
                {
                    if (data.dropped)
                    {
                        moveProposition = moveProposition ?? MakeMoveFromDrop(data.dropped);
                        data.dropped = default;
                        movedByDrag = true;
                    }

                    if (data.doubleClickedCard.IsValid)
                    {
                        moveProposition = moveProposition ?? MakeMoveFromDoubleClick(data.doubleClickedCard);
                        data.doubleClickedCard = Card.Null;

                        // Only a double-click gives immediate feedback when no proposal exists
                        // yet, for example on a card with no legal target.
                        if(options.Audio && moveProposition == null)
                        {
                            noMoveSound.Play();
                        }
                    }

                    if (data.clickedCard.IsValid)
                    {
                        moveProposition = moveProposition ?? MakeMoveFromClickedTalonCard(data.clickedCard);
                        data.clickedCard = Card.Null;
                    }

                    // A talon click recycles the waste while the rules allow another recycle; once
                    // they do not, the click ends the game as a loss.
                    if (data.TalonClicked)
                    {
                        if (gameState.Rules.AllowRecycle(gameState.recyclesDone))
                        {
                            moveProposition = moveProposition ?? MakeMoveFromTalonBottomClick();
                        }
                        else if (!gameOver)
                        {
                            ProcessEndGame(score, onLoss);
                        }
                        data.TalonClicked = false;
                    }
                }

                if (!gameOver)
                {
                    if(moveProposition != null)
                    {
                        // Validation comes before any state changes, so a rejected proposal only
                        // plays the no-move sound.
                        if (MoveValidator.Validate(moveProposition.Value, gameState))
                        {
                            GameAction v = moveProposition.Value;
                            var removeCardsList = gameState.GetZone(v.source);
                            var putCardsList = gameState.GetZone(v.dest);
                            GameZoneLayout layout = isPortrait ? portraitLayout : landscapeLayout;
                            var removeCardsZone = layout.GetZone(v.source);
                            var putCardsZone = layout.GetZone(v.dest);
                            // Start poses are captured from the layout before Process changes the
                            // zones. A drop skips the source zone, whose start positions were
                            // already set to where the released cards are.
                            if (!movedByDrag)
                            {
                                UpdateLerpJob(cardAnimation.startPositions, cardAnimation.startRotations, removeCardsList, removeCardsZone);
                            }
                            UpdateLerpJob(cardAnimation.startPositions, cardAnimation.startRotations, putCardsList, putCardsZone);
                            // Process returns the record that goes into history; end poses and
                            // start times are then taken from the zone lists after the move.
                            ProcessedMove p = MoveProcessor.Process(v, gameState);
                            history.Add(p);
                            UpdatePositionsAndTimeAfterMove(removeCardsList, putCardsList, removeCardsZone, putCardsZone);
                            UpdateScoreAndMoves();
                            // May start the auto-win, finish the game with a timer bonus, or end
                            // it as a loss when no valid move remains.
                            CalculateWinAndLoss();

                            if (options.Audio)
                            {
                                // During the auto-win the sound loops through PlayMoveSound
                                // instead of restarting on every move.
                                PlayMoveSound(winning);
                            }
                        }
                        else if (options.Audio)
                        {
                            noMoveSound.Play();
                        }
                    }
                    else
                    {
                        // Hints and undo are handled only on frames without a move proposal; until
                        // then their flags stay set for a later frame.
                        if (data.HintRequested)
                        {
                            GenerateHint();
                            data.HintRequested = false;
                        }

                        if (data.UndoRequested)
                        {
                            // Undo targets the last entry that moved cards. Timer penalty entries
                            // recorded after it stay in history, so the penalty is not refunded.
                            if(history.Any(h => h.cards?.Length > 0))
                            {
                                ProcessedMove h = history.Last(h => h.cards?.Length > 0);
                                var removeCardsList = gameState.GetZone(h.from);
                                var putCardsList = gameState.GetZone(h.to);
                                GameZoneLayout layout = isPortrait ? portraitLayout : landscapeLayout;
                                var removeCardsZone = layout.GetZone(h.from);
                                var putCardsZone = layout.GetZone(h.to);
                                UpdateLerpJob(cardAnimation.startPositions, cardAnimation.startRotations, removeCardsList, removeCardsZone);
                                UpdateLerpJob(cardAnimation.startPositions, cardAnimation.startRotations, putCardsList, putCardsZone);

                                // Removes the same entry that Last picked, located again by its
                                // index.
                                history.RemoveAt(history.FindLastIndex(h => h.cards?.Length > 0));
                                MoveProcessor.Undo(h, gameState);
                                // The move counter becomes card moves plus 2 per undo: three moves
                                // followed by one undo show 2 + 2 = 4.
                                ++undoPerformed;
                                UpdatePositionsAndTimeAfterMove(removeCardsList, putCardsList, removeCardsZone, putCardsZone);
                                UpdateScoreAndMoves();

                                if (options.Audio)
                                {
                                    moveSound.Play();
                                }
                            }
                            data.UndoRequested = false;
                        }
                    }
                }
            }

            // With nothing dragged, both handles stay default, so the Complete call at the end has
            // nothing to wait for.
            JobHandle dragPositionCopyHandle = default;
            JobHandle dragTranslationJobHandle = default;
            if (draggedCards.isCreated && draggedCards.length > 0)
            {
                // Slot 0 is the target for the first dragged card: the press position plus the
                // pointer delta. The copy job writes each dragged card's current position into
                // slot index+1, and the translate job depends on it. Card k therefore aims at card
                // k-1's position from the start of this frame plus the offset, and the run trails
                // the pointer like a chain.
                dragPositions[0] = data.dragCardPressPosition + data.dragCardPositionDelta;
                DragCopyPositionsJob dragCopyJob = new DragCopyPositionsJob
                {
                    positions = dragPositions.Slice(1, draggedCards.length)
                };
                dragPositionCopyHandle = dragCopyJob.Schedule(draggedCards);
                dragTranslationJobHandle = new DragTranslateJob
                {
                    previousPositions = dragPositions.Slice(0, draggedCards.length),
                    offsetBetweenCards = dracOffsetBetweenCards,
                    maxSpeed = 1,
                    deltaTime = Time.deltaTime
                }.Schedule(draggedCards, dragPositionCopyHandle);
            }

            // Rebuilt in card-index order, with cardAnimation.cards[j] recording which card the
            // j-th transform is, because the lerp job's index counts only undragged cards. The job
            // runs once per transform, so it reads only the first j entries.
            if (undraggedCardsDirty || !undraggedCards.isCreated)
            {
                if (undraggedCards.isCreated)
                {
                    undraggedCards.Dispose();
                }
                undraggedCards = new TransformAccessArray(52);
                int j = 0;
                for (int i = 0; i < 52; i++)
                {
                    if (!cardIsDragged[i])
                    {
                        undraggedCards.Add(allCards[i].transform);
                        cardAnimation.cards[j++] = Card.FromIndex(i);
                    }                   
                }
            }
            cardAnimation.currentTime = Time.time;

            // Both jobs complete within this Update; only the deal job is left running between
            // frames.
            JobHandle animationJob = cardAnimation.Schedule(undraggedCards, new JobHandle());                
            animationJob.Complete();
            dragTranslationJobHandle.Complete();
        }

        /// <summary>
        /// The source zone comes from the per-card zone map and the destination from the drop;
        /// Update's MoveValidator.Validate call decides whether the move is legal.
        /// </summary>
        private GameAction? MakeMoveFromDrop(DropData drop)
        {
            if (!MoveValidator.IsPlayable(drop.card, gameState))
            {
                return null;
            }

            var cardZones = new NativeArray<Zone>(52, Allocator.Temp);
            gameState.GetZones(cardZones);
            var proposedMove = new GameAction()
            {
                card = drop.card,
                source = cardZones[drop.card],
                dest = drop.zone
            };
            cardZones.Dispose();
            return proposedMove;
        }

        /// <summary>
        /// Unplayable cards give null; otherwise MoveGenerator proposes a target for the card from
        /// its current zone.
        /// </summary>
        private GameAction? MakeMoveFromDoubleClick(Card card)
        {
            if (!MoveValidator.IsPlayable(card, gameState))
            {
                return null;
            }

            using (var cardZones = new NativeArray<Zone>(52, Allocator.Temp))
            {
                gameState.GetZones(cardZones);
                return MoveGenerator.GenerateMove(card, cardZones[card], gameState);
            }            
        }

        /// <summary>
        /// Clicking any talon card proposes a talon-to-waste move. The action names the card at
        /// index Count-3 with draw-three, or Count-1 otherwise, clamped to 0, and that is not
        /// necessarily the clicked card. With draw-three and 2 cards left, the index is max(0, -1)
        /// = 0. The clicked card's pending double-click is cancelled so the same click is not also
        /// read as a double-click.
        /// </summary>
        private GameAction? MakeMoveFromClickedTalonCard(Card card)
        {
            if (!gameState.talon.Contains(card))
            {
                return null;
            }

            allCards[card].InvalidateDoubleClick();

            int talonBottomIndex = Mathf.Max(0, gameState.talon.Count - (gameState.Rules.Draw3 ? 3 : 1));

            return new GameAction()
            {
                card = gameState.talon[talonBottomIndex],
                source = Zone.Talon,
                dest = Zone.Waste
            };
        }

        /// <summary>
        /// Recycling applies only when the talon is empty and the waste has cards; the action names
        /// the waste's first card and moves it to the talon.
        /// </summary>
        private GameAction? MakeMoveFromTalonBottomClick()
        {
            if (gameState.talon.Count > 0 || gameState.waste.Count == 0)
            {
                return null;
            }

            return new GameAction()
            {
                card = gameState.waste.First(),
                source = Zone.Waste,
                dest = Zone.Talon
            };
        }

        private const float animationTime = 0.2f;

        /// <summary>
        /// Shows the first generated move. When there is none, FirstOrDefault yields a default
        /// action and the Validate check decides whether anything is shown. The hint is a copy of
        /// the card object sent to the next free slot of the destination, index count in a stack
        /// that would hold count+1 cards.
        /// </summary>
        private void GenerateHint()
        {
            GameAction a = MoveGenerator.GenerateValidMoves(gameState, MoveGenerator.HintKind.All).FirstOrDefault();
            if (MoveValidator.Validate(a, gameState))
            {
                ZoneLayout layout = (isPortrait ? portraitLayout : landscapeLayout).GetZone(a.dest);
                int count = gameState.GetZone(a.dest).Count;
                var obj = Instantiate(allCards[a.card]).gameObject;
                var phantom = obj.AddComponent<HintPhantom>();
                phantom.Init(layout.CardPosition(count, count + 1, gameState.tableauxFaceUp), animationTime, a.dest.Kind == ZoneKind.Tableau);
            }
        }

        /// <summary>
        /// The score is StartScore plus a running sum of scoreDelta that is floored at zero after
        /// each step, so a deficit never carries forward: deltas +5, -10, +3 give 5, 0, 3. Moves
        /// count only entries that moved cards, plus 2 per undo. The save then receives a copy of
        /// history and the undo count, and is stored.
        /// </summary>
        private void UpdateScoreAndMoves()
        {
            score.Value = gameState.Rules.StartScore +
                history.Aggregate(0, (s, m) => Mathf.Max(0, s + m.scoreDelta));

            moves.Value = history.Count(h => h.cards?.Length > 0) + undoPerformed * 2;

            var save = GameSaves.Instance.Current;
            save.history = history.ToList();
            save.undoPerformed = undoPerformed;
            GameSaves.Instance.Save(save);
        }

        /// <summary>
        /// Writes the layout pose of every card in a zone list into the given arrays, indexed by
        /// card: the i-th card of an n-card list gets CardPosition(i, n, ...). The same helper
        /// fills both start and end poses.
        /// </summary>
        private void UpdateLerpJob(NativeArray<Vector3> positions, NativeArray<float> rotations, List<Card> cards, ZoneLayout zoneUI)
        {
            for (int i = 0; i < cards.Count; i++)
            {
                positions[cards[i]] = zoneUI.CardPosition(i, cards.Count, gameState.tableauxFaceUp);
                rotations[cards[i]] = zoneUI.CardRotation(i, gameState.tableauxFaceUp);
            }
        }

        /// <summary>
        /// Sets end poses for both zones and restarts their cards' animations from now; cards in
        /// other zones keep moving toward their existing targets.
        /// </summary>
        private void UpdatePositionsAndTimeAfterMove(List<Card> cardsFrom, List<Card> cardsTo, ZoneLayout zoneFrom, ZoneLayout zoneTo)
        {
            UpdateLerpJob(cardAnimation.endPositions, cardAnimation.endRotations, cardsFrom, zoneFrom);
            UpdateLerpJob(cardAnimation.endPositions, cardAnimation.endRotations, cardsTo, zoneTo);

            float startTime = Time.time;
            foreach (var card in cardsFrom.Concat(cardsTo))
            {
                cardAnimation.startTimes[card] = startTime;
            }
        }

        /// <summary>
        /// A win holds once won is set, or when the talon and waste are empty and every
        /// tableauxFaceUp entry is zero. If tableau cards remain, winning starts the auto-play, and
        /// each auto move calls this again until the tableaux are empty. Otherwise the game is lost
        /// when no valid move exists.
        /// </summary>
        private void CalculateWinAndLoss()
        {
            if(won || 
                (gameState.talon.Count == 0 &&
                 gameState.waste.Count == 0 &&
                 gameState.tableauxFaceUp.All(i => i == 0)
                )
            )
            {
                winning = gameState.tableaux.Any(t => t.Any());
                won = true;
                if (!winning)
                {
                    // Timer bonus for games over 30 s is round(700000 / gameTime); 200 s adds
                    // 3500, so faster wins earn more.
                    if (options.Timer && gameTime > 30)
                    {
                        score.Value += Mathf.RoundToInt(700000f / gameTime);
                    }
                    ProcessEndGame(score, onWin);                    
                }
            }
            else
            {
                var anyMove = MoveGenerator.GenerateValidMoves(gameState, MoveGenerator.HintKind.All);
                if (!anyMove.Any())
                {
                    ProcessEndGame(score, onLoss);
                }
            }
        }

        /// <summary>
        /// Vegas totals add only non-negative scores, while classic totals add the score as it is,
        /// negative or not. Deleting the save and setting gameOver stops the clock and move
        /// handling; the event fires before analytics, which reports a win when action is onWin.
        /// </summary>
        private void ProcessEndGame(int score, UnityEngine.Events.UnityEvent action)
        {
            if (options.Vegas)
            {
                totalScore.Value = GameSaves.Instance.totalVegasScore += Mathf.Max(score, 0);
            }
            else
            {
                totalScore.Value = GameSaves.Instance.totalClassicScore += score;
            }

            GameSaves.Instance.Delete();
            gameOver = true;
            action.Invoke();

            string gameKind = options.Vegas ? "vegas" : "classic";
            UnityEngine.Analytics.AnalyticsEvent.GameOver(gameKind, new Dictionary<string, object>
            {
                { "score", score },
                { "time", gameTime },
                { "win", action == onWin }
            });
        }

        private void OnDisable()
        {
            // Unloading the scene removes the card objects; allCards only drops its references.
            SceneManager.UnloadSceneAsync(cardsScene);
            allCards.Clear();
            dragPositions.Dispose();
            if (draggedCards.isCreated)
            {
                draggedCards.Dispose();
            }
            // The deal job may still be scheduled if the component is disabled mid-deal.
            if (dealingAnimation)
            {
                // The job scheduled by the last Update must finish before its buffers are freed.
                dealingAnimationJobHandle.Complete();
                dealingAnimationTransforms.Dispose();
                dealingAnimationJob.animationData.Dispose();
                dealingAnimationJob.done.Dispose();
                dealingAnimation = false;
            }
            if (undraggedCards.isCreated)
            {
                undraggedCards.Dispose();
            }
            // These six arrays were allocated in OnEnable and are freed here on every disable.
            cardAnimation.cards.Dispose();
            cardAnimation.startTimes.Dispose();
            cardAnimation.startPositions.Dispose();
            cardAnimation.startRotations.Dispose();
            cardAnimation.endPositions.Dispose();
            cardAnimation.endRotations.Dispose();

            if (GameSaves.Instance.HasSave)
            {
                GameSaves.Instance.Save();
            }
        }

        /// <summary>
        /// Writes the save when the application loses focus, so progress survives if the app is
        /// closed in the background.
        /// </summary>
        private void OnApplicationFocus(bool focus)
        {
            if(!focus && GameSaves.Instance.HasSave)
            {
                GameSaves.Instance.Save();
            }
        }

        /// <summary>
        /// Each card waits startDelay, then slides from translationStart to translationEnd over
        /// distance × translationSpeedInv seconds (10 units at speed 20 take 0.5 s), then rotates
        /// about Y over rotationDuration. Negative elapsed time clamps to 0, so waiting cards sit
        /// at their start. done[index] becomes 1 once rotation completes, and Update ends the deal
        /// when every entry is 1.
        /// </summary>
        private struct DealingAnimationJob : IJobParallelForTransform
        {
            [ReadOnly]
            public NativeArray<DealingAnimationData> animationData;

            public NativeArray<byte> done;

            public float startTime;
            public float currentTime;

            public void Execute(int index, TransformAccess transform)
            {
                float t = currentTime - startTime - animationData[index].startDelay;

                Vector3 start = animationData[index].translationStart;
                Vector3 end = animationData[index].translationEnd;
                float translationTime = Vector3.Distance(start, end) * animationData[index].translationSpeedInv;
                float translationT = Mathf.Clamp01(t / translationTime);
                t -= translationTime;

                float rotT = Mathf.Clamp01(t / animationData[index].rotationDuration);

                transform.position = Vector3.Lerp(
                    start,
                    end,
                    translationT
                );

                transform.rotation = Quaternion.Euler(
                    0f,
                    Mathf.Lerp(
                        animationData[index].rotationStart,
                        animationData[index].rotationEnd,
                        rotT
                    ),
                    0f
                );

                done[index] = (byte)(rotT >= 1f ? 1 : 0);
            }
        }

        /// <summary>
        /// Precomputed per-card deal parameters; speed is stored as its inverse and Execute
        /// multiplies the distance by it.
        /// </summary>
        private struct DealingAnimationData
        {
            public float startDelay;
            public Vector3 translationStart;
            public Vector3 translationEnd;
            public float rotationStart;
            public float rotationEnd;
            public float translationSpeedInv;
            public float rotationDuration;
        }

        /// <summary>
        /// Timing for the deal, editable in the Inspector.
        /// </summary>
        [System.Serializable]
        private struct DealingAnimationSettings
        {
            public float delayBetweenCards;
            public float translationSpeed;
            public float rotationDuration;
        }

        /// <summary>
        /// Per-card lerp job: t is the time since the card's start divided by duration, clamped to
        /// 0..1. The job index is mapped through cards to a card index for every pose array.
        /// </summary>
        private struct MassLerpJob : IJobParallelForTransform
        {
            [ReadOnly]
            public NativeArray<Card> cards;

            [ReadOnly]
            public NativeArray<Vector3> startPositions;

            [ReadOnly]
            public NativeArray<Vector3> endPositions;

            [ReadOnly]
            public NativeArray<float> startRotations;

            [ReadOnly]
            public NativeArray<float> endRotations;

            [ReadOnly]
            public NativeArray<float> startTimes;

            public float currentTime;
            public float duration;

            public void Execute(int index, TransformAccess transform)
            {
                int i = cards[index];
                float t = Mathf.Clamp01((currentTime - startTimes[i]) / duration); 
                float lift = t * (1f - t);

                // go halfway up, so lets add the curve as
                // at 0 => 0
                // at 0.5 => 1
                lift = Mathf.Clamp01(lift * 10f);

                // t(1-t) peaks at 0.25, so after ×10 and the clamp the lift is 1 for t between
                // about 0.11 and 0.89 and falls to 0 at both ends; the card stays one unit along
                // -Z for most of the move.
                transform.position = Vector3.LerpUnclamped(startPositions[i], endPositions[i], t) + Vector3.back * lift;
                
                transform.rotation = Quaternion.Euler(
                    0f,
                    Mathf.LerpUnclamped(startRotations[i], endRotations[i], t),
                    0
                );
            }
        }

        /// <summary>
        /// Moves each dragged card toward the position of the card ahead of it (or the pointer
        /// target for index 0) plus offsetBetweenCards.
        /// </summary>
        private struct DragTranslateJob : IJobParallelForTransform
        {
            [ReadOnly]
            public NativeSlice<Vector3> previousPositions;
            public Vector3 offsetBetweenCards;
            public int currentHistoryPointer;
            public float maxSpeed;
            public float deltaTime;

            public void Execute(int index, TransformAccess transform)
            {
                Vector3 target = offsetBetweenCards + previousPositions[index];

                // rate limit the movement of the cards
                Vector3 move = target - transform.position;
                float maxDisplacement = maxSpeed * deltaTime;
                // When the gap exceeds maxSpeed × deltaTime, move is blended toward a vector of
                // that length using the ratio limit/gap. A gap of 2 with a limit of 0.02 gives a
                // ratio of 0.01 and a step of 2×0.99 + 0.02×0.01 = 1.9802. Smaller gaps are closed
                // in one step.
                if(move.magnitude > maxDisplacement)
                {
                    move = Vector3.Lerp(move, move.normalized * maxDisplacement, maxDisplacement / move.magnitude);
                }
                transform.position += move;
            }
        }

        /// <summary>
        /// Records each dragged card's position before the translate job moves it, giving every
        /// follower this frame's position of the card ahead.
        /// </summary>
        private struct DragCopyPositionsJob : IJobParallelForTransform
        {
            public NativeSlice<Vector3> positions;

            public void Execute(int index, TransformAccess transform)
            {
                positions[index] = transform.position;
            }
        }
    }
}
