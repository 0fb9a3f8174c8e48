/*
 * Raises a bubbling MouseHorizontalWheel routed event, carrying MouseHorizontalWheelEventArgs, on the
 * element under the mouse when its window receives WM_MOUSEHWHEEL (tilt wheel or touchpad sideways
 * scroll), which WPF itself does not turn into an event. The delta has the vertical wheel's sign
 * (positive towards the start, here the left), so handlers subtract it from the horizontal offset.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace Jalsanix.Core.Extensions.MouseHorizontalWheel
{
    public static class MouseHorizontalWheelEnabler
    {
        private const int WM_MOUSEHWHEEL = 0x020E;

        public static readonly RoutedEvent MouseHorizontalWheelEvent = EventManager.RegisterRoutedEvent(
            "MouseHorizontalWheel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MouseHorizontalWheelEnabler));

        private static readonly HashSet<IntPtr> hookedWindows = new HashSet<IntPtr>();

        public static void AddMouseHorizontalWheelHandler(UIElement element, RoutedEventHandler handler)
        {
            element.AddHandler(MouseHorizontalWheelEvent, handler);

            if (!HookWindowOf(element) && element is FrameworkElement frameworkElement)
                frameworkElement.Loaded += (sender, e) => HookWindowOf(element);
        }

        private static bool HookWindowOf(UIElement element)
        {
            if (!(PresentationSource.FromVisual(element) is HwndSource source))
                return false;

            if (hookedWindows.Add(source.Handle))
                source.AddHook(WndProc);
            return true;
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_MOUSEHWHEEL && Mouse.DirectlyOver is UIElement element)
            {
                // WM_MOUSEHWHEEL counts a tilt to the right as positive.
                int delta = -(short)((wParam.ToInt64() >> 16) & 0xFFFF);
                MouseHorizontalWheelEventArgs args = new MouseHorizontalWheelEventArgs(Mouse.PrimaryDevice, Environment.TickCount, delta)
                {
                    RoutedEvent = MouseHorizontalWheelEvent
                };
                element.RaiseEvent(args);
                handled = args.Handled;
            }
            return IntPtr.Zero;
        }
    }
}
