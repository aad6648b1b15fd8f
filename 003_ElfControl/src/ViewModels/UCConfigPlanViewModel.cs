using System.Collections.ObjectModel;
using GalvaTro.Wpf.Util.Mvvm;
using ElfControl.Entitys;

namespace ElfControl.ViewModels
{
	public class UCConfigPlanViewModel : BindableBase
	{
		public ObservableCollection<ConfigPlan> ConfigPlans => RuntimeData.ConfigPlans;

		/// <summary>
		/// Brings every plan up to its script's current UI defaults.
		/// </summary>
		public void Refresh()
		{
			foreach (var plan in ConfigPlans)
				plan.RefreshConfig();
		}
	}
}
