/*
 * Hint marker for one treatment item, kept on screen over a wound object every frame. It listens
 * to ClinicTipsSignal for its own itemId. On true, it blinks a "circle" child and sweeps an
 * "arrow" child, plus an optional hand, TipCount times. On false, it stops and hides them. The
 * item's transform is fetched once from TallenorClinicData and used to place the hand.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TabTale;
using Game;

public class ClinicSickItemView : GameView
{
    public GameClinicItemId itemId;

    Camera mUICamera;
    Transform circleTrans;
    Transform ArrowTrans;
    Transform handTrans;

    public Transform HandTrans
    {
        set { handTrans = value; }
    }

    [Inject]
    public ClinicTipsSignal clinicTipsSignal { get; set; }

    [Inject]
    public TallenorClinicData clinicData { get; set; }

    /// <summary>
    /// Local X the arrow moves to on each sweep.
    /// </summary>
    public float targetPos;
    Vector3 arrowInitPos;
    Vector3 handInitPos;

    /// <summary>
    /// Seconds per step: one arrow sweep takes 2 × time, and one circle blink is time on and time
    /// off.
    /// </summary>
    public float time;

    protected override void Start()
    {
        
        base.Start();

        mUICamera = GetComponentInParent<Camera>();

        circleTrans = transform.FindChild("circle");
        ArrowTrans = transform.FindChild("arrow");
        handTrans = transform.FindChild("hand");
    }

    [SerializeField]
    private int TipCount=3;


    private Transform itemTrans;

    public GameObject woundObj;

    //锁定在身上
    void Update()
    {
        if(woundObj != null && mUICamera !=null)
        {
            ResetSelfPosition();
        }
    }

    /// <summary>
    /// The wound's world position is projected through the main camera to screen space, its depth
    /// is dropped, and it is mapped back through the UI camera.
    /// </summary>
    void ResetSelfPosition()
    {
        Vector3 woundPos =Camera.main.WorldToScreenPoint(woundObj.transform.position);
        woundPos.z = 0;
        transform.position = mUICamera.ScreenToWorldPoint(woundPos);
    }

    protected override void OnRegister()
    {
        base.OnRegister();
        clinicTipsSignal.AddListener(SetTipState);
    }

    protected override void OnUnRegister()
    {
        clinicTipsSignal.RemoveListener(SetTipState);
        base.OnUnRegister();
    }

    void SetTipState(GameClinicItemId id, bool state)
    {
        if (id != itemId)
            return;


        // The lookup is cached after the first success; if no object is registered yet, the call
        // does nothing.
        if (itemTrans == null)
        {
            GameObject go = clinicData.GetTreatItem(itemId);
            if (go == null)
                return;

            itemTrans = go.transform;
        }

        if (state)
        {
            if (circleTrans != null)
            {
                StartCoroutine("StartTip");
            }

            if (ArrowTrans != null)
            {
                // Captured on each show so that hiding can put the arrow back where it started.
                arrowInitPos = ArrowTrans.localPosition;
                StartCoroutine("StartArrow");
            }

            if (handTrans != null)
            {
                handTrans.position = itemTrans.position;
                // The hand starts 90 units below the item in its parent's local space.
                handTrans.localPosition -= new Vector3(0, 90, 0);
                handInitPos = handTrans.localPosition;
            }

        }
        else
        {
            if (circleTrans != null)
            {
                // Stopping by name works because the coroutine was started by the same name.
                StopCoroutine("StartTip");
                circleTrans.gameObject.SetActive(false);
            }

            if (ArrowTrans != null)
            {
                StopCoroutine("StartArrow");
                LeanTween.cancel(ArrowTrans.gameObject);
                ArrowTrans.gameObject.SetActive(false);
                ArrowTrans.localPosition = arrowInitPos;
            }

            if (handTrans != null)
            {
                LeanTween.cancel(handTrans.gameObject);
                handTrans.gameObject.SetActive(false);
                handTrans.position = itemTrans.position;
                handInitPos = handTrans.localPosition;
            }
        }

    }
 
    /// <summary>
    /// With time = 1 and TipCount = 3, it waits 0.5 s and then blinks three times at 1 s on and 1 s
    /// off, 6.5 s in total.
    /// </summary>
    IEnumerator StartTip()
    {
        if (circleTrans != null)
        {
            yield return new WaitForSeconds(time / 2);

            for (int i = 0; i < TipCount; i++)
            {
                
                circleTrans.gameObject.SetActive(true);
                yield return new WaitForSeconds(time);
                circleTrans.gameObject.SetActive(false);

                yield return new WaitForSeconds(time);
            }
        }
	}

    /// <summary>
    /// Each cycle resets the arrow and hand, moves the arrow to targetPos and the hand toward the
    /// circle offset by (23, -80) over time, then moves the arrow back over time. The hand is
    /// hidden halfway through the return, and the arrow is hidden after the last cycle.
    /// </summary>
    IEnumerator StartArrow()
    {
        for (int i = 0; i < TipCount; i++)
        {
            
            ArrowTrans.localPosition = arrowInitPos;
            ArrowTrans.gameObject.SetActive(true);

            if (handTrans != null)
            {
                handTrans.localPosition = handInitPos;
                handTrans.gameObject.SetActive(true);

                Vector3 pos = handTrans.parent.InverseTransformPoint(circleTrans.transform.position);
                pos += new Vector3(23, -80, 0);
                LeanTween.moveLocal(handTrans.gameObject,pos, time).setEase(LeanTweenType.linear);
            }

            LeanTween.moveLocalX(ArrowTrans.gameObject, targetPos, time).setEase(LeanTweenType.linear);

            yield return new WaitForSeconds(time);
            LeanTween.moveLocalX(ArrowTrans.gameObject, arrowInitPos.x, time).setEase(LeanTweenType.linear);
            yield return new WaitForSeconds(time/2);
            if (handTrans != null)
            {
                handTrans.gameObject.SetActive(false);
            }
            yield return new WaitForSeconds(time / 2);
        }

        ArrowTrans.gameObject.SetActive(false);
	}


}
