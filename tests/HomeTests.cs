/*
 * Covers the home-screen commands around a game: new, continue, restart and quit. The tests check
 * what these commands do to the save in GameSaves, the seed and the clock, and which ad and
 * analytics lines reach the console. Each test plays a few moves, leaves through home and checks
 * that the game comes back, is replaced or is dealt again.
 */
using System.Text.RegularExpressions;
using Klondike.Example;
using Klondike.GameUI;
using Xunit;
using static Klondike.Tests.TestUtil;

namespace Klondike.Tests
{
    public class HomeTests
    {
        [Fact]
        public void NewGameDealsAFreshSeedAndDropsTheSave()
        {
            var host = NewGame(1);
            var (seed, dealt) = (host.seed.Value, Board(host.Render()));
            host.Command("tap talon");
            host.Command("home");
            // Going home after one move leaves a save that holds that single history entry.
            Assert.Single(GameSaves.Instance.Current.history);
            // New picks a different seed, saves it and clears the history, and the talon is full
            // again.
            host.Command("new");
            Assert.NotEqual(seed, host.seed.Value);
            Assert.Equal(host.seed.Value, GameSaves.Instance.Current.seed);
            Assert.Empty(GameSaves.Instance.Current.history);
            Assert.NotEqual(dealt, Board(host.Render()));
            Assert.Equal((24, 0), (State.talon.Count, State.waste.Count));
        }

        [Fact]
        public void HalfPlayedGameComesBackThroughContinueAfterHomeAndAfterARestart()
        {
            var host = NewGame(28, "vegas on");
            host.Command("drag 6S t4");
            host.Command("tap talon");
            host.Command("wait 3");
            var (played, time) = (Played(host), host.timeSec.Value);
            // Played joins score, moves and board text so that one comparison covers all three;
            // here it starts with score -52 and 2 moves.
            Assert.Equal("-52 2 ", played.Substring(0, 6));
            host.Command("home");
            host.Command("continue");
            Assert.Equal(played, Played(host));
            // The clock may gain one second across home and continue.
            Assert.InRange(host.timeSec.Value, time, time + 1);
            host.Command("wait 3");
            time = host.timeSec.Value;
            host.Command("quit");
            Assert.True(host.Quit);
            // A new host is built after quit, so continue has to bring the game back from what was
            // saved.
            host = Restart();
            host.Command("continue");
            Assert.Equal(played, Played(host));
            Assert.InRange(host.timeSec.Value, time, time + 1);
        }

        private static string Played(Host host) =>
            $"{host.score.Value} {host.moves.Value} {Board(host.Render())}";

        [Fact]
        public void RestartDealsTheSameSeedFromTheStart()
        {
            var host = NewGame(1);
            var dealt = host.Render();
            host.Command("tap talon");
            host.Command("drag JC t7");
            host.Command("home");
            host.Command("restart");
            // Restart deals the same seed again, so the screen matches the deal before any move.
            Assert.Equal(dealt, host.Render());
        }

        [Fact]
        public void AdsShowOnEveryHomeVisitAndEveryThirdGameStartWithAnalyticsForStartAndEnd()
        {
            var host = FirstStart();
            string Run(string command) => Console(() => host.Command(command));
            int Ads(string output) => Regex.Matches(output, @"\[Ad\] interstitial shown").Count;

            // The first new start shows no ad; going home then shows one, and continue shows none.
            var output = Run("new");
            Assert.Equal(0, Ads(output));
            Assert.Contains("[Analytics] gameStart vegas=False draw 3=False timer=False hints=False", output);
            Assert.Equal(1, Ads(Run("home")));
            Assert.Equal(0, Ads(Run("continue")));
            // Starts 2 and 3 each follow a won game that logs a gameOver win line. Only the third
            // start shows an ad, and the home visit after it shows one again.
            for (int start = 2; start <= 3; start++)
            {
                NearlyWon();
                output = Run("double KD");
                Assert.Matches(@"\[Analytics\] gameOver classic score=\d+ time=[\d.]+ win=True", output);
                output = Run("new");
                Assert.Equal(start == 3 ? 1 : 0, Ads(output));
                Assert.Contains("[Analytics] gameStart", output);
            }
            Assert.Equal(1, Ads(Run("home")));
        }

        [Fact]
        public void QuitEndsTheProgram()
        {
            var host = FirstStart();
            host.Command("quit");
            Assert.True(host.Quit);
        }
    }
}
