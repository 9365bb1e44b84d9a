/*
 * Runs the program without a main window. The constructor puts an icon with Info and Exit menu
 * items in the notification area, shows a startup balloon, and then starts the local WebSocket
 * server. The context keeps the message loop running until Exit calls Application.Exit.
 */
using EDOC.CA.Plugin.Properties;
using EDOC.CA.Plugin.WebSocketServices;
using System;
using System.Windows.Forms;

namespace EDOC.CA.Plugin
{
    public class EdocCaPluginApplicationContext : ApplicationContext
    {
        private NotifyIcon trayIcon;

        public EdocCaPluginApplicationContext()
        {
            InitTrayIcon();
            InitWebSocket();
        }

        private void Exit(object sender, EventArgs e)
        {
            // Hide tray icon, otherwise it will remain shown until user mouses over it
            trayIcon.Visible = false;

            Application.Exit();
        }

        private void Info(object sender, EventArgs e)
        {
            // Product name and version come from the assembly metadata and appear in a modal box
            // on the UI thread.
            MessageBox.Show(
                "Name: " + Application.ProductName + " " + Environment.NewLine
                + "Version: " + Application.ProductVersion + " " + Environment.NewLine
                + "Support: support@helpdesk.example"
                , "EDOC-CA Plugin Infomation", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void InitTrayIcon()
        {
            trayIcon = new NotifyIcon()
            {
                Text = Application.ProductName,
                Icon = Resources.AppIcon,
                BalloonTipTitle = Application.ProductName,
                BalloonTipText = Application.ProductName + " " + Application.ProductVersion + " đã chạy.",
                ContextMenu = new ContextMenu(new MenuItem[]
                {
                    new MenuItem("Info", Info),
                    new MenuItem("Exit", Exit)
                }),
                Visible = true
            };

            // The 1000 ms argument is only a requested timeout, and the shell decides how long the
            // balloon really stays.
            trayIcon.ShowBalloonTip(1000);

        }

        private void InitWebSocket()
        {
            // The server is held in a static field of EdocWebSockerServer, so its lifetime is not
            // bound to this context object.
            EdocWebSockerServer.Init();
        }
    }
}
