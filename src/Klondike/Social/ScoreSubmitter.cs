using Klondike.Options;
using UnityEngine;
using VelteVio.ScriptableArchitecture.Variables;

namespace Klondike.Social
{
  /// <summary>
  /// No-argument entry points to SocialManager.SubmitGameScore, which a scene's UnityEvent cannot
  /// call with its two arguments. The mode is read from the options when called.
  /// </summary>
  public class ScoreSubmitter : MonoBehaviour
  {
    [SerializeField]
    private SocialManager socialManager;

    [SerializeField]
    private KlondikeOptions options;

    [SerializeField]
    private BoolReference submitScore;

    /// <summary>
    /// For the game-over event: marks the new scores as pending and reports them without UI. The
    /// flag stays set until the reports succeed.
    /// </summary>
    public void SubmitGameOver()
    {
      submitScore.Value = true;
      socialManager.SubmitGameScore(options.Vegas, false);
    }

    /// <summary>
    /// For the Leaderboard button: reports whatever is pending, then shows the boards.
    /// </summary>
    public void ShowLeaderboard()
    {
      socialManager.SubmitGameScore(options.Vegas, true);
    }
  }
}
