using System.Collections.Generic;
using ZenmeNia;

namespace Game
{
    /// <summary>
    /// A recorded contest, read by LitJson from the saved record. Crew indexes are indexes into
    /// ContestData's crews; -1 (also when the record leaves them out) means no crew.
    /// </summary>
    public class GameVideoData
    {
        public string m_BattlerName;
        public int m_PlayerRankIndex;
        public int m_BattlerRankIndex;
        /// <summary>Avatar image files on this device; empty or missing keeps the blank avatar.</summary>
        public string m_PlayerAvatarPath;
        public string m_BattlerAvatarPath;
        public int m_PlayerCrewIndex = -1;
        public int m_BattlerCrewIndex = -1;
        public GameVideoCharacterData m_CurCharacterData;
        public GameVideoCharacterData m_BattlerCharacterData;
        public GameVideoSceneData m_CurSceneData;
    }

    /// <summary>
    /// How one lead role looked: dress item ids, shape and makeup.
    /// </summary>
    public class GameVideoCharacterData
    {
        public List<string> m_CurPlayerDressData;
        public GameRoleShapeData m_CurRoleData;
        public GameMakeupData m_CurPlayerMakeupData;
    }

    /// <summary>
    /// The stage and the dance: stage prefab paths, the battler's music prefab path, both sides'
    /// moves (four per round, the same count on each side), the player's effect timeline and the
    /// song the player picked.
    /// </summary>
    public class GameVideoSceneData
    {
        public string[] m_CurDanceStageData;
        public string m_BattlerMusicName;
        public List<GameSkillsData> m_CurPlayerSkillData;
        public List<GameSkillsData> m_CurBattlerSkillData;
        public List<GameSceneEffectData> m_CurPlayerEffectData;
        public bool m_havePickedSong;
        public SongInfo m_PickedSongInfo;
    }

    /// <summary>
    /// One recorded move: the clip "player@&lt;m_AnimName&gt;" and the camera shot prefab that times it.
    /// </summary>
    public class GameSkillsData
    {
        public string m_AnimName;
        public string m_AniCameraPath;
        /// <summary>The camera shot aims at its child 1 instead of copying child 0's rotation.</summary>
        public bool needLookAt;
    }

    /// <summary>
    /// One stage effect of the player's turn. m_Time counts frames from the turn's start; the list
    /// is sorted by it. The category is stored as its number.
    /// </summary>
    public class GameSceneEffectData
    {
        public ContestCategory m_EffectCategory;
        public int m_Index;
        public int m_Time;
    }
}
