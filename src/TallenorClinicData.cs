/*
 * Shared clinic state. It holds a completion flag for each of eight items, treat item objects by
 * id, character clips by id, and the list of items that already earned stars. SetClinicItemState
 * counts false-to-true changes and sets isAllComplete when the count reaches the table size. Every
 * true state calls StarScore, which dispatches a star signal only the first time per item. Clean
 * empties the flag, object and clip tables and destroys the treat objects.
 */
using UnityEngine;
using System.Collections.Generic;
using ZenmeNia;

public  class TallenorClinicData
{
    Dictionary<GameClinicItemId, bool> mItemIsCompleted;

    /// <summary>
    /// Only incremented, never decremented. Completing, clearing and completing one item again
    /// counts it twice.
    /// </summary>
    private int completeCount = 0;

    ///<summary>
    ///所有工具是否已经完成
    ///</summary>
    public bool isAllComplete = false;

    Dictionary<GameClinicItemId, GameObject> treatItemsDic;

    public List<GameClinicItemId> userItemList = new List<GameClinicItemId>();

	public CCAnimationData ClinicStandBy = new CCAnimationData("clinic_standby01", "", WrapMode.Once);
	public CCAnimationData ClinicWin = new CCAnimationData("clinic_shengli", "voice/player@clinic_win", WrapMode.Once);

    public TallenorClinicData()
    {
        InitClinicData();

        InitAnimationData();
    }


    public void InitClinicData()
    {
        mItemIsCompleted = new Dictionary<GameClinicItemId, bool>();
        mItemIsCompleted.Add(GameClinicItemId.Injector, false);
        mItemIsCompleted.Add(GameClinicItemId.Cotton, false);
        mItemIsCompleted.Add(GameClinicItemId.IceBag, false);
        mItemIsCompleted.Add(GameClinicItemId.Perspective, false);
        mItemIsCompleted.Add(GameClinicItemId.Pill, false);
        mItemIsCompleted.Add(GameClinicItemId.Spray, false);
        mItemIsCompleted.Add(GameClinicItemId.Stethoscope, false);
        mItemIsCompleted.Add(GameClinicItemId.Thermometer, false);

        treatItemsDic = new Dictionary<GameClinicItemId, GameObject>();
    }

    public bool GetClinicItemState(GameClinicItemId itemId)
    {
        // Indexing throws KeyNotFoundException for an id missing from the table, including after
        // Clean.
        return mItemIsCompleted[itemId];
    }

    public void SetClinicItemState(GameClinicItemId itemId, bool state)
    {
        if (!mItemIsCompleted[itemId] && state)
        {
            completeCount++;

            if (completeCount == mItemIsCompleted.Count)
            {
                isAllComplete = true;
            }
        }

        mItemIsCompleted[itemId] = state;
		if (state) 
		{
			StarScore(itemId);
		}
    }

    /// <summary>
    /// The first object registered for an id wins; later ones are ignored.
    /// </summary>
    public void AddTreatItems(GameClinicItemId id, GameObject target)
    {
        if (treatItemsDic.ContainsKey(id))
            return;

        treatItemsDic.Add(id, target);
    }

    public GameObject GetTreatItem(GameClinicItemId id)
    {
        if (!treatItemsDic.ContainsKey(id))
            return null;

        return treatItemsDic[id];
    }

    [Inject]
    public GenerateStarSingal generateStarSingal { get; set; }
    //Give Star by GameClinicItemId

    public void StarScore(GameClinicItemId key)
    {

        if (this.userItemList.Contains(key))
        {
            return;
        }

        this.userItemList.Add(key);
        this.generateStarSingal.Dispatch(5, 13);
    }

    public void Clean() 
    {
        // userItemList and isAllComplete are left as they are here.
        mItemIsCompleted.Clear();

        foreach (GameObject item in treatItemsDic.Values) 
        {
            if (item != null)
                GameObject.Destroy(item);
        }
        treatItemsDic.Clear();

        ClinicAnimations.Clear();
    }

    Dictionary<GameClinicItemId, CCAnimationData> ClinicAnimations;

    void InitAnimationData()
    {
        // Cotton and Spray share one clip. Perspective gets no entry, so GetItemAnim returns null
        // for it.
        ClinicAnimations = new Dictionary<GameClinicItemId, CCAnimationData>();
        ClinicAnimations.Add(GameClinicItemId.Injector, new CCAnimationData("clinic_dazhen","voice/player@clinic_injection", WrapMode.Once));
        ClinicAnimations.Add(GameClinicItemId.Cotton, new CCAnimationData("clinic_penwu", "", WrapMode.Once));
        ClinicAnimations.Add(GameClinicItemId.Spray, new CCAnimationData("clinic_penwu", "", WrapMode.Once));
        ClinicAnimations.Add(GameClinicItemId.IceBag, new CCAnimationData("clinic_icebag", "voice/player@clinic_icebag", WrapMode.Once));
        ClinicAnimations.Add(GameClinicItemId.Thermometer, new CCAnimationData("clinic_thermometer", "", WrapMode.Once));
        ClinicAnimations.Add(GameClinicItemId.Pill, new CCAnimationData("clinic_chiyao", "", WrapMode.Once));
        ClinicAnimations.Add(GameClinicItemId.Stethoscope, new CCAnimationData("clinic_echometer", "", WrapMode.Once));
    }

    public CCAnimationData GetItemAnim(GameClinicItemId id)
    {
        if (!ClinicAnimations.ContainsKey(id))
            return null;

        return ClinicAnimations[id];
    }
}
