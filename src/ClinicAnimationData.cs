/*
 * Picks the next clip for the clinic character's idle loop. With poses enabled, it returns a pose
 * clip, then two basic clips, then a pose again. Each pose is chosen at random but never repeats
 * the previous one, so with the two poses here they strictly alternate. With poses disabled, only
 * basic clips are returned.
 */
using UnityEngine;
using System.Collections.Generic;
using ZenmeNia;

public class ClinicAnimationData : ISceneAnimationData
{

    List<CCAnimationData> m_basicData;
    List<CCAnimationData> m_PoseData;

    private int random_count;
    private int oldIndex = -1;
    bool m_PoseEnable = true;

    public ClinicAnimationData()
    {
        m_basicData = new List<CCAnimationData>()
        {
            new CCAnimationData("clinic_standby01", "",WrapMode.Once),
        };

        m_PoseData = new List<CCAnimationData>()
        {
           new CCAnimationData("clinic_standby02", "voice/player@clinic_standby02", WrapMode.Once),
            new CCAnimationData("clinic_smile", "", WrapMode.Once)

        };
    }
    public CCAnimationData GetNextAnimData()
    {
            if (!m_PoseEnable)
            {
                int r = UnityEngine.Random.Range(0, m_basicData.Count);
                return m_basicData[r];
            }

            // random_count starts at 0, so the first call yields a pose and sets the counter to 2.
            // The next two calls count it down while returning basic clips.
            if (random_count <= 0)
            {
                random_count = 2;

                int r = getRandomIndex();
                return m_PoseData[r];
            }
            else
            {
                random_count--;

                int r = UnityEngine.Random.Range(0, m_basicData.Count);
                return m_basicData[r];
            }
    }

    /// <summary>
    /// Rerolls recursively until the index differs from oldIndex, then stores it as the new
    /// oldIndex.
    /// </summary>
    private int getRandomIndex()
    {
        int r = UnityEngine.Random.Range(0, m_PoseData.Count);
        if (r != oldIndex)
        {
            oldIndex = r;
            return r;
        }
        else
        {
            return this.getRandomIndex();
        }
    }

    public void SetPoseEnable(bool enable)
    {
        m_PoseEnable = enable;
    }
}
