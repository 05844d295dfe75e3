using UnityEngine;

namespace Game
{
    /// <summary>
    /// On a stage effect prefab. With flowCharacter set, the replay gives it a Flower to stay on.
    /// </summary>
    public class ContestEffect : MonoBehaviour
    {
        public bool flowCharacter;

        /// <summary>The transform this effect follows each frame while set.</summary>
        public Transform Flower { get; set; }

        void LateUpdate()
        {
            if (Flower != null)
            {
                transform.position = Flower.position;
            }
        }
    }
}
