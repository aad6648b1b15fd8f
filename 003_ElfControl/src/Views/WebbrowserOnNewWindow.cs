using System.Reflection;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Controls;

namespace ElfControl.Views
{
    /// <summary>
    /// Hooks the browser's COM events through its connection point, so a page's new-window request
    /// reaches BeforeNewWindow, whose handler decides whether it is cancelled.
    /// </summary>
    public class WebbrowserOnNewWindow
    {
        public delegate void OnNewWindow(WebBrowserUrl2 webBrowserUrl, WebBrowserEvent webBrowserEvent);

        public event OnNewWindow BeforeNewWindow;

        public WebbrowserOnNewWindow(WebBrowser webBrowser)
        {
            var activeX = typeof(WebBrowser).GetProperty("ActiveXInstance", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(webBrowser);
            if (activeX is IConnectionPointContainer container)
            {
                var guid = typeof(INewDWWebBrowserEvent).GUID;
                container.FindConnectionPoint(ref guid, out var point);
                point.Advise(new NewWebBrowserEvent(this), out _);
            }
        }

        public void OnBeforeNewWindow(string url, out bool cancel)
        {
            var e = new WebBrowserEvent();
            BeforeNewWindow?.Invoke(new WebBrowserUrl2(url, null), e);
            cancel = e.cancel;
        }
    }
}
