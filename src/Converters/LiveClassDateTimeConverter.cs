/*
 * Turns an item with a date range into one local-time display string of day, abbreviated month,
 * year, then start and end times, or "N/A" when the item or either bound is missing. It reads the
 * current culture rather than the binding's culture argument, and gives back null on reverse
 * conversion.
 */
using System.Globalization;

using LantaVia.ApiService.NetworkModels;

namespace LantaVia.Converters;

internal class LiveClassDateTimeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter,
        CultureInfo culture)
    {
        if (value is IHasDateRange liveclass)
            if (value != null)
            {
                var startDateTime = liveclass.Start_date_time;
                var endDateTime = liveclass.Expiry_date_time;

                if (startDateTime != null && endDateTime != null)
                {
                    DateTime startDateTimeValue = (DateTime)startDateTime;
                    DateTime endDateTimeValue = (DateTime)endDateTime;
                    // ToLocalTime treats a value of Unspecified kind as UTC before shifting it to
                    // the device's time zone.
                    var localStartDateTime = startDateTimeValue.ToLocalTime();
                    var localEndDateTime = endDateTimeValue.ToLocalTime();

                    string day = localStartDateTime.Day.ToString(CultureInfo.CurrentCulture);
                    string month = ToMonthName(localStartDateTime);
                    int year = localStartDateTime.Year;
                    string startTime = localStartDateTime.ToString("h:mm tt", CultureInfo.CurrentCulture);
                    // The date part comes from the start alone; the end contributes only its clock
                    // time.
                    string endTime = localEndDateTime.ToString("h:mm tt", CultureInfo.CurrentCulture);

                    return $"{day} {month} {year} {startTime} - {endTime}";
                }

                return "N/A";
            }

        return "N/A";
    }

    public string ToMonthName(DateTime dateTime)
    {
        var monthName = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(dateTime.Month);
        return monthName;
    }

    public object ConvertBack(object value, Type targetType, object parameter,
        CultureInfo culture)
    {
        return null;
    }
}
