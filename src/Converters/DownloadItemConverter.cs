/*
 * Packs a multi-binding's first two values into a Tuple of a string id and a DownloadableFile, so
 * one object carries both; conversion runs one way only.
 */
using System.Globalization;

using LantaVia.ApiService.NetworkModels;


namespace LantaVia.Converters;

class DownloadItemConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // Binding order matters: a value of another type in either slot throws
        // InvalidCastException.
        var id = (string)values[0];
        var downlodReference = (DownloadableFile)(values[1]);
        return new Tuple<string, DownloadableFile>(id, downlodReference);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
