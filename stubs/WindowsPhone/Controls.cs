// Stands in for the controls, input, imaging, navigation and timer types of Windows Phone that the
// app uses. Nothing is drawn: the controls hold what the app sets on them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Media.Imaging;

namespace System.Windows.Controls
{
    public class ContentControl : FrameworkElement
    {
        public object Content { get; set; }
    }

    public class UserControl : ContentControl { }

    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel { }

    public class StackPanel : Panel { }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        // Host side: the user taps the button.
        public void RaiseClick()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class Image : FrameworkElement
    {
        public BitmapImage Source { get; set; }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage
    {
        // The picture would be decoded and drawn here; this machine has no screen.
        public void SetSource(Stream streamSource) { }
    }
}

namespace System.Windows.Input
{
    public class MouseEventArgs : RoutedEventArgs
    {
        private readonly Point position;

        public MouseEventArgs(Point position)
        {
            this.position = position;
        }

        public Point GetPosition(UIElement relativeTo)
        {
            return position;
        }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public MouseButtonEventArgs(Point position) : base(position) { }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content)
        {
            Content = content;
        }

        public object Content { get; private set; }
    }
}

namespace System.Windows.Threading
{
    /// <summary>Ticks on a pool thread, holding the UI thread's lock as the host does for each command.</summary>
    public class DispatcherTimer
    {
        internal static readonly object UiThread = new object();
        private Timer timer;

        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get { return timer != null; } }
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            timer = new Timer(_ =>
            {
                lock (UiThread)
                    if (IsEnabled) Tick?.Invoke(this, EventArgs.Empty);
            }, null, Interval, Interval);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
