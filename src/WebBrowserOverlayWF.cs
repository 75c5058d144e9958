/*
 * Hosts a WinForms WebBrowser in a borderless form without a taskbar entry, kept aligned over a
 * WPF element. The form is a separate top-level window, not part of the WPF visual tree. The
 * constructor builds the form and waits for the owner's Loaded event. Once the owner has a handle,
 * the form is positioned, shown as owned by it, and made to follow moves and size changes. Closing
 * the owner closes the form.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace dorveren
{
    /// <summary>
    /// 把 WinForms 的 WebBrowser 放进无边框窗体,盖在 WPF 占位控件上,随窗口移动和占位控件大小变化
    /// </summary>
    public class WebBrowserOverlayWF
    {
        private FrameworkElement placementTarget;
        private Window owner;
        private Form form = new Form();

        public System.Windows.Forms.WebBrowser WebBrowser { get; private set; }

        public WebBrowserOverlayWF(FrameworkElement placementTarget)
        {
            this.placementTarget = placementTarget;
            // The element must already sit inside a window. Otherwise owner is null and the Loaded
            // subscription below fails.
            owner = Window.GetWindow(placementTarget);

            form.FormBorderStyle = FormBorderStyle.None;
            form.ShowInTaskbar = false;
            form.StartPosition = FormStartPosition.Manual;
            WebBrowser = new System.Windows.Forms.WebBrowser();
            WebBrowser.Dock = DockStyle.Fill;
            form.Controls.Add(WebBrowser);

            owner.Loaded += Owner_Loaded;
            owner.Closed += (s, e) => form.Close();
        }

        private void Owner_Loaded(object sender, RoutedEventArgs e)
        {
            Reposition();
            NativeWindow ownerHandle = new NativeWindow();
            // Wrapping the WPF window's HWND in a NativeWindow lets it act as the WinForms owner,
            // so the form stays above that window.
            ownerHandle.AssignHandle(new WindowInteropHelper(owner).Handle);
            form.Show(ownerHandle);

            owner.LocationChanged += (s, args) => Reposition();
            placementTarget.SizeChanged += (s, args) => Reposition();
        }

        /// <summary>
        /// 把窗体放到占位控件上,大小按 DPI 换成像素
        /// </summary>
        private void Reposition()
        {
            // PointToScreen returns device pixels, but ActualWidth and ActualHeight are in
            // 1/96-inch units. At 144 DPI a 400-unit-wide target becomes 400*144/96 = 600 pixels.
            System.Windows.Point p = placementTarget.PointToScreen(new System.Windows.Point());
            form.Location = new System.Drawing.Point((int)p.X, (int)p.Y);
            form.Size = new System.Drawing.Size((int)(placementTarget.ActualWidth * WindowUtil.DpiX / 96), (int)(placementTarget.ActualHeight * WindowUtil.DpiY / 96));
        }
    }
}
