// Stand-in for Prism.Regions: named regions are ContentControls marked with RegionManager.RegionName;
// a view registered with a region is resolved from the container and set as its content.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;

namespace Prism.Regions
{
    public interface IRegionManager
    {
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
    }

    public class RegionManager : IRegionManager
    {
        private static readonly Dictionary<string, ContentControl> Regions = new();
        private static readonly Dictionary<string, Type> Pending = new();

        public static readonly DependencyProperty RegionNameProperty =
            DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager),
                new PropertyMetadata(null, OnRegionNameChanged));

        public static string GetRegionName(DependencyObject obj) => (string)obj.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject obj, string value) => obj.SetValue(RegionNameProperty, value);

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ContentControl host || e.NewValue is not string name) return;
            Regions[name] = host;
            if (Pending.TryGetValue(name, out var viewType))
            {
                Pending.Remove(name);
                Show(host, viewType);
            }
        }

        private static void Show(ContentControl host, Type viewType)
        {
            var container = UnityContainerExtension.Current;
            host.Content = container != null ? container.Resolve(viewType) : Activator.CreateInstance(viewType);
        }

        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            if (Regions.TryGetValue(regionName, out var host)) Show(host, viewType);
            else Pending[regionName] = viewType;
            return this;
        }
    }
}
