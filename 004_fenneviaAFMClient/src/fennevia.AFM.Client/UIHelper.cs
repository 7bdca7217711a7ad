namespace fennevia.AFM.Client
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Text;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Interop;
    using System.Windows.Media;

    using fennevia.AFM.Shared;

    using Application = Act.Framework.Application;

    /// <summary>
    /// Provides a UI helper object.
    /// </summary>
    public class UIHelper
    {
        /// <summary>
        /// Applies the simple sorting to the source collection.
        /// </summary>
        public static void ApplySorting(object source, string propertyName, ListSortDirection direction)
        {
            // A null source, or a view that cannot sort, leaves the data unchanged without error.
            if (source != null)
            {
                var view = CollectionViewSource.GetDefaultView(source);
                if (view != null)
                {
                    if (view.CanSort)
                    {
                        // Cleared first so the view ends up sorted by this single key only.
                        view.SortDescriptions.Clear();
                        view.SortDescriptions.Add(new SortDescription(propertyName, direction));
                    }
                }
            }
        }

        /// <summary>
        /// Sets the owner of the window that the visual belongs to certain window.
        /// </summary>
        /// <param name="visual">Visual, must not be null.</param>
        /// <param name="window">Window which was taken as a new owner, must not be null.</param>
        public static void SetWindowOwner(Visual visual, Window window)
        {
            SetWindowOwner(visual, window, IntPtr.Zero);
        }

        /// <summary>
        /// Sets the owner of the window that the visual belongs to.
        /// </summary>
        /// <param name="visual">Visual, must not be null.</param>
        /// <param name="window">Window which was taken as a new owner, must not be null.</param>
        /// <param name="parentWindowHandle">Parent native window</param>
        public static void SetWindowOwner(Visual visual, Window window, IntPtr parentWindowHandle)
        {
            // An explicit native handle takes precedence over whatever window hosts the visual.
            if (parentWindowHandle != IntPtr.Zero)
            {
                new WindowInteropHelper(window).Owner = parentWindowHandle;
                return;
            }

            var currentWindow = Window.GetWindow(visual);
            if (currentWindow != null)
            {
                window.Owner = currentWindow;
                return;
            }

            // Fallback for a visual hosted in a native window rather than a WPF Window; no source
            // means no owner is set.
            var source = (HwndSource)PresentationSource.FromVisual(visual);
            if (source != null)
            {
                new WindowInteropHelper(window).Owner = source.Handle;
            }           
        }

        /// <summary>
        /// A null address gives an empty string.
        /// </summary>
        public static string GetAddressString(MyobCacheCardAddress address)
        {
            if (address!=null)
            {
                var builder = new StringBuilder();

                if (!string.IsNullOrEmpty(address.StreetLine1)) builder.AppendLine(address.StreetLine1);
                if (!string.IsNullOrEmpty(address.StreetLine2)) builder.AppendLine(address.StreetLine2);
                if (!string.IsNullOrEmpty(address.StreetLine3)) builder.AppendLine(address.StreetLine3);
                if (!string.IsNullOrEmpty(address.StreetLine4)) builder.AppendLine(address.StreetLine4);

                var line = new StringBuilder();

                // City, State and Postcode share one line, e.g. "Sydney NSW 2000"; with no City
                // the leading space is trimmed away.
                if (!string.IsNullOrEmpty(address.City)) line.Append(address.City);
                if (!string.IsNullOrEmpty(address.State)) line.Append(" " + address.State);
                if (!string.IsNullOrEmpty(address.Postcode)) line.Append(" " + address.Postcode);

                if (line.Length > 0) builder.AppendLine(line.ToString().Trim());

                // Country is appended without a line break, so the text ends with a newline only
                // when Country is empty.
                if (!string.IsNullOrEmpty(address.Country)) builder.Append(address.Country);

                return builder.ToString();
            }
            return "";
        }

        public static Color GetColorFromString(string colorString)
        {
            // Only a non-Color result falls back to White; an unparseable string is not caught
            // here.
            var color = ColorConverter.ConvertFromString(colorString);
            return color is Color ? (Color) color : Colors.White;
        }

        public static string GetStringFromColor(Color color)
        {
            // Produces "#AARRGGBB", e.g. "#FFFFFFFF" for white, which GetColorFromString reads
            // back.
            return color.ToString();
        }

        public static List<string> StandardColors
        {
            get
            {
                // A new list on every read, so a caller may change it without affecting other
                // callers.
                return new List<string> { "#E7A1A2", "#F9BA89", "#F7DD8F", "#FCFA90", "#78D168", "#9FDCC9", "#C6D2B0", "#9DB7E8", "#B5A1E2", "#DAAEC2", "#DAD9DC", "#BEBCBD" };
            }
        }
    }
}
