/*
 * Holds the state that one gym session shares: the chosen grade and its spawn settings, the
 * running counters, the game state, the character controller and the signals the scene's views use
 * to talk to each other. InitGymData fills two fixed tables of button positions. The two getters
 * then pick random entries while skipping the three most recently used, so InitGymData must run
 * before any button is spawned.
 */
using System.Collections.Generic;
using UnityEngine;
using strange.extensions.signal.impl;

public enum GYMType
{
	None,
	Jump,
	Balance,
	Rotate
}

public enum GYMGrade {

    Easy,
    Normal,
    Hard,
    None
}

public enum GYMGameState
{
    Start,
    Stop,
    Over,
    None
}

public class GymData
{

    /// <summary>
    /// Gold counted toward the stage thresholds of 33, 66 and 100 used by GymDanceButtonController.
    /// </summary>
    public int goldScore;

    public bool isCanCreateGymBtn;

	/// <summary>
	/// Cut-off for double buttons: a roll of 0 to 99 at or below it spawns a double.
	/// GymSceneManager sets it per grade to 10, 30 or 50.
	/// </summary>
	public int DoubleButtonRatio;

	/// <summary>
	/// Seconds between spawned buttons, set per grade.
	/// </summary>
	public float delayTime;

    public int CombooNum;

    public int MaxCombooNum;

    public int ScoreNum;

	public int PerfectNum;

    /// <summary>
    /// Stays None until the grade popup sets it.
    /// </summary>
    public GYMGrade gymCrtGrade = GYMGrade.None;

    public GYMGameState gameState = GYMGameState.None;


    public GymCharacterController m_CharacterControl;
    
    // ------------    Signals   ----------------------
    public Signal<int> gymShowSendScoreSignal = new Signal<int>();

    public Signal<int, Vector3> gymClickButtonSignal = new Signal<int, Vector3>();

    public Signal gymMissSignal = new Signal();

    public Signal gymClickPerfectSignal = new Signal();

	public Signal<int, Vector3> gymGenerateStarSignal = new Signal<int, Vector3>();

    public Signal gymStartGameSignal = new Signal();

    public Signal gymStopGameSignal = new Signal();

    public Signal gymSelectGrade = new Signal();



    private int mDanceFontIndex = -1;

    /// <summary>
    /// Indices of the last three single-button positions handed out, which getDanceOneButtonData
    /// skips.
    /// </summary>
    private List<int> randmOneButtonIndexList = new List<int>();

    private int mDanceTwoFontIndex = -1;

    private List<int> randmTwoButtonIndexList = new List<int>();


    private TallenorDanceOneButtonClickData[] mDanceOneButtonDatas;

    private TallenorDanceTwoButtonClickData[] mDanceTwoButtonDatas;

	public GymData()
	{
		
	}

    public void InitGymData() {
        mDanceOneButtonDatas = new TallenorDanceOneButtonClickData[]{new TallenorDanceOneButtonClickData(177,116), new TallenorDanceOneButtonClickData(-235,104), new TallenorDanceOneButtonClickData(171,-211), new TallenorDanceOneButtonClickData(-246,-186), new TallenorDanceOneButtonClickData(-15,-55)};
        mDanceTwoButtonDatas = new TallenorDanceTwoButtonClickData[]{new TallenorDanceTwoButtonClickData(-246,-203,180,-123), new TallenorDanceTwoButtonClickData(-243,83,223,135), new TallenorDanceTwoButtonClickData(-245,-209,181,-125), new TallenorDanceTwoButtonClickData(-206,94,180,135), new TallenorDanceTwoButtonClickData(-270,-226,190,-166)};
    }

    /// <summary>
    /// Rerolls until the index is not among the last three, then records it and drops the oldest.
    /// With five entries, each pick comes from the two left: after 0, 2 and 4, the next is 1 or 3.
    /// The table must hold more than three entries or the loop cannot end.
    /// </summary>
    public TallenorDanceOneButtonClickData getDanceOneButtonData()
    {
        int index = UnityEngine.Random.Range(0, mDanceOneButtonDatas.Length);
        while (randmOneButtonIndexList.Contains(index))
        {
            index = UnityEngine.Random.Range(0, mDanceOneButtonDatas.Length);
        }

        randmOneButtonIndexList.Add(index);
        if (randmOneButtonIndexList.Count > 3)
        {
            randmOneButtonIndexList.RemoveAt(0);
        }

        return mDanceOneButtonDatas[index];
    }

	/// <summary>
	/// Same rule as getDanceOneButtonData, applied to the double-button table with its own history
	/// list.
	/// </summary>
	public TallenorDanceTwoButtonClickData getDanceTwoButtonData()
    {
        int index = UnityEngine.Random.Range(0, mDanceTwoButtonDatas.Length);
        while (randmTwoButtonIndexList.Contains(index))
        {
            index = UnityEngine.Random.Range(0, mDanceTwoButtonDatas.Length);
        }

        randmTwoButtonIndexList.Add(index);
        if (randmTwoButtonIndexList.Count > 3)
        {
            randmTwoButtonIndexList.RemoveAt(0);
        }
        return mDanceTwoButtonDatas[index];
    }
}

/// <summary>
/// Immutable position pair for a single button, passed to SetButtonPosition.
/// </summary>
public class TallenorDanceOneButtonClickData
{
    public TallenorDanceOneButtonClickData(float pButtonPosX, float pButtonPosY)
    {
        this.ButtonPosX = pButtonPosX;
        this.ButtonPosY = pButtonPosY;
    }

    public float ButtonPosX { get; private set; }
    public float ButtonPosY { get; private set; }
}

public class TallenorDanceTwoButtonClickData
{
    public TallenorDanceTwoButtonClickData(float pButton1PosX, float pButton1PosY, float pButton2PosX, float pButton2PosY)
    {
        this.Button1PosX = pButton1PosX;
        this.Button1PosY = pButton1PosY;
        this.Button2PosX = pButton2PosX;
        this.Button2PosY = pButton2PosY;
    }

    public float Button1PosX { get; private set; }
    public float Button1PosY { get; private set; }
    public float Button2PosX { get; private set; }
    public float Button2PosY { get; private set; }
}
