/*
 * Tests the card rules on a bare GameState. MoveValidator decides whether a move is legal, and
 * MoveProcessor applies it and returns a record that Undo reverses. MoveGenerator lists legal
 * moves in a fixed order, and HintKind flags add more kinds of move. Each test starts from Table,
 * places cards by hand and builds GameActions with Mv. It then checks legality, scores, undo and
 * move order under the Classic, Vegas and draw-three rulesets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Klondike.Rules;
using Xunit;
using Hint = Klondike.Rules.MoveGenerator.HintKind;

namespace Klondike.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// Short aliases for the four suits; a foundation is found by casting its suit to int.
        /// </summary>
        private const Suit H = Suit.Hearts, D = Suit.Diamonds, C = Suit.Clubs, S = Suit.Spades;

        /// <summary>
        /// Builds a card from rank and suit, with the ace as 1 and the king as 13.
        /// </summary>
        private static Card K(int rank, Suit suit) => new Card(rank, suit);

        private static GameAction Mv(Card card, Zone source, Zone dest) =>
            new GameAction { card = card, source = source, dest = dest };

        // Empty table with every tableau fully face up.
        private static GameState Table(Ruleset rules)
        {
            var g = new GameState(rules);
            // tableauxFaceUp holds, for each column, the index of its first face-up card. Clearing
            // it to 0 therefore leaves nothing face down, while 1 in a two-card column hides the
            // bottom card.
            Array.Clear(g.tableauxFaceUp, 0, 7);
            return g;
        }

        private static string Snap(GameState g)
        {
            // Writes each card as its int value so two snapshots can be compared as plain strings,
            // in the order tableaux, foundations, talon, waste, then the face-up indexes.
            Func<List<Card>, string> z = l => string.Join(",", l.Select(c => (int)c));
            return string.Join("|", g.tableaux.Concat(g.foundations).Select(z)) + "|" + z(g.talon) + "|" + z(g.waste)
                + "|" + string.Join(",", g.tableauxFaceUp);
        }

        [Fact]
        public void ProcessThenUndo_RestoresTable_AndScoresFollowRuleset()
        {
            // In Classic, the run move that turns up the ace scores 5, and the ace to its
            // foundation scores 10. Vegas gives 0 and 5 for the same moves.
            foreach (var (rules, expected) in new[] { (Ruleset.Classic, new[] { 5, 10 }), (Ruleset.Vegas, new[] { 0, 5 }) })
            {
                var g = Table(rules);
                g.tableaux[0].AddRange(new[] { K(1, C), K(7, H), K(6, S) });
                g.tableauxFaceUp[0] = 1;
                g.tableaux[1].Add(K(8, C));
                var before = Snap(g);

                // Naming 7H moves it together with 6S above it onto 8C, and the ace left behind
                // turns face up.
                var run = Mv(K(7, H), Zone.Tableau(0), Zone.Tableau(1));
                Assert.True(MoveValidator.Validate(run, g));
                var p1 = MoveProcessor.Process(run, g);
                Assert.True(p1.tableauUncovered);
                Assert.Equal(0, g.tableauxFaceUp[0]);
                Assert.Equal(new[] { K(8, C), K(7, H), K(6, S) }, g.tableaux[1]);

                var ace = Mv(K(1, C), Zone.Tableau(0), Zone.Foundation(C));
                Assert.True(MoveValidator.Validate(ace, g));
                var p2 = MoveProcessor.Process(ace, g);
                Assert.False(p2.tableauUncovered);
                Assert.Equal(expected, new[] { p1.scoreDelta, p2.scoreDelta });

                // Undoing in the reverse order of processing restores the first snapshot exactly.
                MoveProcessor.Undo(p2, g);
                MoveProcessor.Undo(p1, g);
                Assert.Equal(before, Snap(g));
            }
        }

        [Fact]
        public void Tableau_TakesOtherColourOneLower_AndOnlyKingOnEmpty()
        {
            var g = Table(Ruleset.Classic);
            g.tableaux[0].Add(K(8, C));
            Func<Card, int, bool> fromWaste = (card, t) =>
            {
                g.waste.Clear();
                g.waste.Add(card);
                return MoveValidator.Validate(Mv(card, Zone.Waste, Zone.Tableau(t)), g);
            };
            // On 8C only a red 7 fits, so the same colour, or a rank one too low or one too high,
            // is refused. The empty column 1 takes a king but not a queen.
            Assert.True(fromWaste(K(7, H), 0));
            Assert.True(fromWaste(K(7, D), 0));
            Assert.False(fromWaste(K(7, S), 0));
            Assert.False(fromWaste(K(6, H), 0));
            Assert.False(fromWaste(K(9, H), 0));
            Assert.True(fromWaste(K(13, H), 1));
            Assert.False(fromWaste(K(12, H), 1));

            // A face-down card cannot leave its tableau.
            g.tableaux[2].AddRange(new[] { K(7, D), K(13, S) });
            g.tableauxFaceUp[2] = 1;
            // 7D lies below the first face-up index of 1, so it is face down and cannot move.
            Assert.False(MoveValidator.Validate(Mv(K(7, D), Zone.Tableau(2), Zone.Tableau(0)), g));
        }

        [Fact]
        public void Foundation_TakesSameSuitOneHigher_OnlyLastCardOfZone()
        {
            var g = Table(Ruleset.Classic);
            g.foundations[(int)H].AddRange(new[] { K(1, H), K(2, H) });
            Func<Card, Suit, bool> fromWaste = (card, f) =>
            {
                g.waste.Clear();
                g.waste.Add(card);
                return MoveValidator.Validate(Mv(card, Zone.Waste, Zone.Foundation(f)), g);
            };
            // Hearts holding the ace and 2 take only the 3 of hearts, and the empty spades
            // foundation takes its ace.
            Assert.True(fromWaste(K(3, H), H));
            Assert.False(fromWaste(K(3, D), H));
            Assert.False(fromWaste(K(4, H), H));
            Assert.True(fromWaste(K(1, S), S));

            g.tableaux[0].AddRange(new[] { K(3, H), K(8, C) });
            var three = Mv(K(3, H), Zone.Tableau(0), Zone.Foundation(H));
            // 3H under 8C is refused until 8C is removed and 3H becomes the last card of its
            // column.
            Assert.False(MoveValidator.Validate(three, g));
            g.tableaux[0].RemoveAt(1);
            Assert.True(MoveValidator.Validate(three, g));
        }

        /// <summary>
        /// Each case gives the number of cards drawn and the score change of each recycle allowed
        /// in four rounds. Classic charges 100 each time, and Classic draw three makes the first
        /// two recycles free and then charges 20. Vegas draw one allows no recycle, and Vegas draw
        /// three allows two free ones.
        /// </summary>
        [Theory]
        [InlineData("Classic", 1, new[] { -100, -100, -100, -100 })]
        [InlineData("ClassicDraw3", 3, new[] { 0, 0, -20, -20 })]
        [InlineData("Vegas", 1, new int[0])]
        [InlineData("VegasDraw3", 3, new[] { 0, 0 })]
        public void DrawAndRecycle_FollowRuleset(string name, int drawn, int[] penalties)
        {
            var g = Table((Ruleset)typeof(Ruleset).GetField(name).GetValue(null));
            g.talon.AddRange(new[] { K(1, H), K(2, H), K(3, H), K(4, H) });
            var deltas = new List<int>();
            for (int round = 0; round < 4; ++round)
            {
                // The talon's top is its end, so the action names the deepest card of the draw:
                // talon[3] when drawing one, talon[1] when drawing three.
                var draw = Mv(g.talon[4 - drawn], Zone.Talon, Zone.Waste);
                Assert.True(MoveValidator.Validate(draw, g));
                MoveProcessor.Process(draw, g);
                Assert.Equal(drawn, g.waste.Count);
                var recycle = Mv(g.waste[0], Zone.Waste, Zone.Talon);
                Assert.False(MoveValidator.Validate(recycle, g)); // talon not empty yet

                // Moving the rest of the talon onto the waste, reversed, puts all four cards there
                // in draw order with the talon empty, as after a full pass.
                g.waste.AddRange(Enumerable.Reverse(g.talon));
                g.talon.Clear();
                // A recycle must name waste[0], the bottom card, so naming the top card waste[3]
                // is refused.
                Assert.False(MoveValidator.Validate(Mv(g.waste[3], Zone.Waste, Zone.Talon), g));
                // A refused recycle ends the rounds, so deltas holds only the recycles the ruleset
                // allows.
                if (!MoveValidator.Validate(recycle, g))
                {
                    break;
                }
                deltas.Add(MoveProcessor.Process(recycle, g).scoreDelta);
                // Recycling turns the waste back into the talon in its first order, so the next
                // round draws the same cards.
                Assert.Equal(new[] { K(1, H), K(2, H), K(3, H), K(4, H) }, g.talon);
            }
            Assert.Equal(penalties, deltas);
        }

        [Fact]
        public void GenerateValidMoves_KeepsOrder_AndFirstValidMoveAgrees()
        {
            var g = Table(Ruleset.Classic);
            g.tableaux[0].Add(K(1, S));
            g.tableaux[1].Add(K(7, C));
            g.tableaux[2].AddRange(new[] { K(12, D), K(5, C) });
            g.tableauxFaceUp[2] = 1;
            g.tableaux[3].Add(K(6, D));
            g.tableaux[4].Add(K(13, H)); // a king alone in its column is not offered
            g.waste.Add(K(6, H));
            g.talon.Add(K(2, D));

            // The expected order is: the ace to its foundation, the waste 6H onto 7C, 5C onto 6D
            // (which turns QD up), 6D onto 7C (which empties its column), then the talon draw,
            // which is listed only with IncludeDrawAndRecycle.
            var expected = new[]
            {
                Mv(K(1, S), Zone.Tableau(0), Zone.Foundation(S)),
                Mv(K(6, H), Zone.Waste, Zone.Tableau(1)),
                Mv(K(5, C), Zone.Tableau(2), Zone.Tableau(3)),
                Mv(K(6, D), Zone.Tableau(3), Zone.Tableau(1)),
                Mv(K(2, D), Zone.Talon, Zone.Waste),
            };
            Assert.Equal(expected.Take(4), MoveGenerator.GenerateValidMoves(g).ToArray());
            Assert.Equal(expected, MoveGenerator.GenerateValidMoves(g, Hint.IncludeDrawAndRecycle).ToArray());

            // Applying the first move up to eight times checks, at each state, that
            // GenerateFirstValidMove returns the head of the full list, or nothing when the list
            // is empty.
            for (int step = 0; step < 8; ++step)
            {
                var all = MoveGenerator.GenerateValidMoves(g, Hint.All).ToArray();
                var first = MoveGenerator.GenerateFirstValidMove(g, Hint.All);
                Assert.Equal(all.Length > 0, first.HasValue);
                if (!first.HasValue)
                {
                    break;
                }
                Assert.Equal(all[0], first.Value);
                MoveProcessor.Process(first.Value, g);
            }
        }

        [Fact]
        public void GenerateValidMoves_FoundationAndFreeTableauMovesOnlyWithFlags()
        {
            var g = Table(Ruleset.Classic);
            g.foundations[(int)H].AddRange(new[] { K(1, H), K(2, H) });
            g.tableaux[0].Add(K(3, S));
            g.tableaux[1].AddRange(new[] { K(9, S), K(8, H), K(7, C) });
            g.tableaux[2].Add(K(9, C));

            // With no flags nothing is offered here. 2H could only come back from its foundation,
            // and moving 8H with 7C off 9S would turn no card and empty no column.
            Assert.Empty(MoveGenerator.GenerateValidMoves(g));
            Assert.Null(MoveGenerator.GenerateFirstValidMove(g));
            var fromFoundation = Mv(K(2, H), Zone.Foundation(H), Zone.Tableau(0));
            var split = Mv(K(8, H), Zone.Tableau(1), Zone.Tableau(2));
            // Each flag adds only its own move: 2H back onto 3S, or the 8H run onto 9C.
            Assert.Equal(new[] { fromFoundation }, MoveGenerator.GenerateValidMoves(g, Hint.AllowMoveFromFoundation));
            Assert.Equal(new[] { split }, MoveGenerator.GenerateValidMoves(g, Hint.AllowFreeMoveBetweenTableaux));
            Assert.Equal(split, MoveGenerator.GenerateFirstValidMove(g, Hint.AllowFreeMoveBetweenTableaux));
        }

        [Fact]
        public void HintAll_OffersDrawOrRecycle_WhenNothingElseIsLeft()
        {
            var g = Table(Ruleset.Classic);
            g.talon.Add(K(5, H));
            // A lone talon card gives no move by default, but All offers the draw and then, once
            // the card is drawn, the recycle.
            Assert.Null(MoveGenerator.GenerateFirstValidMove(g));
            var draw = Mv(K(5, H), Zone.Talon, Zone.Waste);
            Assert.Equal(new[] { draw }, MoveGenerator.GenerateValidMoves(g, Hint.All));
            Assert.Equal(draw, MoveGenerator.GenerateFirstValidMove(g, Hint.All));

            MoveProcessor.Process(draw, g);
            var recycle = Mv(K(5, H), Zone.Waste, Zone.Talon);
            Assert.Equal(recycle, MoveGenerator.GenerateFirstValidMove(g, Hint.All));
            Assert.Equal(new[] { recycle }, MoveGenerator.GenerateValidMoves(g, Hint.All));

            var vegas = Table(Ruleset.Vegas);
            vegas.waste.Add(K(5, H));
            // Vegas draw one allows no recycle, so an empty talon with one waste card yields no
            // move even under All.
            Assert.Null(MoveGenerator.GenerateFirstValidMove(vegas, Hint.All));
        }
    }
}
