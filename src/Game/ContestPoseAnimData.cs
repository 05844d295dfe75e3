using System.Collections.Generic;
using UnityEngine;
using ZenmeNia;

namespace Game
{
    /// <summary>
    /// A crew member's idle rhythm in a contest: standby clips in random order, never the same
    /// one twice in a row.
    /// </summary>
    public class ContestPoseAnimData : ISceneAnimationData
    {
        List<CCAnimationData> m_PoseData;
        int oldIndex = -1;

        public ContestPoseAnimData()
        {
            m_PoseData = new List<CCAnimationData>()
            {
                new CCAnimationData("contest_standby", "", WrapMode.Once),
                new CCAnimationData("contest_standby01", "", WrapMode.Once),
                new CCAnimationData("contest_standby02", "", WrapMode.Once),
                new CCAnimationData("contest_standby03", "", WrapMode.Once),
            };
        }

        /// <summary>
        /// Draws from the clips other than the last one given.
        /// </summary>
        public CCAnimationData GetNextAnimData()
        {
            int r = Random.Range(0, oldIndex < 0 ? m_PoseData.Count : m_PoseData.Count - 1);
            if (oldIndex >= 0 && r >= oldIndex)
            {
                r++;
            }
            oldIndex = r;
            return m_PoseData[r];
        }
    }
}
