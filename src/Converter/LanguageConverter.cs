/*
 * A WPF binding converter that turns a bound string key into display text using the MUIManager
 * singleton. When a ConverterParameter is given, it is used as a composite format that wraps the
 * key before lookup.
 */
using System;
using System.Text;
using System.Windows.Data;
namespace IXVEVO.SCCM.HPSMInterface.Resources.Converter
{
    public class LanguageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not a string, including null, converts to null instead of text.
            if (!(value is string) || MUIManager.Instance == null)
            {
                return null;
            }

            string val = value.ToString();
            string ret;
            if (parameter != null)
            {
                ret = MUIManager.Instance.GetString(val, parameter.ToString());
            }
            else
            {
                ret = MUIManager.Instance.GetString(val);
            }
            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only source-to-target binding is supported, and converting back throws.
            throw new NotImplementedException();
        }
    }
}
