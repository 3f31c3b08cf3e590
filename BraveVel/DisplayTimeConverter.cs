/*
 * Formats a timestamp for display in a binding. A null value becomes "--", and a time on today's
 * date shows as hours and minutes. A time elsewhere in the current Monday-to-Sunday week shows as
 * a localized weekday name followed by the time, and anything older or newer shows as
 * month/day/year. Convert makes the today check itself and hands the week check to SameWeek, which
 * also supplies the weekday text through its out parameter.
 */
using BraveVel.Resource;
using System;
using System.Globalization;
using System.Windows.Data;

namespace BraveVel
{
    public class DisplayTimeConverter : IValueConverter
    {
        private bool SameWeek(DateTimeOffset date, out string weekDay)
        {
            bool result = false;
            weekDay = "";

            // DayOfWeek counts Sunday as 0, so it is remapped to 7 to make Monday the first day.
            // With today a Wednesday (3), Sunday is today plus 4 days and Monday is that minus 6,
            // i.e. today minus 2.
            int thisWeekDay = System.Convert.ToInt32(DateTime.Today.DayOfWeek);
            if (thisWeekDay == 0)
            {
                thisWeekDay = 7;
            }
            DateTime sundayDt = DateTime.Today.AddDays(7 - thisWeekDay);
            DateTime mondayDt = sundayDt.AddDays(-6);

            if (date.Date >= mondayDt.Date && date <= sundayDt.Date)
            {
                result = true;
                // Every DayOfWeek value has a case, so weekDay is filled whenever the result is
                // true.
                switch(date.DayOfWeek)
                {
                    case DayOfWeek.Sunday:
                        weekDay = StringResources.NoteEditor_Week_Sunday;
                        break;
                    case DayOfWeek.Monday:
                        weekDay = StringResources.NoteEditor_Week_Monday;
                        break;
                    case DayOfWeek.Tuesday:
                        weekDay = StringResources.NoteEditor_Week_Tuesday;
                        break;
                    case DayOfWeek.Wednesday:
                        weekDay = StringResources.NoteEditor_Week_Wednesday;
                        break;
                    case DayOfWeek.Thursday:
                        weekDay = StringResources.NoteEditor_Week_Thursday;
                        break;
                    case DayOfWeek.Friday:
                        weekDay = StringResources.NoteEditor_Week_Friday;
                        break;
                    case DayOfWeek.Saturday:
                        weekDay = StringResources.NoteEditor_Week_Saturday;
                        break;
                }
                return result;
            }

            return result;
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return "--";
            }

            // A non-null value must be a boxed DateTime or the cast throws; it reaches SameWeek
            // through the implicit DateTimeOffset conversion.
            DateTime modifiedDate = (DateTime)value;
            DateTime today = DateTime.Now.Date;
            string weekday = string.Empty;

            if (modifiedDate.Date == today.Date)
            {
                return modifiedDate.ToString("HH:mm");
            }
            else if (SameWeek(modifiedDate, out weekday))
            {
                return weekday + " " + modifiedDate.ToString("HH:mm");
            }
            else
            {
                return modifiedDate.ToString("MM/dd/yyyy");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
