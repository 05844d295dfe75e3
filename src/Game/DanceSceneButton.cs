using strange.extensions.context.impl;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game
{
    /// <summary>
    /// A gym tap button ("Catwalk_Button_One", also each half of a double button). It moves from the
    /// start point to its place while growing from nothing; the beat is when it is fully grown, after
    /// 1 / speed seconds. A tap dispatches gymClickButtonSignal with PerfectScore (100) on the beat
    /// (progress PerfectFrom..PerfectTo) or GoodScore (50) otherwise, plus gymClickPerfectSignal on the
    /// beat. Without a tap by progress MissAt it dispatches gymMissSignal. Either way it goes away.
    /// Progress runs on Time.deltaTime, so the button freezes while paused.
    /// </summary>
    public class DanceSceneButton : MonoBehaviour, IPointerClickHandler
    {
        public const int PerfectScore = 100;
        public const int GoodScore = 50;
        public const float PerfectFrom = 0.8f;
        public const float PerfectTo = 1.2f;
        public const float MissAt = 1.3f;

        private GymData gymData;
        private Vector3 fromPos;
        private Vector3 toPos;
        private float speed;
        private float progress;
        private bool isOver;

        /// <summary>
        /// Places the button at the data's local position. With isAnim it flies in from startPos (a
        /// world position), else it grows in place.
        /// </summary>
        public void SetButtonPosition(TallenorDanceOneButtonClickData data, bool isAnim, Vector3 startPos)
        {
            Place(new Vector3(data.ButtonPosX, data.ButtonPosY, 0f), isAnim, startPos);
        }

        /// <summary>
        /// Also used by DanceSceneDoubleButton for its halves.
        /// </summary>
        public void Place(Vector3 localPos, bool isAnim, Vector3 startPos)
        {
            gymData = Context.firstContext.injectionBinder.GetInstance<GymData>();
            toPos = localPos;
            fromPos = isAnim ? transform.parent.InverseTransformPoint(startPos) : localPos;
            progress = 0f;
            Show();
        }

        /// <summary>
        /// Progress per second: the beat comes after 1 / speed seconds.
        /// </summary>
        public void SetAnimSpeed(float speed)
        {
            this.speed = speed;
        }

        private void Update()
        {
            if (isOver)
            {
                return;
            }

            progress += speed * Time.deltaTime;
            Show();

            if (progress > MissAt)
            {
                isOver = true;
                gymData.gymMissSignal.Dispatch();
                Destroy(gameObject);
            }
        }

        private void Show()
        {
            float t = Mathf.Clamp01(progress);
            transform.localPosition = Vector3.Lerp(fromPos, toPos, t);
            transform.localScale = Vector3.one * t;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isOver)
            {
                return;
            }

            isOver = true;
            bool perfect = progress >= PerfectFrom && progress <= PerfectTo;
            gymData.gymClickButtonSignal.Dispatch(perfect ? PerfectScore : GoodScore, transform.position);
            if (perfect)
            {
                gymData.gymClickPerfectSignal.Dispatch();
            }
            Destroy(gameObject);
        }
    }
}
