/*
 * Receives browser COM events and passes only NewWindow3 on, to the WebbrowserOnNewWindow it was
 * built with; the URL and the cancel flag go to OnBeforeNewWindow. BeforeNavigate2 and NewWindow2
 * do nothing. WebBrowserUrl2 carries a URL and a frame name, and WebBrowserEvent a settable cancel
 * flag.
 */
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Threading;

/*WebBrowser实现打开页面中的链接（target="_blank"）在新窗口中打开的功能*/
namespace ElfControl.Views
{
    public class NewWebBrowserEvent : System.Runtime.InteropServices.StandardOleMarshalObject, INewDWWebBrowserEvent
    {
        WebbrowserOnNewWindow web;

        public NewWebBrowserEvent(WebbrowserOnNewWindow webbrowserOnNewWindow)
        {
            this.web = webbrowserOnNewWindow;
        }

        public void BeforeNavigate2(object pDisp, ref object urlObject, ref object flags, ref object targetFrameName, ref object postData, ref object headers, ref bool cancel)
        {
        }

        public void NewWindow2(ref object ppDisp, ref bool cancel)
        {
        }

        public void NewWindow3(object pDisp, ref bool cancel, ref object flags, ref object URLContext, ref object URL)
        {
            // URL is cast to string, so the event must supply a string or null.
            web.OnBeforeNewWindow((string)URL, out cancel);
        }
    }

    public class WebBrowserUrl2
    {
        public string Url { get; }
        public string Frame { get; }

        public WebBrowserUrl2(string url, string frame)
        {
            this.Url = url;
            this.Frame = frame;
        }
    }

    public class WebBrowserEvent
    {
        /// <summary>
        /// A handler sets this to true to ask for the new window to be cancelled.
        /// </summary>
        public bool cancel = false;
    }
}
