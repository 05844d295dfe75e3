/*
 * Heart monitor effect for a dragged tool. The panel slides from local x -122 to 122, then the
 * wave image fills three times, popping one heart on each fill. After a 0.5 s pause, the panel
 * slides back out.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using ZenmeNia;

public class ECGAnim : MonoBehaviour, IDragItemAnim {

    public GameObject heartBeatParentObj;
    public Image waveImg;
    public GameObject[] hearts;
    public float speed;

    void Start()
    {
        heartBeatParentObj.transform.SetLocal_X(-122);
    }


    #region IDragItemAnim implementation

    public void Play()
    {
        StartCoroutine(PlayToolEffect());
    }

    #endregion
    //ECG Animation Effect
    public IEnumerator PlayToolEffect()
    {
        TallenorAudio.PlaySound("sound_effect/hospital_03_move");

        LeanTween.moveLocalX(heartBeatParentObj, 122, 0.5f).setEase(LeanTweenType.easeOutBack);

        yield return new WaitForSeconds(0.5f);

        int pHeartBeatingNum = 0;

        while (pHeartBeatingNum < 3)
        {
            while (waveImg.fillAmount < 1)
            {
                // Fill rises by speed per second; with speed 0.5, each beat takes two seconds.
                waveImg.fillAmount += Time.deltaTime * speed;
                if (waveImg.fillAmount >= 0.9f)
                {
                    // A heart with zero X scale counts as not yet shown, so each heart pops once
                    // when its fill reaches 0.9. The loop reads hearts[0] to hearts[2].
                    if (hearts[pHeartBeatingNum].transform.localScale.x == 0)
                    {
                        hearts[pHeartBeatingNum].transform.localScale = Vector3.one;
                        TallenorAudio.PlaySound("sound_effect/hospital_04_heart");
                        LeanTween.scale(hearts[pHeartBeatingNum], Vector3.one * 1.3f, 0.5f).setLoopPingPong().setRepeat(2);
                    }
                }
                yield return new WaitForEndOfFrame();
            }
            waveImg.fillAmount = 0;
            pHeartBeatingNum ++;
        }

        yield return new WaitForSeconds(0.5f);
        LeanTween.moveLocalX(heartBeatParentObj, -122, 1).setEase(LeanTweenType.easeInBack);
    }


}
