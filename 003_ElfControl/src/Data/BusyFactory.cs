/*
 * BeginBusy works as a disposable busy scope over MainBusyEvent. Its constructor announces the
 * busy state, SetText and SetProgress send updated BusyInfo payloads that reuse the same token
 * source, and Dispose announces the end, so it is meant to wrap work in a using block.
 */
using System;
using System.Threading;
using GalvaTro.Wpf.Util.Extensions;

namespace ElfControl.Data
{
    public static class BusyFactory
    {
        /// <summary>
        /// 开始忙碌
        /// </summary>
        /// <returns></returns>
        public static BeginBusy Start(string busyContent = "执行中",
            CancellationTokenSource tokenSource = null)
        {
            // The busy state is already published when Start returns, because publishing happens
            // inside the BeginBusy constructor.
            return new BeginBusy(busyContent, tokenSource);
        }
    }

    public class BeginBusy : IDisposable
    {
        private readonly CancellationTokenSource _tokenSource;

        public BeginBusy(string busyContent = null, CancellationTokenSource tokenSource = null)
        {
            _tokenSource = tokenSource;
            this.GetEvent<MainBusyEvent>().Publish(new BusyInfo(busyContent, tokenSource));
        }

        public void SetText(string text)
        {
            this.GetEvent<MainBusyEvent>().Publish(new BusyInfo(text, _tokenSource));
        }

        /// <summary>
        /// Value, Minimum and Maximum are passed on as given, with no check that Value lies within
        /// the bounds.
        /// </summary>
        public void SetProgress(string text, double value, double minimum, double maximum)
        {
            this.GetEvent<MainBusyEvent>().Publish(new BusyInfo(text, _tokenSource)
            {
                IsProgress = true,
                Value = value,
                Minimum = minimum,
                Maximum = maximum
            });
        }

        public void Dispose()
        {
            // Uses the bool constructor, so the final message has IsBusy false, fixed content and
            // IsCanCancel left false even when a token source exists.
            this.GetEvent<MainBusyEvent>().Publish(new BusyInfo(false, _tokenSource));
        }
    }
}
