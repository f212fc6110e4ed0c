/*
 * Submits scores to platform leaderboards through UnityEngine.Social and opens the leaderboard UI,
 * signing the local user in first when needed. SubmitGameScore starts the async submission and
 * only logs its faults. The async path reads the shared score references, reports them, and clears
 * the submitScore flag once every report for the chosen mode succeeds. SocialPrefs saves whether a
 * sign-in was already attempted, so silent submissions try to sign in only once.
 */
using System;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.SocialPlatforms;
using VelteVio.Persistence;
using VelteVio.ScriptableArchitecture.Variables;
using System.Threading.Tasks;

namespace Klondike.Social
{
  using Social = UnityEngine.Social;

  [CreateAssetMenu]
  public class SocialManager : ScriptableObject
  {
    public static class LeaderboardId
    {
      public const string TotalScoreClassic = "grp.total_score_classic";
      public const string TotalScoreVegas = "grp.total_score_vegas";
      public const string BestScoreClassic = "grp.best_score_classic";
    }

    [SerializeField]
    private IntReference lastGameScore;

    [SerializeField]
    private LongReference totalScore;

    /// <summary>
    /// Pending-submission flag that stays true until the reports succeed, so a failed submission is
    /// sent again on the next call.
    /// </summary>
    [SerializeField]
    private BoolReference submitScore;

    public void ShowLeaderboardUI()
    {
      if (Social.localUser.authenticated)
      {
        Social.ShowLeaderboardUI();
      }
      else
      {
        Social.localUser.Authenticate((success, error) =>
        {
          if (success)
          {
            Social.ShowLeaderboardUI();
          }
          else
          {
            Debug.LogError($"[Social] Cannot Authenticate: {error}");
          }
        });
      }
    }

    public void SubmitGameScore(bool vegas, bool showUI)
    {
      // Fire-and-forget call: the caller is not blocked, and an exception thrown in the async path
      // is only logged.
      SubmitGameScoreAsync(vegas, showUI)
      .ContinueWith((task) =>
      {
        if (task.IsFaulted)
        {
          Debug.LogException(task.Exception);
        }
      });
    }

    private async Task SubmitGameScoreAsync(bool vegas, bool showUI)
    {
      Debug.Log($"[Social] SubmitGameScoreAsync {vegas} {showUI} auth: {Social.localUser.authenticated}");

      var prefs = SocialPrefs.Instance;

      if (!Social.localUser.authenticated)
      {
        Debug.Log($"[Social] not authenticated when submitting score. auto auth: {prefs.triedToAutoLogin}");
        // Silent submissions try to sign in once. After the flag is saved, later calls without UI
        // return here without reporting anything.
        if (prefs.triedToAutoLogin && !showUI)
        {
          return;
        }

        prefs.triedToAutoLogin = true;
        prefs.Save();

        var authResult = await AuthenticateAsync();
        // A failed sign-in is only logged, and execution still goes on to the report step.
        if (!authResult.success)
        {
          Debug.LogError($"[Social] Cannot Authenticate: {authResult.error}");
        }
      }

      Debug.Log($"[Social] submit {this.submitScore.Value}");

      if (this.submitScore)
      {
        var lastGameScore = this.lastGameScore.Value;
        var totalScore = this.totalScore.Value;

        if (vegas)
        {
          var success = await ReportScoreAsync(totalScore, LeaderboardId.TotalScoreVegas);
          Debug.Log($"[Social] Report Score: {success}");
          if (success)
          {
            this.submitScore.Value = false;
          }
        }
        else
        {
          // Both classic boards are reported at the same time. The int lastGameScore is widened to
          // long for the call.
          var result = await Task.WhenAll(
            ReportScoreAsync(totalScore, LeaderboardId.TotalScoreClassic),
            ReportScoreAsync(lastGameScore, LeaderboardId.BestScoreClassic)
          );

          Debug.Log($"[Social] Report Score: {result[0]} {result[1]}");

          // The flag is cleared only when both reports succeed, so a partial failure sends both
          // scores again next time.
          if (result[0] && result[1])
          {
            this.submitScore.Value = false;
          }
        }
      }

      prefs.Save();

      if (showUI)
      {
        Social.ShowLeaderboardUI();
      }
    }

    private void ReportScoreCallback(bool success)
    {
      Debug.Log($"[Social] Report Score: {success}");
    }

    private struct AuthenticateResult
    {
      public bool success;
      public string error;
    }

    private Task<AuthenticateResult> AuthenticateAsync()
    {
      var tcs = new TaskCompletionSource<AuthenticateResult>();
      Social.localUser.Authenticate((success, error) =>
      {
        // TrySetResult is used so that a repeated callback cannot throw. The task completes only
        // when the platform invokes the callback.
        tcs.TrySetResult(new AuthenticateResult()
        {
          success = success,
          error = error
        });
      });

      return tcs.Task;
    }

    private Task<bool> ReportScoreAsync(long score, string board)
    {
      var tcs = new TaskCompletionSource<bool>();
      // Same callback-to-task wrapping as AuthenticateAsync. The bool is the platform's success
      // flag.
      Social.ReportScore(score, board, (success) => {
        tcs.TrySetResult(success);
      });

      return tcs.Task;
    }
  }
}
