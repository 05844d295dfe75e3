using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// One clinic tool. The player drags it onto the patient. A drop on the patient uses the tool; a
/// drop anywhere else sends it back to its slot and shows its hint until it is picked up again.
/// </summary>
public class ClinicTreatItemView : GameView, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public GameClinicItemId itemId;

    /// <summary>
    /// The patient: a drop on this object or on one of its children uses the tool.
    /// </summary>
    [SerializeField]
    private GameObject m_DropTarget;

    [Inject]
    public TallenorClinicData clinicData { get; set; }

    [Inject]
    public ClinicTipsSignal clinicTipsSignal { get; set; }

    [Inject]
    public ClinicPlayAnim clinicPlayAnimSignal { get; set; }

    [Inject]
    public ClinicItemComplete clinicItemComplete { get; set; }

    [Inject]
    public ClinicPlayWinAnim clinicPlayWinAnim { get; set; }

    [Inject]
    public ClinicItemDragSingal itemDragSignal { get; set; }

    private bool m_CanDrag = true;
    private bool m_IsDragging;
    private bool m_TipShown;
    private bool m_WinPending;
    private Vector3 m_SlotPos;

    protected override void Start()
    {
        base.Start();
        m_SlotPos = transform.localPosition;
        clinicData.AddTreatItems(itemId, gameObject);
    }

    protected override void AddListeners()
    {
        base.AddListeners();
        itemDragSignal.AddListener(SetDragEnable);
    }

    protected override void RemoveListeners()
    {
        itemDragSignal.RemoveListener(SetDragEnable);
        base.RemoveListeners();
    }

    /// <summary>
    /// A tool whose effect moved it (the syringe) goes back to its slot once dragging is allowed again.
    /// </summary>
    private void SetDragEnable(bool enable)
    {
        m_CanDrag = enable;
        if (enable && !m_IsDragging)
            transform.localPosition = m_SlotPos;
        if (enable && m_WinPending)
            PlayWin();
    }

    private void PlayWin()
    {
        m_WinPending = false;
        clinicPlayWinAnim.Dispatch();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!m_CanDrag)
            return;

        m_IsDragging = true;
        if (m_TipShown)
        {
            m_TipShown = false;
            clinicTipsSignal.Dispatch(itemId, false);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!m_IsDragging)
            return;

        // Stand-in: screen and world positions are the same.
        transform.position = new Vector3(eventData.position.x, eventData.position.y, transform.position.z);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!m_IsDragging)
            return;

        m_IsDragging = false;

        GameObject over = eventData.pointerEnter;
        bool onPatient = m_DropTarget != null && over != null
            && (over == m_DropTarget || over.transform.IsChildOf(m_DropTarget.transform));
        if (!onPatient)
        {
            transform.localPosition = m_SlotPos;
            m_TipShown = true;
            clinicTipsSignal.Dispatch(itemId, true);
            return;
        }

        // The win plays once: on the drop that completes the last tool.
        bool wasAllComplete = clinicData.isAllComplete;
        clinicData.SetClinicItemState(itemId, true);
        clinicPlayAnimSignal.Dispatch(itemId);
        clinicItemComplete.Dispatch();

        transform.localPosition = m_SlotPos;
        IDragItemAnim anim = GetComponent<IDragItemAnim>();
        if (anim != null)
            anim.Play();

        // The win follows the patient's reaction to the last tool: a tool that locks dragging
        // unlocks it when its reaction ends.
        if (!wasAllComplete && clinicData.isAllComplete)
        {
            m_WinPending = true;
            if (m_CanDrag)
                PlayWin();
        }
    }
}
