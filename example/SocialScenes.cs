// The social parts of the Game and Home scenes: the score submitter, its game-over listener and the Leaderboard button.
using Klondike.Social;
using UnityEngine;
using VelteVio.ScriptableArchitecture.GameEvents;
using VelteVio.ScriptableArchitecture.Variables;

namespace Klondike.Example
{
    public partial class Host
    {
        /// <summary>
        /// The submitter and its listener share one GameObject.
        /// </summary>
        partial void BuildGameSocial()
        {
            var submitter = AddScoreSubmitter(null);
            var listener = submitter.gameObject.AddComponent<GameEventListener>();
            Set(listener, "listenTo", gameOver);
            listener.Raised += submitter.SubmitGameOver;
        }

        partial void BuildHomeSocial(Transform menu)
        {
            var submitter = AddScoreSubmitter(menu);
            // The Leaderboard button calls ShowLeaderboard on a submitter placed under the menu;
            // the home scene gets no game-over listener.
            AddButton("leaderboard", submitter.ShowLeaderboard, menu);
        }

        /// <summary>
        /// Fills all three serialized fields of ScoreSubmitter before returning, since its methods
        /// use socialManager, options and submitScore.
        /// </summary>
        private ScoreSubmitter AddScoreSubmitter(Transform parent)
        {
            var submitter = AddComponent<ScoreSubmitter>("Score Submitter", parent);
            Set(submitter, "socialManager", socialManager);
            Set(submitter, "options", options);
            Set(submitter, "submitScore", Ref<BoolReference>(submitScore));
            return submitter;
        }
    }
}
