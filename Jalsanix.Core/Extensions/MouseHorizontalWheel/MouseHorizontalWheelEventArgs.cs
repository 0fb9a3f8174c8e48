/*
 * Mouse event data that adds a horizontal wheel delta to the mouse device and timestamp handed to
 * the base class.
 */
using System;
using System.Windows.Input;

namespace Jalsanix.Core.Extensions.MouseHorizontalWheel
{
    public class MouseHorizontalWheelEventArgs : MouseEventArgs
    {
        public Int32 HorizontalDelta { get; }

        public MouseHorizontalWheelEventArgs(MouseDevice mouse, Int32 timestamp, Int32 horizontalDelta) : base(mouse, timestamp)
        {
            this.HorizontalDelta = horizontalDelta;
        }
    }
}
