// Stand-in for ZdfFlatUI's Notifiaction (ZdfFlatUI is not served): notification cards on the screen.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace ZdfFlatUI
{
    /// <summary>One notification (sic: "Notifiaction"): title, text and prompt type.</summary>
    public class NotifiactionModel : INotifyPropertyChanged
    {
        private string _title;
        private string _content;
        private EnumPromptType _notifiactionType;

        public string Title
        {
            get => _title;
            set => Set(ref _title, value);
        }

        public string Content
        {
            get => _content;
            set => Set(ref _content, value);
        }

        public EnumPromptType NotifiactionType
        {
            get => _notifiactionType;
            set => Set(ref _notifiactionType, value);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// Shows notifications as a stack of cards at the bottom right of the work area. Each card
    /// closes on its "×" or after <see cref="DisplayTime"/>; at most <see cref="MaxCount"/> are
    /// shown (the oldest goes first). Must be used on the UI thread; the host window is created on
    /// first use and closed when the last card goes.
    /// </summary>
    public class Notifiaction
    {
        public TimeSpan DisplayTime { get; } = TimeSpan.FromSeconds(8);

        public int MaxCount { get; } = 5;

        private Window _window;
        private StackPanel _panel;
        private readonly List<(NotifiactionModel Model, FrameworkElement Card, DispatcherTimer Timer)> _cards =
            new List<(NotifiactionModel, FrameworkElement, DispatcherTimer)>();

        public void AddNotifiaction(NotifiactionModel model)
        {
            if (model == null) return;
            EnsureWindow();

            while (_cards.Count >= Math.Max(1, MaxCount))
                RemoveNotification(_cards[0].Model);

            var card = CreateCard(model);
            var timer = new DispatcherTimer { Interval = DisplayTime };
            timer.Tick += (s, e) => RemoveNotification(model);
            _cards.Add((model, card, timer));
            _panel.Children.Add(card);
            timer.Start();

            if (!_window.IsVisible) _window.Show();
            PlaceWindow();
        }

        public void RemoveNotification(NotifiactionModel model)
        {
            var index = _cards.FindIndex(c => ReferenceEquals(c.Model, model));
            if (index < 0) return;

            var entry = _cards[index];
            entry.Timer.Stop();
            _cards.RemoveAt(index);
            _panel?.Children.Remove(entry.Card);

            if (_cards.Count == 0 && _window != null)
            {
                // Closed rather than hidden, so a hidden window cannot keep the application alive.
                var window = _window;
                _window = null;
                _panel = null;
                window.Close();
            }
        }

        private void EnsureWindow()
        {
            if (_window != null) return;

            _panel = new StackPanel { VerticalAlignment = VerticalAlignment.Bottom };
            _window = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                Width = 340,
                SizeToContent = SizeToContent.Height,
                Content = _panel
            };

            var main = Application.Current?.MainWindow;
            if (main != null && main.IsLoaded && !ReferenceEquals(main, _window))
                _window.Owner = main;

            _window.SizeChanged += (s, e) => PlaceWindow();
            _window.Closed += (s, e) =>
            {
                // Closed from outside (e.g. with its owner): drop the cards with it.
                if (ReferenceEquals(s, _window))
                {
                    foreach (var c in _cards) c.Timer.Stop();
                    _cards.Clear();
                    _window = null;
                    _panel = null;
                }
            };
        }

        private void PlaceWindow()
        {
            if (_window == null) return;
            var area = SystemParameters.WorkArea;
            _window.Left = area.Right - _window.Width - 8;
            var height = double.IsNaN(_window.ActualHeight) || _window.ActualHeight <= 0 ? 0 : _window.ActualHeight;
            _window.Top = area.Bottom - height - 8;
        }

        private FrameworkElement CreateCard(NotifiactionModel model)
        {
            var accent = AccentBrush(model.NotifiactionType);

            var title = new TextBlock
            {
                Text = model.Title ?? string.Empty,
                FontWeight = FontWeights.Bold,
                FontSize = 14,
                Foreground = accent,
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center
            };
            var close = new Button
            {
                Content = "×",
                Padding = new Thickness(6, 0, 6, 0),
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            close.Click += (s, e) => RemoveNotification(model);

            var header = new DockPanel();
            DockPanel.SetDock(close, Dock.Right);
            header.Children.Add(close);
            header.Children.Add(title);

            var content = new TextBlock
            {
                Text = model.Content ?? string.Empty,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 6, 0, 0),
                Foreground = Brushes.Black
            };

            var body = new StackPanel();
            body.Children.Add(header);
            body.Children.Add(content);

            return new Border
            {
                Margin = new Thickness(0, 6, 0, 0),
                Padding = new Thickness(12, 8, 8, 10),
                Background = Brushes.White,
                BorderBrush = accent,
                BorderThickness = new Thickness(4, 1, 1, 1),
                CornerRadius = new CornerRadius(3),
                Child = body
            };
        }

        private static Brush AccentBrush(EnumPromptType type)
        {
            if (type.IsWarn()) return Brushes.DarkOrange;
            if (type.IsError()) return Brushes.IndianRed;
            if (type == EnumPromptType.Success) return Brushes.SeaGreen;
            return Brushes.DodgerBlue;
        }
    }
}
