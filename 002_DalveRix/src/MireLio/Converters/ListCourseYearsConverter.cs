/*
 * Formats a bound list of course years as one line of text for display; the binding runs in one
 * direction only.
 */
using MireLio.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace MireLio.Converters
{
    /// <summary>
    /// Shows a list of course years as their sessions joined by commas.
    /// </summary>
    public class ListCourseYearsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or anything that is not a sequence of CourseYear shows as an empty string;
            // sessions "2019" and "2020" give "2019, 2020".
            return value is IEnumerable<CourseYear> courseYears ? string.Join(", ", courseYears.Select(courseYear => courseYear.session)) : "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
