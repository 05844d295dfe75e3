/*
 * Binds the clinic scene's seven signal types and its data class in the module's init steps and
 * unbinds the same set in its clean steps. In each step, base work runs first.
 */
using UnityEngine;
using strange.extensions.context.api;
using strange.extensions.context.impl;
using ZenmeNia;


public  class TallenorClinicModule:TallenorSceneModuleBase
{

    protected override void InitSignals()
    {
        base.InitSignals();
        Bind<ClinicTipsSignal>();
        Bind<ClinicHandSignal>();

        Bind<ClinicResetAnim>();
        Bind<ClinicPlayAnim>();
        Bind<ClinicItemDragSingal>();
        Bind<ClinicPlayWinAnim>();
        Bind<ClinicItemComplete>();
    }

    protected override void CleanSignals()
    {
        base.CleanSignals();
        Unbind<ClinicTipsSignal>();
        Unbind<ClinicHandSignal>();

        Unbind<ClinicResetAnim>();
        Unbind<ClinicPlayAnim>();
        Unbind<ClinicItemDragSingal>();
        Unbind<ClinicPlayWinAnim>();
        Unbind<ClinicItemComplete>();
    }

    protected override void InitDatas()
    {
        base.InitDatas();
        // The constructor builds the item table, so each new TallenorClinicData starts with all eight
        // items incomplete.
        Bind<TallenorClinicData>();
    }

    protected override void CleanDatas()
    {
        base.CleanDatas();
        Unbind<TallenorClinicData>();
    }
}
