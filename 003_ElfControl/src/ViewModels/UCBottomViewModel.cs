/*
 * Backs the bottom status bar. A recurring TimerServer callback copies the system time, allowed
 * device count, update flag and per-device expiry data from RuntimeData and SoftUpdateServer into
 * bindable properties. The expiry list is kept stable by refreshing its items in place while their
 * numbers and times still match. Three commands open the recharge or password dialog or start a
 * software update.
 */
using Renci.SshNet.Messages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Policy;
using GalvaTro.CSharp;
using GalvaTro.Wpf.Util;
using GalvaTro.Wpf.Util.Mvvm;
using ElfControl.Servers;
using ElfControl.Views;

namespace ElfControl.ViewModels
{
	public class UCBottomViewModel : BindableBase
	{
		public UCBottomViewModel()
		{
			// The callback goes through DispatcherHelper.Invoke so that bound properties change on
			// the dispatcher, and it reads RuntimeData.CurrentUser again on every run.
			TimerServer.AddSecAction(() =>
			{
				DispatcherHelper.Invoke(() =>
				{
					SystemTime = RuntimeData.SystemTime;
					MaxDeviceCount = RuntimeData.CurrentUser.AllowCount;
					HasNewVersion = SoftUpdateServer.HasNewVersion;
					SetDeviceExpirationInfos(RuntimeData.CurrentUser.DeviceNumberInfos.Select(x => new DeviceExpirationInfo()
					{
						Number = x.Number,
						ExpirationTime = x.ExpirationTime,
					}).ToList());
				});
			}, 1, 0);
			DeviceExpirationInfos = new ObservableCollection<DeviceExpirationInfo>();
			RechargeCommand = new RelayCommand(() =>
			{
				WinRecharge winRecharge = new WinRecharge();
				winRecharge.ShowOwnerDialog();
			});
			PasswordUpdateCommand = new RelayCommand(() =>
			{
				WinUpdatePwd winUpdatePwd = new WinUpdatePwd();
				winUpdatePwd.ShowOwnerDialog();
			});

			UpdateCommand = new RelayCommand(() =>
			{
				SoftUpdateServer.UpdateIf(true);
			});
			// Set once here so the flag is right before the first timer tick.
			HasNewVersion = SoftUpdateServer.HasNewVersion;
		}
		/// <summary>
		/// Keeps the existing collection when it has the same count and every item matches by
		/// position on Number and ExpirationTime, and refreshes each item's countdown text;
		/// otherwise the whole collection is replaced. For example, current [1,2] against incoming
		/// [1,3]: item 1 is refreshed, item 2 differs, so the new list replaces the collection and
		/// its items are refreshed only on a later call.
		/// </summary>
		void SetDeviceExpirationInfos(List<DeviceExpirationInfo> infos)
		{
			var clear = false;
			if (DeviceExpirationInfos.Count == infos.Count)
			{
				for (var i = 0; i < infos.Count; i++)
				{
					if (DeviceExpirationInfos[i].Number != infos[i].Number || DeviceExpirationInfos[i].ExpirationTime != infos[i].ExpirationTime)
					{
						clear = true;
						break;
					}
					DeviceExpirationInfos[i].Refresh();
				}
			}
			else
			{
				clear = true;
			}
			if (clear) DeviceExpirationInfos = new ObservableCollection<DeviceExpirationInfo>(infos);
		}

		public DateTime SystemTime { get => GetProperty(() => SystemTime); set => SetProperty(() => SystemTime, value); }
		public ObservableCollection<DeviceExpirationInfo> DeviceExpirationInfos { get => GetProperty(() => DeviceExpirationInfos); set => SetProperty(() => DeviceExpirationInfos, value); }
		public bool HasNewVersion { get => GetProperty(() => HasNewVersion); set => SetProperty(() => HasNewVersion, value); }
		public int MaxDeviceCount
		{
			get => GetProperty(() => MaxDeviceCount);
			set => SetProperty(() => MaxDeviceCount, value);
		}
		public RelayCommand RechargeCommand { get; }
		public RelayCommand PasswordUpdateCommand { get; }
		public RelayCommand UpdateCommand { get; }
	}

	public class DeviceExpirationInfo : BindableBase
	{
		public int Number { get => GetProperty(() => Number); set => SetProperty(() => Number, value); }
		public DateTime ExpirationTime { get => GetProperty(() => ExpirationTime); set => SetProperty(() => ExpirationTime, value); }
		public string ExpirationFormat { get => GetProperty(() => ExpirationFormat); set => SetProperty(() => ExpirationFormat, value); }
		public double ExpirationDay { get => GetProperty(() => ExpirationDay); set => SetProperty(() => ExpirationDay, value); }
		public void Refresh()
		{
			// Picks the largest unit with a positive count: 30 hours left gives Days 1, and 90
			// minutes gives Hours 1. When the time has passed or less than a minute is left,
			// ExpirationFormat keeps its previous value, while ExpirationDay drops to zero or
			// below.
			var subtract = ExpirationTime - DateTime.Now;
			if (subtract.Days > 0)
			{
				ExpirationFormat = $"{subtract.Days}天后到期";
			}
			else if (subtract.Hours > 0)
			{
				ExpirationFormat = $"{subtract.Hours}小时后到期";
			}
			else if (subtract.Minutes > 0)
			{
				ExpirationFormat = $"{subtract.Minutes}分钟后到期";
			}
			ExpirationDay = subtract.TotalDays;
		}
	}
}
