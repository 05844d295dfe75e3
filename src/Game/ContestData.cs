using System.Collections.Generic;
using UnityEngine;
using ZenmeNia;

namespace Game
{
    /// <summary>
    /// Contest tables shared by the contest scenes: the battler's name, the contest clips, where
    /// each team stands, and the crews a record can name by index. In every position table slots
    /// 0 and 1 are the two crew members and slot 2 is the lead.
    /// </summary>
    public class ContestData
    {
        /// <summary>Set by the contest flow when the battler is chosen.</summary>
        public string battlerName = "Jade";

        public CCAnimationData ContestStandBy = new CCAnimationData("contest_standby", "", WrapMode.Loop);
        public CCAnimationData ContestStandBy_NoLoop = new CCAnimationData("contest_standby", "", WrapMode.Once);
        public CCAnimationData ContestStandBy01 = new CCAnimationData("contest_standby01", "", WrapMode.Once);
        public CCAnimationData ContestStandBy02 = new CCAnimationData("contest_standby02", "", WrapMode.Once);
        public CCAnimationData ContestStandBy03 = new CCAnimationData("contest_standby03", "", WrapMode.Once);
        public CCAnimationData ContestProvocation01 = new CCAnimationData("contest_provocation01", "", WrapMode.Once);
        public CCAnimationData ContestProvocation02 = new CCAnimationData("contest_provocation02", "", WrapMode.Once);
        public CCAnimationData ContestProvocation03 = new CCAnimationData("contest_provocation03", "", WrapMode.Once);
        public CCAnimationData ContestProvocation04 = new CCAnimationData("contest_provocation04", "", WrapMode.Once);

        /// <summary>Three show routines, each a list of clips played one after another.</summary>
        public List<List<CCAnimationData>> ContestShowAnim;

        /// <summary>Where the teams face each other when they enter.</summary>
        public Vector3[] m_PlayerTeamStartPos;
        public Vector3[] m_BattlerTeamStartPos;
        /// <summary>Where a team waits at the side while the other dances.</summary>
        public Vector3[] m_PlayerTeamWaitPos;
        public Vector3[] m_BattlerTeamWaitPos;
        /// <summary>Centre stage, for the team whose turn it is.</summary>
        public Vector3[] m_PlayDancePos;

        List<GameCrewRoleTeamDataModel> m_Crews;

        public ContestData()
        {
            ContestShowAnim = new List<List<CCAnimationData>>()
            {
                new List<CCAnimationData>()
                {
                    new CCAnimationData("contest_show01", "", WrapMode.Once),
                },
                new List<CCAnimationData>()
                {
                    new CCAnimationData("contest_show02_start", "", WrapMode.Once),
                    new CCAnimationData("contest_show02", "", WrapMode.Once),
                },
                new List<CCAnimationData>()
                {
                    new CCAnimationData("contest_show03_start", "", WrapMode.Once),
                    new CCAnimationData("contest_show03", "", WrapMode.Once),
                    new CCAnimationData("contest_show03_end", "", WrapMode.Once),
                },
            };

            m_PlayerTeamStartPos = new Vector3[] { new Vector3(-2.2f, 0, -0.8f), new Vector3(-2.2f, 0, 0.8f), new Vector3(-1.6f, 0, 0) };
            m_BattlerTeamStartPos = new Vector3[] { new Vector3(2.2f, 0, -0.8f), new Vector3(2.2f, 0, 0.8f), new Vector3(1.6f, 0, 0) };
            m_PlayerTeamWaitPos = new Vector3[] { new Vector3(-3.8f, 0, -1f), new Vector3(-3.8f, 0, 1f), new Vector3(-3.2f, 0, 0) };
            m_BattlerTeamWaitPos = new Vector3[] { new Vector3(3.8f, 0, -1f), new Vector3(3.8f, 0, 1f), new Vector3(3.2f, 0, 0) };
            m_PlayDancePos = new Vector3[] { new Vector3(-1.2f, 0, -0.6f), new Vector3(1.2f, 0, -0.6f), new Vector3(0, 0, 0.6f) };

            m_Crews = new List<GameCrewRoleTeamDataModel>()
            {
                new GameCrewRoleTeamDataModel(
                    new GameCrewRoleDataModel(new List<string>() { "hair_002", "top_003", "pants_002", "shoes_002" }, 0, 1),
                    new GameCrewRoleDataModel(new List<string>() { "hair_004", "top_005", "skirt_001", "shoes_003" }, 2, 0)),
                new GameCrewRoleTeamDataModel(
                    new GameCrewRoleDataModel(new List<string>() { "hat_001", "hair_003", "jacket_002", "pants_003", "shoes_004" }, 1, 2),
                    new GameCrewRoleDataModel(new List<string>() { "hair_006", "top_002", "pants_001", "shoes_001" }, 3, 1)),
                new GameCrewRoleTeamDataModel(
                    new GameCrewRoleDataModel(new List<string>() { "hair_005", "glasses_002", "top_006", "pants_004", "shoes_005" }, 2, 3),
                    new GameCrewRoleDataModel(new List<string>() { "hat_002", "hair_001", "top_004", "skirt_002", "shoes_002" }, 0, 2)),
            };
        }

        /// <summary>The crew a record names by index (0 to 2).</summary>
        public GameCrewRoleTeamDataModel GetCrewData(int index)
        {
            return m_Crews[index];
        }
    }

    /// <summary>
    /// A crew: the two dancers beside a lead.
    /// </summary>
    public class GameCrewRoleTeamDataModel
    {
        public List<GameCrewRoleDataModel> roles;

        public GameCrewRoleTeamDataModel(GameCrewRoleDataModel first, GameCrewRoleDataModel second)
        {
            roles = new List<GameCrewRoleDataModel>() { first, second };
        }
    }

    /// <summary>
    /// One crew dancer: dress item ids (an id containing "hat" hides the hair), skin and eye colour.
    /// </summary>
    public class GameCrewRoleDataModel
    {
        public List<string> allCloths;
        public int skinColorIndex;
        public int eyeColorIndex;

        public GameCrewRoleDataModel(List<string> cloths, int skinColor, int eyeColor)
        {
            allCloths = cloths;
            skinColorIndex = skinColor;
            eyeColorIndex = eyeColor;
        }
    }
}
