/*
 * Binding converter that turns a numeric role into the visibility text "Visible" or "Collapsed".
 * The converter parameter chooses which RoleEnumHelper check applies.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using lansaTor.Models;
using log4net;

namespace lansaTor.Utils
{
    public class RoleVisibilityConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int role = System.Convert.ToInt32(value);
            
            // The parameter must match one of the two role name strings below. Any other
            // parameter, like a failed check, yields "Collapsed".
            string defaultRoleName = parameter.ToString();
            if (defaultRoleName == "主持人")
            {
                if (RoleEnumHelper.IsHost(role))
                {
                    return "Visible";
                }
            }
            else if (defaultRoleName == "联席主持人")
            {
                if (RoleEnumHelper.IsLianXiHost(role))
                {
                    return "Visible";
                }
            }
            return "Collapsed";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
