/*
 * Collects lines published through WriteLineEvent into one timestamped Logs string and skips lines
 * that mention WebSocketSharp exceptions.
 */
using System;
using System.Linq;
using GalvaTro.CSharp;
using GalvaTro.Wpf.Util.Extensions;
using GalvaTro.Wpf.Util.Mvvm;
using ElfControl.Data;

namespace ElfControl.ViewModels
{
	public class UCDebugLogViewModel : BindableBase
	{
		public UCDebugLogViewModel()
		{
			Logs = "";
			this.GetEvent<WriteLineEvent>().Subscribe(line =>
			{
				if (line.Contains("WebSocketSharp.WebSocketException"))
				{
					return;
				}
				// Discards everything once the text passes 50,000 characters, before appending, so
				// the string cannot grow without bound.
				if (Logs.Length > 50000) Logs = "";
				Logs += ($"{DateTime.Now:HH:mm:ss} {line}\r\n");
			});
		}

		public string Logs { get => GetProperty(() => Logs); set => SetProperty(() => Logs, value); }
	}
}
