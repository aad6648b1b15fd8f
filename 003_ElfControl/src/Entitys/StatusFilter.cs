/*
 * A checkable device-status filter entry. Checking it publishes its Status on StatusFilterEvent,
 * and Name shows the Status description from GetDescription.
 */
using GalvaTro.Wpf.Util.Extensions;
using GalvaTro.Wpf.Util.Mvvm;
using ElfControl.Data;

namespace ElfControl.Entitys
{
    public class StatusFilter : BindableBase
    {
        public int Count
        {
            get => GetProperty(() => Count);
            set => SetProperty(() => Count, value);
        }

        public bool IsChecked
        {
            get => GetProperty(() => IsChecked);
            // Only the change to checked publishes; unchecking sends nothing, so subscribers learn
            // only of newly selected statuses.
            set => SetProperty(() => IsChecked, value, () =>
            {
                if (IsChecked)
                {
                    this.GetEvent<StatusFilterEvent>().Publish(Status);
                }
            });
        }

        public DevStatus Status { get; set; }

        public string Name => Status.GetDescription();
    }
}
