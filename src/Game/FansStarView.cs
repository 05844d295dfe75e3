using System;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// A heart that flies into the fan total. Its owner sets and runs MoveAnim.
    /// </summary>
    public class FansStarView : MonoBehaviour
    {
        public Action<FansStarView> MoveAnim;
    }
}
