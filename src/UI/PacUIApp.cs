using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using RevitAccelerator.UiInterop;
using RevitAccelerator.UiInterop.Eventing;

namespace RevitAccelerator.UI
{
    /// <summary>
    /// PAC's tray icon: its tooltip shows the cache status, and its Help item opens the help link
    /// that the core sends.
    /// </summary>
    public class PacUIApp
    {
        private readonly NotifyIcon _notifyIcon = new NotifyIcon { Icon = SystemIcons.Application, Text = "PAC" };
        private PacEventManager _uiToCoreEventManager;

        public void SetupCommunicationWithCore(PacEventManager uiToCoreEventManager, PacEventManager coreToUiEventManager)
        {
            _uiToCoreEventManager = uiToCoreEventManager;
            coreToUiEventManager.Subscribe(PacEvents.HelpLink, link => Process.Start(link));
            coreToUiEventManager.Subscribe(PacEvents.CacheStatus, status => _notifyIcon.Text = status);
        }

        public void DisplaySystemTray()
        {
            _notifyIcon.ContextMenuStrip = new ContextMenuStrip();
            _notifyIcon.ContextMenuStrip.Items.Add("Help", null, (sender, e) => _uiToCoreEventManager.Publish(PacEvents.HelpRequested, null));
            _notifyIcon.Visible = true;
        }
    }
}
