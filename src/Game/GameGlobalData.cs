using System.Collections.Generic;

namespace Game
{
    /// <summary>
    /// What the player's role is made of.
    /// </summary>
    public class GameRoleInfos
    {
        public string roleId;
        public string roleName;
        public int hairColorIndex;
    }

    /// <summary>
    /// Game-wide state: the player's role, the category scores of the contest being played, the
    /// fans it earns and the rival's score tables.
    /// </summary>
    public class GameGlobalData
    {
        /// <summary>
        /// A category earns BaseFansGain × score / 300 fans before the show bonus.
        /// </summary>
        public int BaseFansGain = 300;

        /// <summary>
        /// Extra fans per category for each show completed.
        /// </summary>
        public int ShowFactor = 2;

        /// <summary>
        /// Rival totals for the first shows, indexed by ShowCompleteTimes - 1.
        /// </summary>
        public int[] BattlerFTUEScore;

        public int MinBattlerScore = 150;
        public int MaxBattlerScore = 270;

        public bool playerWin;

        public GameRoleInfos curRoleInfos;

        /// <summary>
        /// The player's category scores (0 to 100 each), filled by the contest flow.
        /// </summary>
        public Dictionary<ScoreType, int> CategoryScores = new Dictionary<ScoreType, int>();

        /// <summary>
        /// This contest's category scores, set by SetContestScore.
        /// </summary>
        public Dictionary<ScoreType, int> ContestScores = new Dictionary<ScoreType, int>();

        /// <summary>
        /// Fans this contest earns, set by SetContestScore.
        /// </summary>
        public int CurTimeGetFansNum;

        public GameGlobalData()
        {
            BattlerFTUEScore = new int[] { 120, 150, 180, 210 };

            curRoleInfos = new GameRoleInfos();
            curRoleInfos.roleId = GameRoleID.Ava;
            curRoleInfos.roleName = "Ava";
        }

        public string GetRoleId()
        {
            return curRoleInfos.roleId;
        }

        /// <summary>
        /// Config id of a role, or null for an unknown role.
        /// </summary>
        public string GetRoleConfigID(string roleId)
        {
            return roleId == GameRoleID.Ava ? "role_ava" : null;
        }

        /// <summary>
        /// The player's role name, also the Resources path of its head sprite.
        /// </summary>
        public string GetRoleName()
        {
            return curRoleInfos.roleName;
        }

        /// <summary>
        /// The player's score in a category; 0 when it has none.
        /// </summary>
        public int GetScore(ScoreType type)
        {
            int score;
            CategoryScores.TryGetValue(type, out score);
            return score;
        }

        /// <summary>
        /// Sum of the player's category scores.
        /// </summary>
        public int TotalScore()
        {
            int sum = 0;
            foreach (int score in CategoryScores.Values)
            {
                sum += score;
            }
            return sum;
        }

        /// <summary>
        /// Takes this contest's scores from the category scores and counts its fans. A category
        /// with a non-zero score earns BaseFansGain × score / 300 + ShowFactor × showCompleteTimes;
        /// a zero score earns nothing. For example, 80 after 10 shows gives 80 + 20 = 100.
        /// </summary>
        public void SetContestScore(int showCompleteTimes)
        {
            ContestScores.Clear();
            CurTimeGetFansNum = 0;
            foreach (ScoreType type in new ScoreType[] { ScoreType.Style, ScoreType.Fiteness, ScoreType.Floor })
            {
                int score = GetScore(type);
                ContestScores[type] = score;
                if (score != 0)
                {
                    CurTimeGetFansNum += (int)(BaseFansGain * (float)score / 300) + ShowFactor * showCompleteTimes;
                }
            }
        }
    }
}
