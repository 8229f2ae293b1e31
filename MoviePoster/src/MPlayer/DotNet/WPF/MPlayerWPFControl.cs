/*
 * Hosts a Win32 child window inside WPF. `BuildWindowCore` creates an `HwndSource` with an empty
 * `Grid` as its root and returns its handle to WPF, and `DestroyWindowCore` disposes that same
 * source when WPF tears the host down.
 */
using MPlayer.DotNet.WPF;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace MPlayer.DotNet.WPF
{
    public class MPlayerWPFControl : HwndHost
    {
        private const int WS_VISIBLE = 0x10000000; 
        private const int WS_CHILD = 0x40000000;
        private HwndSource _source;

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            var parameters = new HwndSourceParameters()
            {
                ParentWindow = hwndParent.Handle,
                WindowStyle = WS_VISIBLE | WS_CHILD
            };
            // Sets only the starting size of 720 by 480. After that, WPF layout sizes the hosted
            // window.
            parameters.SetSize(720, 480);
            _source = new HwndSource(parameters);

            var grid = new Grid();
            _source.RootVisual = grid;

            return new HandleRef(null, _source.Handle);
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            _source.Dispose();
        }
    }
}
