/*
 * Maps a subtitle font-color enum value to a SolidColorBrush taken from the application's
 * resources, for one-way bindings. Each known value selects a brush by its resource key. Any other
 * value, including null, keeps the green brush fetched first.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BraveVel
{
    public class FontColorEnumToColorsConverter : IValueConverter
    {
        public object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // FindResource throws if a key is missing from the resource tree, and the as cast
            // yields null if the resource is not a SolidColorBrush.
            var brush = App.Current.FindResource("Subtitle.TextColor.Green") as System.Windows.Media.SolidColorBrush;
            // Object.Equals compares the boxed enum value, so a value of another type, such as an
            // int with the same number, does not match.
            if (Object.Equals(value, E_SubtileFontColor.BlueSky))
            {
                brush = App.Current.FindResource("Subtitle.TextColor.SkyBlue") as System.Windows.Media.SolidColorBrush;
            }
            else if (Object.Equals(value, E_SubtileFontColor.SilverGray))
            {
                brush = App.Current.FindResource("Subtitle.TextColor.SilverGray") as System.Windows.Media.SolidColorBrush;
            }
            else if (Object.Equals(value, E_SubtileFontColor.Green))
            {
                brush = App.Current.FindResource("Subtitle.TextColor.Green") as System.Windows.Media.SolidColorBrush;
            }
            else if (Object.Equals(value, E_SubtileFontColor.Pink))
            {
                brush = App.Current.FindResource("Subtitle.TextColor.Pink") as System.Windows.Media.SolidColorBrush;
            }
            else if (Object.Equals(value, E_SubtileFontColor.Yellow))
            {
                brush = App.Current.FindResource("Subtitle.TextColor.Yellow") as System.Windows.Media.SolidColorBrush;
            }
            else if (Object.Equals(value, E_SubtileFontColor.Red))
            {
                brush = App.Current.FindResource("Subtitle.TextColor.Red") as System.Windows.Media.SolidColorBrush;
            }
            return brush;
        }

        // No need to implement converting back on a one-way binding
        public object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
