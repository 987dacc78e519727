/*
 * Snaps WPF windows of the current application to each other's right and bottom edges, and drags
 * attached windows along with a moved one. CheckSticky aligns a window against the first other
 * window whose matching edge lies within 20 units. StickCompatable records in two static lists
 * which windows sit exactly against a given window's right and bottom edges, then hooks that
 * window's LocationChanged; the handler repositions the recorded windows. Those lists are shared
 * by all windows, so they describe only the window most recently passed to StickCompatable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace JalviRio.ZalveRex.Rotator.Classes
{
    public static class StickyManager
    {
        public static void CheckSticky(Window window)
        {
            var windows = Application.Current.Windows.OfType<Window>().Where(it => it != window).ToList();
            foreach (Window item in windows)
            {
                var stick = false;
                // Right-edge snap example: item Left 100, ActualWidth 300 and window Left 412 give
                // a distance of 12, which is under 20, so window Left becomes 400; its Top also
                // snaps to the item's Top when within 20.
                if (StickRight(window, item) && InVerticalRange(window, item))
                {
                    window.Left = item.Left + item.ActualWidth;
                    if (StickTop(window, item)) window.Top = item.Top;
                    stick = true;
                }
                // Checked after the right snap against the same item, so a bottom snap can
                // overwrite the Top just set.
                if (StickBottom(window, item) && InHorisontalRange(window, item))
                {
                    window.Top = item.Top + item.ActualHeight;
                    if (StickLeft(window, item)) window.Left = item.Left;
                    stick = true;
                }
                // Stops at the first window that caused a snap; later windows are not considered.
                if (stick) break;
            }
        }

        /// <summary>
        /// True when the window's top lies inside the item's vertical span or at most one window
        /// height above it; e.g. item Top 100 and Height 200 accept Tops from 100 minus the window
        /// height up to 300.
        /// </summary>
        private static bool InVerticalRange(Window window, Window item)
        {
            return window.Top == item.Top || 
                (window.Top > item.Top && window.Top <= item.Top + item.ActualHeight) ||
                (window.Top < item.Top && window.Top >= item.Top - window.ActualHeight);
        }

        private static bool InHorisontalRange(Window window, Window item)
        {
            return window.Left == item.Left ||
                (window.Left > item.Left && window.Left <= item.Left + item.ActualWidth) ||
                (window.Left < item.Left && window.Left >= item.Left - window.ActualWidth);
        }

        private static bool StickRight(Window window, Window item)
        {
            var distance = Math.Abs(window.Left - (item.Left + item.ActualWidth));
            return distance < 20;
        }

        private static bool StickTop(Window window, Window item)
        {
            var distance = Math.Abs(window.Top - item.Top);
            return distance < 20;
        }

        private static bool StickBottom(Window window, Window item)
        {
            var distance = Math.Abs(window.Top - (item.Top + item.ActualHeight));
            return distance < 20;
        }

        private static bool StickLeft(Window window, Window item)
        {
            var distance = Math.Abs(window.Left - item.Left);
            return distance < 20;
        }

        private static List<Window> StickedRight { get; set; }
        private static List<Window> StickedBottom { get; set; }

        public static void StickCompatable(Window window)
        {
            var windows = Application.Current.Windows.OfType<Window>().ToList();
            StickedRight = new List<Window>();
            StickedBottom = new List<Window>();
            foreach (Window item in windows)
            {
                // Removed from every window first so that only the latest window keeps the
                // handler.
                item.LocationChanged -= window_LocationChanged;
                if (item == window) continue;
                if (item.Top == window.Top && item.Left == window.Left + window.ActualWidth)
                {
                    StickedRight.Add(item);
                }
                if (item.Top == window.Top+window.ActualHeight && item.Left == window.Left)
                {
                    StickedBottom.Add(item);
                }
            }
            window.LocationChanged += window_LocationChanged;
        }

        static void window_LocationChanged(object sender, EventArgs e)
        {
            var main = (Window) sender;
            foreach (var item in StickedRight.Distinct())
            {
                item.Top = main.Top;
                item.Left = main.Left + main.ActualWidth;
            }
            foreach (var item in StickedBottom.Distinct())
            {
                item.Top = main.Top + main.ActualHeight;
                item.Left = main.Left;
            }
        }
    }
}
