/*
 * Injector effect: Play moves the tool to canvas point (105, 2) expressed in its parent's space.
 * The coroutine bobs mainObject up 35 and back, then plays the syringe sound. Over two seconds it
 * pushes the plunger to local y 14 while the liquid's height shrinks to zero.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using ZenmeNia;
using TabTale;

public class InjectorAnim : MonoBehaviour , IDragItemAnim {

	[SerializeField]
    Image injectorPusher;

    [SerializeField]
    RectTransform injecterliquid;
    [SerializeField]
    float pusherTargetPos;

    [SerializeField]
    GameObject mainObject;
    #region IDragItemAnim implementation
    public void Play()
    {
        Canvas cur_canvas=GetComponentInParent<Canvas>();
        Vector3 targetPos= cur_canvas.transform.TransformPoint(new Vector3(105, 2, 0));
        targetPos = transform.parent.InverseTransformPoint(targetPos);
        this.transform.localPosition =targetPos;
        StartCoroutine(injecterAnim());
    }

    private IEnumerator injecterAnim()
    {
        LeanTween.moveLocalY(mainObject,35,0.5f).setEase(LeanTweenType.easeOutBack);
        yield return new WaitForSeconds(0.5f);
        LeanTween.moveLocalY(mainObject,0,0.5f).setEase(LeanTweenType.easeOutBack);
        yield return new WaitForSeconds(0.5f);
        TallenorAudio.PlaySound("sound_effect/hospital_01_syringes");
        LeanTween.moveLocalY(injectorPusher.gameObject, 14, 2);
        // The starting size is captured so the tween keeps the width and animates only the height,
        // from its current value down to 0.
        Vector2 cursize=injecterliquid.GetSize();
        LeanTween.value(this.gameObject, (float height) =>
        {
            injecterliquid.SetSize(new Vector2 (cursize.x,height));
        }, cursize.y, 0, 2);

    }

    #endregion
}
