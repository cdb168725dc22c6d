/*
 * Formats bound values through a composite format string passed as the converter parameter, and
 * falls back to plain text when the format is missing or malformed. The single-value converter
 * passes the value itself, while the multi-value converter turns each value into a string first;
 * neither converts back.
 */
using System.Globalization;

namespace LantaVia.Converters;
public class StringInterpolationConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (parameter == null)
            return value?.ToString() ?? string.Empty;

        string format = parameter?.ToString();

        if (string.IsNullOrEmpty(format))
            return value?.ToString() ?? string.Empty;

        try
        {
            // For parameter "Score: {0}" and value 7 this gives "Score: 7"; a placeholder such as
            // {1} has no argument, throws FormatException and reaches the fallback.
            return string.Format(culture, format, value ?? "");
        }
        catch (FormatException)
        {
            return value?.ToString() ?? string.Empty;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException("ConvertBack is not supported for StringInterpolationConverter");
    }
}

public class MultiValueStringInterpolationConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (parameter == null || values == null)
            return string.Empty;

        string format = parameter.ToString();

        if (string.IsNullOrEmpty(format))
            return string.Empty;

        try
        {
            object[] args = new object[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                // Values become strings here, so a specifier such as {0:N2} has no effect, because
                // string ignores format specifiers.
                args[i] = values[i]?.ToString() ?? string.Empty;
            }

            return string.Format(culture, format, args);
        }
        catch (FormatException)
        {
            return string.Join(" ", values.Select(v => v?.ToString() ?? ""));
        }
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException("ConvertBack is not supported for MultiValueStringInterpolationConverter");
    }
}
