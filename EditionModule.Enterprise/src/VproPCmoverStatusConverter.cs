/*
 * Binding converter from PCmoverStatus to an action label: Installed gives Launch, NotInstalled
 * gives Install, Running gives Stop, and any other value gives an empty string. ConvertBack also
 * returns an empty string.
 */
using Prism.Commands;
using System;
using System.Globalization;
using System.Windows.Data;
using IntelEMA;

namespace EditionModule.Enterprise
{
    public class VproPCmoverStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast needs a boxed PCmoverStatus or its underlying integer type, not
            // null.
            switch ((PCmoverStatus)value)
            {
                case PCmoverStatus.Installed:
                    return Properties.Resources.Vpro_Launch;
                case PCmoverStatus.NotInstalled:
                    return Properties.Resources.Vpro_Install;
                case PCmoverStatus.Running:
                    return Properties.Resources.Vpro_Stop;
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty;
        }
    }
}
