using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Prism.Events;

namespace GalvaTro.Wpf.Util.Extensions
{
    public static class WpfExtensionMethods
    {
        /// <summary>
        /// True when the code runs inside the XAML designer. A DependencyObject is asked
        /// directly; any other object (a view model, a boxed event args, a number) is answered
        /// for a new DependencyObject. Where the WPF assemblies cannot be loaded (test hosts)
        /// this is false.
        /// </summary>
        public static bool IsInDesignMode(this object obj)
        {
            try
            {
                return GetIsInDesignMode(obj);
            }
            catch (Exception e) when (e is System.IO.FileNotFoundException || e is System.IO.FileLoadException || e is TypeLoadException)
            {
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool GetIsInDesignMode(object obj)
        {
            var element = obj as DependencyObject ?? new DependencyObject();
            return DesignerProperties.GetIsInDesignMode(element);
        }

        /// <summary>
        /// The program-wide Prism event of the given type, from Global.EventAggregator. The
        /// object it is called on only makes the call short (this.GetEvent, 1.GetEvent).
        /// </summary>
        public static TEvent GetEvent<TEvent>(this object obj) where TEvent : EventBase, new()
        {
            return Global.EventAggregator.GetEvent<TEvent>();
        }
    }
}
