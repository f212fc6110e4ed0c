/*
 * Checks how finished games reach the leaderboards: a game over reports scores without printing
 * any leaderboard, and the leaderboard command from Home shows them. Each test starts through
 * FirstStart, sets the score variables on the Host, raises gameOver with the console captured,
 * then reads the fake Social.Active's recorded Scores alongside the host's submitScore flag, which
 * stays true while a score is still pending. The reportFails and signInFails switches on the fake
 * make reports or sign-in fail, so the pending paths can be driven.
 */
using System;
using System.Collections.Generic;
using Klondike.Example;
using Klondike.GameUI;
using Klondike.Social;
using UnityEngine;
using Xunit;

using static Klondike.Tests.TestUtil;

namespace Klondike.Tests
{
    using Social = UnityEngine.Social;

    public class SocialTests
    {
        /// <summary>
        /// Leaderboard ids as they appear in the printed [Leaderboard] lines and as keys of
        /// Social.Active.Scores.
        /// </summary>
        private const string ClassicTotal = SocialManager.LeaderboardId.TotalScoreClassic;
        private const string ClassicBest = SocialManager.LeaderboardId.BestScoreClassic;
        private const string VegasTotal = SocialManager.LeaderboardId.TotalScoreVegas;

        /// <summary>A Classic game that ends with these scores, announced as Game's onWin and onLoss do.</summary>
        private static string ClassicGameOver(Host host, int score, long total)
        {
            // Vegas is switched off before dealing, so the game over that follows is reported to
            // the Classic boards.
            host.Command("option vegas off");
            host.Command("new");
            // The scores are set after "new", so these are the values the game over announces.
            host.score.Value = score;
            host.totalScore.Value = total;
            // Only what is printed while gameOver is raised is returned, so callers can check that
            // no [Leaderboard] line appears at the end of a game.
            return Console(host.gameOver.Raise);
        }

        /// <summary>
        /// Goes Home first and then asks for the leaderboard; the captured output holds one
        /// [Leaderboard] line per board shown.
        /// </summary>
        private static string Leaderboard(Host host) => Console(() =>
        {
            host.Command("home");
            host.Command("leaderboard");
        });

        [Fact]
        public void GameOver_ReportsWithoutBoards_AndLeaderboardShowsThem_VegasOnlyItsTotal()
        {
            var host = FirstStart();
            // The stored Vegas total is what the loss reports, as the asserts below expect 30.
            GameSaves.Instance.totalVegasScore = 30;
            host.Command("option vegas on");
            host.Command("new");
            // Vegas allows no recycle: drawing the whole talon, then tapping it empty, loses.
            string atEnd = Console(() =>
            {
                // At most 30 taps, stopping as soon as the result reads "No moves left".
                for (int i = 0; i < 30 && host.result.Value != "No moves left"; i++)
                    host.Command("tap talon");
            });
            Assert.Equal("No moves left", host.result.Value);
            Assert.DoesNotContain("[Leaderboard]", atEnd);
            // Only the Vegas total board receives a score from the Vegas loss.
            Assert.Equal(new Dictionary<string, long> { [VegasTotal] = 30 }, Social.Active.Scores);
            Assert.False(host.submitScore.Value);
            Assert.Contains($"[Leaderboard] {VegasTotal}: 30", Leaderboard(host));

            host.Command("new");
            atEnd = ClassicGameOver(host, 250, 900);
            Assert.DoesNotContain("[Leaderboard]", atEnd);
            // A Classic game over reports both the total and the best score.
            Assert.Equal(900, Social.Active.Scores[ClassicTotal]);
            Assert.Equal(250, Social.Active.Scores[ClassicBest]);
            Assert.False(host.submitScore.Value);
            string boards = Leaderboard(host);
            Assert.Contains($"[Leaderboard] {ClassicTotal}: 900", boards);
            Assert.Contains($"[Leaderboard] {ClassicBest}: 250", boards);
        }

        [Fact]
        public void FailedReport_KeepsScorePending_UntilLeaderboardSubmitsIt()
        {
            var host = FirstStart();
            // With reports failing, nothing is recorded and the score stays pending.
            Social.Active.reportFails = true;
            ClassicGameOver(host, 250, 900);
            Assert.True(host.submitScore.Value);
            Assert.Empty(Social.Active.Scores);

            // The leaderboard command submits the pending 900 and 250, which clears submitScore.
            Social.Active.reportFails = false;
            string boards = Leaderboard(host);
            Assert.False(host.submitScore.Value);
            Assert.Contains($"[Leaderboard] {ClassicTotal}: 900", boards);
            Assert.Contains($"[Leaderboard] {ClassicBest}: 250", boards);
        }

        [Fact]
        public void FailedSignIn_IsTriedOnceByItself_EvenAfterRestart_AndAgainFromLeaderboard()
        {
            var host = FirstStart();
            Social.Active.signInFails = true;
            ClassicGameOver(host, 250, 900);
            Assert.False(Social.localUser.authenticated);
            Assert.True(host.submitScore.Value);

            // Sign-in would work now, but the one automatic try is spent, also for the next run.
            Social.Active.signInFails = false;
            // Restart drops the cached prefs objects but keeps stored prefs and the fake's sign-in
            // state.
            host = Restart();
            ClassicGameOver(host, 300, 1200);
            Assert.False(Social.localUser.authenticated);
            // Without sign-in, the 300 and 1200 game is not reported.
            Assert.Empty(Social.Active.Scores);
            Assert.True(host.submitScore.Value);

            // Opening the leaderboard signs in and submits the pending 1200 and 300.
            string boards = Leaderboard(host);
            Assert.True(Social.localUser.authenticated);
            Assert.False(host.submitScore.Value);
            Assert.Contains($"[Leaderboard] {ClassicTotal}: 1200", boards);
            Assert.Contains($"[Leaderboard] {ClassicBest}: 300", boards);
        }
    }
}
