/*
 * Registers GymData with the scene's bindings before the base data setup, and removes it on
 * cleanup, so gym views can have it injected.
 */
using TallenorPlay;
using strange.extensions.context.api;
using strange.extensions.context.impl;
using UnityEngine;

public class GymSceneModule : TallenorSceneModuleBase
{
    protected override void InitDatas()
    {
        Bind<GymData>();
        base.InitDatas();
    }

    protected override void CleanDatas()
    {
        Unbind<GymData>();
        base.CleanDatas();
    }
}
