/*
 * Wraps a bound collection in one new instance of the wrapper type passed as the converter
 * parameter and returns a one-element list, so the whole collection shows up as a single item.
 * Conversion runs one way only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Data;


namespace WPF_SignageUtility
{
    public class BoxinItemsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IEnumerable items = value as IEnumerable;
            Type wrapperType = parameter as Type;
            if (items == null || wrapperType == null)
                return null;

            // Any parameter type that does not implement IItemsWrapper gives null, as does a
            // non-enumerable value or a missing parameter.
            if (wrapperType.GetInterfaces().Any(x => x == typeof(IItemsWrapper)))
            {
                // Creating the instance by full name from the type's own assembly needs a public
                // parameterless constructor.
                IItemsWrapper wrapper = (IItemsWrapper)wrapperType.Assembly.CreateInstance(wrapperType.FullName);
                wrapper.Items = items;
                return new List<IItemsWrapper>() { wrapper };
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
