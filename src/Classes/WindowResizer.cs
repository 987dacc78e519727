using System;
using System.Windows;
using System.Windows.Input;

namespace JalviRio.ZalveRex.Rotator.Classes
{
    /// <summary>
    /// Lets a borderless window be resized by dragging elements of its own.
    /// </summary>
    public class WindowResizer
    {
        private readonly Window window;

        public WindowResizer(Window window)
        {
            this.window = window;
        }

        /// <summary>
        /// Dragging the element moves the window's bottom-right corner, never below MinWidth and
        /// MinHeight.
        /// </summary>
        public void addResizerRightDown(FrameworkElement element)
        {
            element.Cursor = Cursors.SizeNWSE;
            element.MouseLeftButtonDown += (ss, ee) => element.CaptureMouse();
            element.MouseLeftButtonUp += (ss, ee) => element.ReleaseMouseCapture();
            element.MouseMove += (ss, ee) =>
            {
                if (!element.IsMouseCaptured)
                    return;
                var corner = ee.GetPosition(window);
                window.Width = Math.Max(window.MinWidth, corner.X);
                window.Height = Math.Max(window.MinHeight, corner.Y);
            };
        }
    }
}
