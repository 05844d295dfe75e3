using UnityEngine;

namespace Game
{
    /// <summary>
    /// One workout stage. It sits on the GymDanceButtonController's object and takes GymData from it,
    /// because LaunchGame may run before this component's own Start.
    /// </summary>
    public abstract class GymStageGame : MonoBehaviour
    {
        /// <summary>
        /// The stage's loop state on the gym animator. Its end state is this name plus "_end".
        /// </summary>
        protected abstract string Clip { get; }

        private GymData gymData
        {
            get { return GetComponent<GymDanceButtonController>().gymData; }
        }

        /// <summary>
        /// Plays the loop clip and allows buttons to spawn.
        /// </summary>
        public void LaunchGame()
        {
            gymData.m_CharacterControl.gymAnimtion.animator.Play(Clip);
            gymData.isCanCreateGymBtn = true;
        }

        /// <summary>
        /// Stops spawning and plays the end clip, the state PlayEndAnimator waits for.
        /// </summary>
        public void TerminateGame()
        {
            gymData.isCanCreateGymBtn = false;
            gymData.m_CharacterControl.gymAnimtion.animator.Play(Clip + "_end");
        }
    }

    public class GymJumpGame : GymStageGame
    {
        protected override string Clip { get { return "gym_jump"; } }
    }

    /// <summary>
    /// Balance for Easy.
    /// </summary>
    public class GymBalanceGame : GymStageGame
    {
        protected override string Clip { get { return "gym_ballance"; } }
    }

    /// <summary>
    /// Balance for Normal and Hard.
    /// </summary>
    public class GymBalanceGameMiddle : GymStageGame
    {
        protected override string Clip { get { return "gym_ballance_01"; } }
    }

    /// <summary>
    /// Rotate for Easy.
    /// </summary>
    public class GymRotateGame : GymStageGame
    {
        protected override string Clip { get { return "gym_rotate"; } }
    }

    /// <summary>
    /// Rotate for Normal and Hard.
    /// </summary>
    public class GymRotateGameMiddle : GymStageGame
    {
        protected override string Clip { get { return "gym_rotate_01"; } }
    }

    public class GymTurnAfterGame : GymStageGame
    {
        protected override string Clip { get { return "gym_turn"; } }
    }

    public class GymDumbbellGame : GymStageGame
    {
        protected override string Clip { get { return "gym_dumbbell"; } }
    }
}
