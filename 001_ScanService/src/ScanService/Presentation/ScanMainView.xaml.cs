/*
 * Code-behind for a WPF window that lives in the system tray. A minimized window leaves the
 * taskbar and shows a tray icon. Double-clicking the icon restores the window, and right-clicking
 * opens a context menu. The window starts minimized after loading. A close request on a visible
 * window only minimizes it, and once the window is closed the tray icon is hidden and disposed.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using CommonProperties = Taltatec.Vanguard.ScanService.Resources;
using ContextMenu = System.Windows.Controls.ContextMenu;

namespace Taltatec.Vanguard.ScanService.Presentation
{
    public partial class ScanMainView
    {
        private readonly NotifyIcon _notifyIcon;

        public ScanMainView()
        {
            InitializeComponent();

            _notifyIcon = new NotifyIcon()
            {
                Icon = CommonProperties.scanner,
            };
            _notifyIcon.MouseDoubleClick += NotifyIcon_MouseDoubleClick;
            _notifyIcon.MouseDown += _notifyIcon_MouseDown;
            _notifyIcon.BalloonTipClosed += _notifyIcon_BalloonTipClosed;

            StateChanged += ScanMainView_StateChanged;
            Loaded += ScanMainView_Loaded;
        }

        private void _notifyIcon_BalloonTipClosed(object sender, System.EventArgs e)
        {
            // The event's sender is the icon. Hiding it here also disposes it, so closing a
            // balloon tip removes the tray icon.
            var icon = sender as NotifyIcon;
            HideNotifyIcon(icon);
        }

        private void _notifyIcon_MouseDown(object sender, MouseEventArgs e)
        {
            // Show context menu on right click
            if (e.Button == MouseButtons.Right)
            {
                // The menu is looked up in the window's resources by key and opened directly,
                // because NotifyIcon is a Windows Forms component.
                ContextMenu notifierContextMenu = (ContextMenu)FindResource("NotifierContextMenu");
                notifierContextMenu.IsOpen = true;
            }
        }

        private void Menu_Close(object sender, RoutedEventArgs e)
        {
            // Close goes through ScanMainView_OnClosing. From the tray menu the window is usually
            // minimized, so the close goes ahead; from a normal window it only minimizes.
            this.Close();
        }

        private void ScanMainView_Loaded(object sender, RoutedEventArgs e)
        {
            // Minimize application to tray after loading
            WindowState = WindowState.Minimized;
            // Minimize is also called directly, so the tray icon is visible right after load. A
            // second call through StateChanged just sets the same two values again.
            Minimize();
        }

        private void ScanMainView_StateChanged(object sender, System.EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                Minimize();
            }
            else if (WindowState == WindowState.Normal)
            {
                Normalize();
            }
        }

        private void NotifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            WindowState = WindowState.Normal;
        }

        private void Minimize()
        {
            ShowInTaskbar = false;
            _notifyIcon.Visible = true;
        }

        private void Normalize()
        {
            _notifyIcon.Visible = false;
            ShowInTaskbar = true;
        }

        private void ScanMainView_OnClosing(object sender, CancelEventArgs e)
        {
            // First close request on a normal window: it minimizes and is cancelled. A close
            // request while minimized is allowed through.
            if (WindowState != WindowState.Minimized)
            {
                WindowState = WindowState.Minimized;
                e.Cancel = true;
            }
        }

        private void ScanMainView_OnClosed(object sender, System.EventArgs e)
        {
            HideNotifyIcon(_notifyIcon);
        }

        private void HideNotifyIcon(NotifyIcon icon)
        {
            if (icon != null)
            {
                // Visible is cleared before Dispose so the icon leaves the tray.
                icon.Visible = false;
                icon.Dispose();
            }
        }
    }
}
