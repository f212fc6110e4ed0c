// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms: a local sign-in and leaderboard service.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        /// <summary>The service in use; tests reach its controls here.</summary>
        public static Local Active { get; } = new Local();

        public static ILocalUser localUser => Active.localUser;

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Active.ReportScore(score, board, callback);
        }

        public static void ShowLeaderboardUI()
        {
            Active.ShowLeaderboardUI();
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }

        void Authenticate(Action<bool, string> callback);
    }

    /// <summary>
    /// The local service: sign-in succeeds and each board keeps its best score, unless a test sets
    /// signInFails or reportFails. Callbacks are called at once.
    /// </summary>
    public class Local
    {
        private readonly LocalUser user;
        private readonly SortedDictionary<string, long> boards = new SortedDictionary<string, long>(StringComparer.Ordinal);

        public Local()
        {
            user = new LocalUser(this);
        }

        /// <summary>Sign-in calls back false with an error and leaves the user signed out.</summary>
        public bool signInFails;

        /// <summary>Reports call back false and keep nothing.</summary>
        public bool reportFails;

        public ILocalUser localUser => user;

        /// <summary>A copy of the boards and their best scores.</summary>
        public Dictionary<string, long> Scores
        {
            get
            {
                lock (boards)
                {
                    return new Dictionary<string, long>(boards);
                }
            }
        }

        /// <summary>Signs out, clears the boards and the failure switches.</summary>
        public void Reset()
        {
            lock (boards)
            {
                boards.Clear();
            }
            user.authenticated = false;
            signInFails = false;
            reportFails = false;
        }

        /// <summary>
        /// A report fails when reports are made to fail or nobody is signed in.
        /// </summary>
        public void ReportScore(long score, string board, Action<bool> callback)
        {
            bool success = !reportFails && user.authenticated && !string.IsNullOrEmpty(board);
            if (success)
            {
                lock (boards)
                {
                    if (!boards.TryGetValue(board, out long best) || score > best)
                    {
                        boards[board] = score;
                    }
                }
            }
            callback?.Invoke(success);
        }

        public void ShowLeaderboardUI()
        {
            lock (boards)
            {
                if (boards.Count == 0)
                {
                    Console.Out.WriteLine("[Leaderboard] no scores");
                }
                foreach (var board in boards)
                {
                    Console.Out.WriteLine($"[Leaderboard] {board.Key}: {board.Value}");
                }
            }
        }

        private sealed class LocalUser : ILocalUser
        {
            private readonly Local service;

            public LocalUser(Local service)
            {
                this.service = service;
            }

            public bool authenticated { get; set; }

            public void Authenticate(Action<bool, string> callback)
            {
                if (service.signInFails)
                {
                    authenticated = false;
                    callback?.Invoke(false, "sign-in failed");
                    return;
                }
                authenticated = true;
                callback?.Invoke(true, null);
            }
        }
    }
}
