/*
 * Binds the shared signals and data types through the base module's Bind, in InitSignals and
 * InitDatas, and drops the same types with Unbind in CleanSignals and CleanDatas. Each Clean list
 * mirrors its Init list type for type, so a new binding needs its matching Unbind added too.
 */
using TabTale;
using ZenmeNia;

namespace Game
{
    /// <summary>
    /// Binds what every scene injects. It lives on the main controller's object, so the bindings
    /// last for the whole game.
    /// </summary>
    public class GameGlobalModule : TallenorSceneModuleBase
    {
        protected override void InitSignals()
        {
            base.InitSignals();
            Bind<EndSceneSignal>();
            Bind<GenerateStarSingal>();
            Bind<GoldFlyToScoreBarFinishSignal>();
            // GameGenericSceneBase also injects this signal and the popup-close one, and listens
            // to both in AddListeners.
            Bind<TallenorUIButtonClickSignal>();
            Bind<TallenorPopupCloseSignal>();
        }

        protected override void CleanSignals()
        {
            base.CleanSignals();
            Unbind<EndSceneSignal>();
            Unbind<GenerateStarSingal>();
            Unbind<GoldFlyToScoreBarFinishSignal>();
            Unbind<TallenorUIButtonClickSignal>();
            Unbind<TallenorPopupCloseSignal>();
        }

        protected override void InitDatas()
        {
            base.InitDatas();
            // GameGenericSceneBase injects GameGlobalData, GameRecordStateModel,
            // TallenorRoleControl, ShapingRoleData and BackButtonService from this list.
            Bind<GameGlobalData>();
            Bind<GameRecordStateModel>();
            Bind<ContestData>();
            Bind<TallenorRoleControl>();
            Bind<ShapingRoleData>();
            Bind<SoundManager>();
            Bind<MusicManager>();
            Bind<NetworkCheck>();
            Bind<BackButtonService>();
        }

        protected override void CleanDatas()
        {
            base.CleanDatas();
            Unbind<GameGlobalData>();
            Unbind<GameRecordStateModel>();
            Unbind<ContestData>();
            Unbind<TallenorRoleControl>();
            Unbind<ShapingRoleData>();
            Unbind<SoundManager>();
            Unbind<MusicManager>();
            Unbind<NetworkCheck>();
            Unbind<BackButtonService>();
        }
    }
}
