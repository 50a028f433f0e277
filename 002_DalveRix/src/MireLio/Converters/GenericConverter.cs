/*
 * An IValueConverter whose forward conversion is the delegate supplied at construction; converting
 * back returns the value unchanged, so two-way bindings write the shown value straight back to the
 * source.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MireLio.Converters
{
    internal class GenericConverter : IValueConverter
    {
        private Func<object, Type, object, CultureInfo, object> convertMethod;
        
        public GenericConverter(Func<object, Type, object, CultureInfo, object> convertMethod)
        {
            this.convertMethod = convertMethod;
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return convertMethod(value, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
