/*
 * Runs the clinic scene. It builds the patient character and answers clinic signals by playing
 * item effects and character clips. It also slides the item panel between its two halves. Item
 * clips come from the injected TallenorClinicData. While most items play, dragging is locked
 * through ClinicItemDragSingal and unlocked when the clip ends. The red face and head materials
 * are added to the character in initCharacter and later faded by the pill and ice bag effects.
 * After the win animation, isWin makes every later reset request a no-op.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ZenmeNia;
using System;
using strange.extensions.signal.impl;
using Game;


public class ClinicSceneManager: GameGenericSceneBase
{
    /// <summary>
    /// 角色模型
    /// </summary>
    private TallenorRoleEntity clinicModel;
    [SerializeField]
    private Transform modelRoot;
    [SerializeField]
    private GameObject itemPanel;

    [SerializeField]
    private GameObject chairObj;

    private ClinicAnimationData animationData;

    private Material faceMaterial;

    private Material headMaterial;

    [SerializeField]
    private GameObject m_IceBag;
    [SerializeField]
    private GameObject m_Pill;
    [SerializeField]
    private GameObject m_Cup;

    [SerializeField]
    private ParticleSystem m_IceBagParticle;

    private bool isPlaying;            //是否正在播放某个动画

    [Inject]
    public TallenorClinicData clinicData { get; set; }

    [Inject]
    public ClinicTipsSignal clinicTipsSignal { get; set; }

    [Inject]
    public ClinicResetAnim resetAnim{ get; set; }

    [Inject]
    public ClinicPlayAnim clinicPlayAnimSignal { get; set; }

    [Inject]
    public ClinicItemDragSingal itemDragSignal { get; set; }

    [Inject]
    public ClinicPlayWinAnim clinicPlayWinAnim { get; set; }

    [Inject]
    public ClinicItemComplete clinicItemComplete { get; set; }

    [Inject]
    public EndSceneSignal endSceneSignal { get; set; }

    private Coroutine mCharacterAnim;

    //Touch Particle
    [SerializeField]
    ParticleSystem heartPar;

    /// <summary>
    /// Set once by PlayWinAnimation and never cleared, so standby resets are ignored for the rest
    /// of the scene.
    /// </summary>
    private bool isWin = false;

    /// <summary>
    /// These two flags record which item group finished first, so the panel slides automatically
    /// only once and never back.
    /// </summary>
    private bool isDownComplete = false;
    private bool isUpComplete = false;



    /// <summary>
    /// True while the item panel sits at local y 0, false after it slides to -768.
    /// </summary>
    private bool isDown = true;

    protected override void AddListeners()
    {
        base.AddListeners();

        // Multi-touch stays off only while this scene is listening; RemoveListeners turns it back
        // on.
        Input.multiTouchEnabled = false;
        resetAnim.AddListener(ResetAnimation);
        clinicPlayAnimSignal.AddListener(PlayItemAnim);

        clinicPlayWinAnim.AddListener(PlayWinAnimation);

        clinicItemComplete.AddListener(ItemComplete);
        
    }

    protected override void RemoveListeners()
    {
        base.RemoveListeners();

        Input.multiTouchEnabled = true;
        resetAnim.RemoveListener(ResetAnimation);
        clinicPlayAnimSignal.RemoveListener(PlayItemAnim);

        clinicPlayWinAnim.RemoveListener(PlayWinAnimation);

        clinicItemComplete.RemoveListener(ItemComplete);
    }

    /// <summary>
    /// Any running item sequence is stopped first, so only the newest one runs; the stopped one
    /// skips its remaining steps, including its drag unlock.
    /// </summary>
    void PlayItemAnim(GameClinicItemId id)
    {
        if (mCharacterAnim != null)
        {
            StopCoroutine(mCharacterAnim);
            mCharacterAnim = null;  
        }

        mCharacterAnim = StartCoroutine(showItemAnim(id));
    }

   IEnumerator showItemAnim(GameClinicItemId id)
    {
        // Spray and Cotton neither lock dragging nor spawn extra effects; they only play their
        // clip.
        if (id != GameClinicItemId.Spray && id != GameClinicItemId.Cotton) 
        {
            itemDragSignal.Dispatch(false);


            if (id == GameClinicItemId.Injector)
            {

            }
            else if (id == GameClinicItemId.Stethoscope)
            {
                // The stethoscope waits one second before its clip starts.
                yield return new WaitForSeconds(1);
            }
            else if (id == GameClinicItemId.Pill)
            {
                TallenorAudio.PlaySound("sound_effect/girl_medicine");
                TallenorLoad.Instantiate<Animation>(m_Pill, clinicModel.transform, TallenorLoad.TransStayOption.Non);
                TallenorLoad.Instantiate(m_Cup, clinicModel.transform, TallenorLoad.TransStayOption.Non);

                // The pill clears the red face tint by fading faceMaterial's alpha.
                StartCoroutine(MaterialColorFade(faceMaterial));
            }
            else if (id == GameClinicItemId.IceBag)
            {
                TallenorLoad.Instantiate(m_IceBag, clinicModel.transform, TallenorLoad.TransStayOption.Non);
                StartCoroutine(MaterialColorFade(headMaterial));
            }
        }
        

        // Perspective has no clip in TallenorClinicData, so it gets null here, the block is
        // skipped and dragging unlocks at once.
        CCAnimationData animData = clinicData.GetItemAnim(id);
        if (animData != null)
        {
            clinicModel.Animation.Play(animData);
            // Waiting the clip's length means dragging unlocks only once the character's clip has
            // finished.
            yield return new WaitForSeconds(clinicModel.Animation.GetAnimatinClipLength(animData));
        }

        if (id != GameClinicItemId.Spray && id != GameClinicItemId.Cotton) 
        {
            itemDragSignal.Dispatch(true);
        }
    }

    /// <summary>
    /// Alpha drops by 0.5 per second, so a fully opaque tint takes about two seconds to vanish.
    /// Only a material whose name contains "head" first waits 1.5 s, plays the ice bag sound and
    /// shows the particle. The particle is hidden at the end in every case.
    /// </summary>
    IEnumerator MaterialColorFade(Material mat)
    {
        if(mat.name.ToLower().Contains("head"))
        {
            yield return new WaitForSeconds(1.5f);
            TallenorAudio.PlaySound("sound_effect/hospital_16_icebag");
            m_IceBagParticle.gameObject.SetActive(true);
        }

        while (mat.GetColor("_Color").a > 0)
        {
            // The RGB channels are overwritten to white each frame; only the alpha carries the
            // fade.
            mat.SetColor("_Color", new Color(1, 1, 1, mat.GetColor("_Color").a - Time.deltaTime * 0.5f));
            yield return new WaitForEndOfFrame();
        }
        m_IceBagParticle.gameObject.SetActive(false);
    }

    /// <summary>
    /// When standby is true, poses are turned off and the standby clip plays. When it is false,
    /// poses are only re-enabled and nothing plays right away.
    /// </summary>
    private void ResetAnimation(bool standby)
    {
        if (isWin)
            return;

        animationData.SetPoseEnable(!standby);

        if (standby)
        {
            clinicModel.Animation.Play(clinicData.ClinicStandBy);
        }

    }
		

    /// <summary>
    /// Creates a temporary role under the chair's parent, dresses and places it, and attaches
    /// ClinicAnimationData as its idle clip source. It then adds the red tint materials and hides
    /// hats. Finally it copies the first hair item and hair color from m_CurRole.
    /// </summary>
    protected override void initCharacter()
    {
        base.initCharacter();

        string roleId = gameGlobalData.GetRoleId();
        string roleConfigId = gameGlobalData.GetRoleConfigID(roleId);

        clinicModel = roleControl.CreateTempRole(gameGlobalData.GetRoleConfigID(gameGlobalData.GetRoleId()), roleConfigId, chairObj.transform.parent, false);
 
        clinicModel.Dress.AddDressItem("hospital_dress_001");
        shapingRoleData.SetRoleData(clinicModel, gameGlobalData.GetRoleId(), false);
		shapingRoleData.HideFlag(clinicModel);
        clinicModel.transform.localPosition = new Vector3(0.335f, 0.324f, 0f);

        animationData = new ClinicAnimationData();
        animationData.SetPoseEnable(true);
        clinicModel.Animation.SetAnimationData(animationData);
        clinicModel.Animation.SetAnimatorController("clinic_animator");

        clinicModel.Animation.Play(clinicData.ClinicStandBy);

        AddHeadRedEffect();

        clinicModel.Dress.SetDressItemsActiveByCategory("hat", false);

        //换颜色
        List<TallenorDressItemModelSet> hairitems = m_CurRole.Dress.GetDressItemsByCategory("hair");
        // With no hair item on the current role, the hair copy and color step are skipped, and so
        // is everything after this point.
        if (hairitems == null || hairitems.Count==0)
            return;

        TallenorDressItemModelSet hairItem = hairitems[0];

        clinicModel.Dress.AddDressItem(hairItem.ItemHolder.id);
        shapingRoleData.SetHairColor(clinicModel, gameGlobalData.curRoleInfos.hairColorIndex);
    
    }

    /// <summary>
    /// Appends two slots to the head's first renderer, holding the face tint second to last and the
    /// head tint last. For example, three existing materials become five, with face at index 3 and
    /// head at index 4. Nothing changes if either tint fails to load.
    /// </summary>
    void AddHeadRedEffect()
    {
        faceMaterial = TallenorLoad.InstantiateOrCreateAssets<Material>("face_red");
        headMaterial = TallenorLoad.InstantiateOrCreateAssets<Material>("head_red");
        if(faceMaterial != null && headMaterial != null)
        {
            TallenorDressItemModelSet Head = clinicModel.Dress.GetDressItem("head");
			Material[] materials=new Material[Head.ItemRenderers[0].materials.Length+2];
			for(int i=0;i<Head.ItemRenderers[0].materials.Length;i++)
			{
				materials[i]=Head.ItemRenderers[0].materials[i];
			}
			materials[materials.Length-1]=headMaterial;
			materials[materials.Length-2]=faceMaterial;
			Head.ItemRenderers[0].materials=materials;
        }
    }

    /// <summary>
    /// Each arrow slides the item panel over 0.5 s. Touch on the main controller is disabled until
    /// the tween's onComplete turns it back on.
    /// </summary>
    protected override void OnButtonClickWithButtonName(TallenorUINormalButton button, string pButtonName)
    {
        switch (pButtonName)
        {
            case "downArrow":
                isDown = false;
                m_MainController.TouchEnable = false;
                LeanTween.moveLocalY(itemPanel, -768f, 0.5f).setEase(LeanTweenType.easeOutBack).onComplete = () => { m_MainController.TouchEnable = true; };
                break;
            case "upArrow":
                isDown = true;
                m_MainController.TouchEnable = false;
                LeanTween.moveLocalY(itemPanel, 0f, 0.5f).setEase(LeanTweenType.easeOutBack).onComplete = () => { m_MainController.TouchEnable = true; };                
                break;

            default:
                base.OnButtonClickWithButtonName(button, pButtonName);
                break;
        }
    }

    protected override void OnUnRegister()
    {
        // Destroys the registered treat objects and clears the data tables before announcing that
        // the clinic scene ended.
        clinicData.Clean();
        endSceneSignal.Dispatch(TallenorSceneID.Clinic);
        base.OnUnRegister();
    }

   

    void PlayWinAnimation()
    {
        // The win clip plays on every call. Auto switching is then turned off so the idle loop
        // does not replace it.
        clinicModel.Animation.Play(clinicData.ClinicWin);
        if(!isWin)
        {
            isWin = true;
        }

        clinicModel.Animation.SetAutoSwithEnable(false);
        heartPar.Play();
    }

    /// <summary>
    /// If the panel is at y 0 and Spray, Cotton, IceBag and Perspective are all done, it slides
    /// down and isDownComplete is set. The opposite check with the other four items slides it up.
    /// Whichever group finishes first sets its flag, and that flag blocks the other group's
    /// automatic slide back.
    /// </summary>
    void ItemComplete() 
    {
        if (isDown && !isUpComplete && clinicData.GetClinicItemState(GameClinicItemId.Spray) &&
            clinicData.GetClinicItemState(GameClinicItemId.Cotton) && clinicData.GetClinicItemState(GameClinicItemId.IceBag) && clinicData.GetClinicItemState(GameClinicItemId.Perspective))
        {
			OnButtonClickWithButtonName(null, "downArrow");
            isDownComplete = true;
        }

        if (!isDown && !isDownComplete && clinicData.GetClinicItemState(GameClinicItemId.Injector) &&
            clinicData.GetClinicItemState(GameClinicItemId.Pill) && clinicData.GetClinicItemState(GameClinicItemId.Thermometer) && clinicData.GetClinicItemState(GameClinicItemId.Stethoscope))
        {
			OnButtonClickWithButtonName(null, "upArrow");
            isUpComplete = true;
        }
    }
}
