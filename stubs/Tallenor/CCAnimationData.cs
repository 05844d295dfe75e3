// Plain stand-in for the maker's animation data: keeps the values it is given.
using UnityEngine;

namespace ZenmeNia
{
    /// <summary>One clip for a role: the animator state (and clip) name, an optional voice path, and its wrap mode.</summary>
    public class CCAnimationData
    {
        public string clipName;
        public string voiceName;
        public WrapMode wrapMode;

        public CCAnimationData(string clip, string voice, WrapMode wrapMode)
        {
            clipName = clip;
            voiceName = voice;
            this.wrapMode = wrapMode;
        }
    }

    /// <summary>Hands a role the next clip when auto-switching.</summary>
    public interface ISceneAnimationData
    {
        CCAnimationData GetNextAnimData();
    }
}
