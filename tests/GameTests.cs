/*
 * Plays whole games through text commands on a host, then checks the rendered screen, the shared
 * State and the host's counters. Each test builds a game with NewGame, passing a number and
 * sometimes a setting command. It then sends commands such as tap, drag, double, hint, undo, wait,
 * pause and rotate. Results are read back with Pos for screen positions, Board for board text and
 * Console for console output.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Klondike.Example;
using Xunit;
using static Klondike.Tests.TestUtil;

namespace Klondike.Tests
{
    public class GameTests
    {
        [Fact]
        public void SeededDealShowsOneFaceUpCardPerColumnAndRepeats()
        {
            // Seven columns of 1 to 7 cards use 28 of the 52 cards, which leaves 24 in the talon.
            var host = NewGame(7);
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7 }, State.tableaux.Select(t => t.Count));
            Assert.Equal(24, State.talon.Count);
            var screen = host.Render();
            // Only the last card of each column is face up, so 28 - 7 = 21 hidden tableau cards
            // each give one "##" match, and one more match appears elsewhere on the screen.
            Assert.Equal(21 + 1, Regex.Matches(screen, "##").Count);
            for (int i = 0; i < 7; i++)
                Assert.Equal((7 + i, 8 * i), Pos(host, Host.CardName(State.tableaux[i].Last())));
            Assert.Equal(screen, NewGame(7).Render());
        }

        [Fact]
        public void TalonDrawsOneOrThreeRecyclesAndEndsVegasWithNoRecycleLeft()
        {
            var host = NewGame(1, "draw3 on");
            host.Command("tap talon");
            Assert.Equal((21, 3), (State.talon.Count, State.waste.Count));
            // Seven more taps empty the talon (8 draws of 3 = 24), and the ninth tap recycles all
            // 24 cards, leaving the waste empty.
            for (int i = 0; i < 8; i++)
                host.Command("tap talon");
            Assert.Equal((24, 0), (State.talon.Count, State.waste.Count));

            host = NewGame(1, "vegas on");
            host.Command("tap talon");
            Assert.Equal((23, 1), (State.talon.Count, State.waste.Count));
            for (int i = 0; i < 23; i++)
                host.Command("tap talon");
            Assert.DoesNotContain("No moves left", host.Render());
            // Twenty-four taps moved the whole talon to the waste, so this 25th tap cannot recycle
            // under Vegas draw one and brings up the message. A further tap then writes no
            // gameOver event to the console.
            host.Command("tap talon");
            Assert.Contains("No moves left", host.Render());
            Assert.DoesNotContain("gameOver", Console(() => host.Command("tap talon")));
        }

        [Fact]
        public void DragMovesTheRunAboveTheCardOrNothing()
        {
            var host = NewGame(28);
            var dealt = Board(host.Render());
            // The queen does not fit on column 5, so the board stays exactly as dealt.
            host.Command("drag QC t5");
            Assert.Equal(dealt, Board(host.Render()));
            host.Command("drag 6S t4");
            // 6S first lands on 7H in column 4. Dragging 7H then carries 6S onto 8C, each card one
            // row below the card it covers. Column names start at t1, so t6 is tableaux[5].
            host.Command("drag 7H t6");
            var (row, col) = Pos(host, "8C");
            Assert.Equal((row + 1, col), Pos(host, "7H"));
            Assert.Equal((row + 2, col), Pos(host, "6S"));
            Assert.Equal(new[] { "8C", "7H", "6S" }, State.tableaux[5].TakeLast(3).Select(Host.CardName));
        }

        [Fact]
        public void DoubleClickSendsAnAceHome()
        {
            var host = NewGame(5);
            var f1 = Pos(host, "f1");
            host.Command("double AH");
            Assert.Equal(f1, Pos(host, "AH"));
            Assert.Equal("AH", Host.CardName(State.foundations[0].Single()));
        }

        [Fact]
        public void HintShowsAPhantomAtTheDestinationOfALegalMove()
        {
            var host = NewGame(28);
            var (seven, six) = (Pos(host, "7H"), Pos(host, "6S"));
            host.Command("hint");
            Assert.Equal((seven.row + 1, seven.col), Pos(host, "*6S"));
            Assert.Equal(six, Pos(host, "6S"));
        }

        [Fact]
        public void UndoTakesBackTheLastMove()
        {
            var host = NewGame(28);
            var dealt = Board(host.Render());
            host.Command("drag 6S t4");
            Assert.NotEqual(dealt, Board(host.Render()));
            // Undo restores the board and the score, yet the move counter reads 2, so the undo
            // counts as a move.
            host.Command("undo");
            Assert.Equal(dealt, Board(host.Render()));
            Assert.Equal((0, 2), (host.score.Value, host.moves.Value));
        }

        [Fact]
        public void ScoreMovesAndTimerFollowTheRules()
        {
            var host = NewGame(1, "timer on");
            host.Command("tap talon");
            Assert.Equal((0, 1), (host.score.Value, host.moves.Value));
            host.Command("drag JC t7");
            Assert.Equal((5, 2), (host.score.Value, host.moves.Value));
            // With the timer on, ten seconds take the score from 5 to 3, and the clock shows a
            // time in the teens.
            host.Command("wait 10");
            var screen = host.Render();
            Assert.Contains("Score: 3", screen);
            Assert.Contains("Moves: 2", screen);
            Assert.Matches(@"\b00:1\d\b", screen);
        }

        [Fact]
        public void PauseStopsTheClock()
        {
            var host = NewGame(1);
            host.Command("pause");
            int paused = host.timeSec.Value;
            host.Command("wait 5");
            Assert.Equal(paused, host.timeSec.Value);
            host.Command("resume");
            host.Command("wait 5");
            Assert.InRange(host.timeSec.Value, paused + 5, paused + 6);
        }

        [Fact]
        public void WonGamePlaysOutTheRestAndReportsTheWin()
        {
            var host = NewGame(1);
            NearlyWon();
            host.Command("double KD");
            Assert.All(State.foundations, f => Assert.Equal(13, f.Count));
            var screen = host.Render();
            // Every column is empty after the play-out, so the top line shows the four kings in
            // the order hearts, diamonds, clubs, spades, and the next line shows only column
            // labels.
            Assert.Matches(@"(?m)^KH +KD +KC +KS +waste +talon\r?$", screen);
            Assert.Matches(@"(?m)^t1 +t2 +t3 +t4 +t5 +t6 +t7\r?$", screen);
            Assert.Contains("You won!", screen);
        }

        [Fact]
        public void RotateLaysTheTableOutTheOtherWay()
        {
            var host = NewGame(1);
            Assert.Equal(Pos(host, "f1").row, Pos(host, "f4").row);
            Assert.True(Pos(host, "4C").row > Pos(host, "f1").row);
            host.Command("rotate");
            // Once rotated, f1 moves onto the row of 4C and to its right, with f4 below it. A
            // second rotate brings back the first layout.
            Assert.Equal(Pos(host, "f1").row, Pos(host, "4C").row);
            Assert.True(Pos(host, "f4").row > Pos(host, "f1").row);
            Assert.True(Pos(host, "f1").col > Pos(host, "4C").col);
            host.Command("rotate");
            Assert.Equal(Pos(host, "f1").row, Pos(host, "f4").row);
        }

        [Fact]
        public void BackgroundAndAudioOptionsApply()
        {
            var host = NewGame(1);
            Assert.Contains("background #196633, music on", host.Render());
            host.Command("option background 2");
            host.Command("option audio off");
            Assert.Contains("background #7F1919, music off", host.Render());
        }
    }
}
