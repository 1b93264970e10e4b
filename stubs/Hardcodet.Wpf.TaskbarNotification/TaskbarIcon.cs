// Stand-in for Hardcodet.Wpf.TaskbarNotification (the WPF NotifyIcon library), which is not to be
// had here. TaskbarIcon shows a WinForms NotifyIcon with the program's icon, raises
// TrayMouseDoubleClick on a double-click and opens its ContextMenu on a right-click.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        public static readonly RoutedEvent TrayMouseDoubleClickEvent = EventManager.RegisterRoutedEvent(
            "TrayMouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        public event RoutedEventHandler TrayMouseDoubleClick
        {
            add { AddHandler(TrayMouseDoubleClickEvent, value); }
            remove { RemoveHandler(TrayMouseDoubleClickEvent, value); }
        }

        private readonly System.Windows.Forms.NotifyIcon notifyIcon = new System.Windows.Forms.NotifyIcon();

        public TaskbarIcon()
        {
            notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath)
                ?? System.Drawing.SystemIcons.Application;
            notifyIcon.MouseDoubleClick += (s, e) => RaiseEvent(new RoutedEventArgs(TrayMouseDoubleClickEvent, this));
            notifyIcon.MouseUp += NotifyIcon_MouseUp;
            notifyIcon.Visible = true;
            if (Application.Current != null)
            {
                Application.Current.Exit += (s, e) => Dispose();
            }
        }

        private void NotifyIcon_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Right || ContextMenu == null)
            {
                return;
            }
            ContextMenu.Placement = PlacementMode.MousePoint;
            ContextMenu.IsOpen = true;
            // A menu of a window-less tray icon closes on an outside click only when it has the
            // foreground.
            HwndSource source = PresentationSource.FromVisual(ContextMenu) as HwndSource;
            if (source != null)
            {
                SetForegroundWindow(source.Handle);
            }
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        public void Dispose()
        {
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
        }
    }
}
