/*
 * Binding converter that gives the button label for an endpoint: every power state maps to the
 * Vpro_Change resource text. ConvertBack returns an empty string.
 */
using Prism.Commands;
using System;
using System.Globalization;
using System.Windows.Data;
using IntelEMA;

namespace EditionModule.Enterprise
{
    public class VproButtonTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a ConnectableEndpoint; any other type fails this cast.
            var state = ((ConnectableEndpoint)value).State;
            
            switch (state)
            {
                default:
                    return Properties.Resources.Vpro_Change;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty;
        }
    }
}
