/*
 * Busy-state payload for MainBusyEvent, carrying the text, optional progress bounds and an
 * optional token source whose presence decides whether cancelling is offered.
 */
using System.Threading;

namespace ElfControl.Data
{
    public class BusyInfo
    {
        /// <summary>
        /// Used for ending or toggling busy; content is a fixed default and IsCanCancel is not set
        /// here, so it stays false.
        /// </summary>
        public BusyInfo(bool isBusy, CancellationTokenSource tokenSource)
        {
            IsBusy = isBusy;
            BusyContent = "加载中...";
            TokenSource = tokenSource;
        }

        public BusyInfo(string busyContent, CancellationTokenSource tokenSource)
        {
            IsBusy = true;
            BusyContent = busyContent;
            TokenSource = tokenSource;
            // Cancel is offered only when a token source was supplied.
            IsCanCancel = tokenSource != null;
        }
        
        public CancellationTokenSource TokenSource { get; set; }
        public bool IsCanCancel { get; set; }

        /// <summary>
        /// 是否忙碌
        /// </summary>
        public bool IsBusy { get; set; }

        /// <summary>
        /// 设置进度条
        /// </summary>
        public bool IsProgress { get; set; }

        public double Minimum { get; set; }
        /// <summary>
        /// Defaults to 100 so a 0 to 100 Value works without setting bounds.
        /// </summary>
        public double Maximum { get; set; } = 100;
        public double Value { get; set; }

        /// <summary>
        /// 显示文本
        /// </summary>
        public string BusyContent { get; set; }
    }
}
