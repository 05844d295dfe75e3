using UnityEngine;

namespace Game
{
    /// <summary>
    /// A double gym button ("Catwalk_Button_Double"): two child halves, each a DanceSceneButton tapped
    /// (or missed) on its own. It removes itself once both halves are gone.
    /// </summary>
    public class DanceSceneDoubleButton : MonoBehaviour
    {
        private DanceSceneButton[] halves;

        /// <summary>
        /// The first child half goes to the data's first position, the second to the second; positions
        /// are local to this object.
        /// </summary>
        public void setButtonPosition(TallenorDanceTwoButtonClickData data, bool isAnim, Vector3 startPos)
        {
            halves = GetComponentsInChildren<DanceSceneButton>();
            halves[0].Place(new Vector3(data.Button1PosX, data.Button1PosY, 0f), isAnim, startPos);
            halves[1].Place(new Vector3(data.Button2PosX, data.Button2PosY, 0f), isAnim, startPos);
        }

        public void SetAnimSpeed(float speed)
        {
            halves[0].SetAnimSpeed(speed);
            halves[1].SetAnimSpeed(speed);
        }

        private void Update()
        {
            if (halves[0] == null && halves[1] == null)
            {
                Destroy(gameObject);
            }
        }
    }
}
