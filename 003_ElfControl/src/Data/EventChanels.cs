/*
 * Declares the Prism pub/sub event types used as channels between parts of the app. Each class
 * fixes only the payload type a publisher sends and a subscriber receives, and no class holds
 * logic. Publishing and subscribing happen through GetEvent, as BusyFactory and GroupInfo show.
 */
using ElfControl.Entitys;
using Prism.Events;

namespace ElfControl.Data
{
    /// <summary>
    /// Carries no payload; subscribers are only told that a refresh happened.
    /// </summary>
    public class RefreshGroupEvent : PubSubEvent
    {
    }

    public class MainBusyEvent : PubSubEvent<BusyInfo>
    {
    }
    
    /// <summary>
    /// The tuple elements are unnamed, so publishers and subscribers must agree on the meaning of
    /// Item1 and Item2 by position.
    /// </summary>
    public class ElfApiErrorEvent : PubSubEvent<(string, int)>
    {
    }
    
    public class SelectedGroupEvent : PubSubEvent<GroupInfo>
    {
    }

    public class LoginResultEvent : PubSubEvent<bool>
    {
    }

    public class GetSessionEvent : PubSubEvent<GalvaTro.Models.Users.UserSession>
    {
    }

    public class WriteLineEvent : PubSubEvent<string>
    {
    }

    public class ShowWinElfInfoEvent : PubSubEvent<ElfInfo>
    {
    }

    /// <summary>
    /// 旋转设备事件
    /// </summary>
    public class RotateEvent : PubSubEvent<ScreenDirection>
    {
    }

    public class StatusFilterEvent : PubSubEvent<DevStatus>
    {
    }

    public class SyncActionEvent : PubSubEvent<SyncAction>
    {
    }

    public class RunTempScriptEvent : PubSubEvent<string>
    {
    }

    public class ResetIpEvent : PubSubEvent<string>
    {
    }

    public class TapCoordsEvent : PubSubEvent<TapCoordsItem>
    {
    }

    public class RegOkEvent : PubSubEvent<string>
    {
    }

    /// <summary>
    /// 触动精灵版本更改事件
    /// </summary>
    public class SoftTypeChangedEvent : PubSubEvent<SoftType>
    {
    }

    /// <summary>
    /// 1:1弹窗显示隐藏事件
    /// </summary>
    public class WinMobileInputChangedEvent : PubSubEvent<bool>
    {
    }
}
