/*
 * Named group entry for a check combo box; Name goes through GetProperty/SetProperty while
 * IsChecked is a plain property.
 */
using GalvaTro.Models.Base;
using ZdfFlatUI;

namespace ElfControl.Entitys
{
    public class GroupInfoEx : DtoDomain, ICheckComboBoxItem
    {
        public string Name
        {
            get => GetProperty(() => Name);
            set => SetProperty(() => Name, value);
        }

        public bool IsChecked { get; set; }
    }
}
