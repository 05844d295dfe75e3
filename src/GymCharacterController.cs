using UnityEngine;
using ZenmeNia;

/// <summary>
/// The player's role in the gym. The scene creates the role under this object (its role root);
/// Init takes the role's animation and gives it the gym animator.
/// </summary>
public class GymCharacterController : MonoBehaviour
{
    public TallenorRoleAnimation gymAnimtion;

    /// <summary>
    /// Needs the role already created under this transform. Auto-switch is turned off, so only the
    /// stage components and the win loop choose the clips.
    /// </summary>
    public void Init()
    {
        gymAnimtion = GetComponentInChildren<TallenorRoleEntity>().Animation;
        gymAnimtion.SetAnimatorController("gym_animator");
        gymAnimtion.SetAutoSwithEnable(false);
    }
}
