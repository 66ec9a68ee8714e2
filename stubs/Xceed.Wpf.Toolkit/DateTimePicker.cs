// Stand-in for Extended.Wpf.Toolkit's DateTimePicker, which NuGet does not serve here: a text box
// holding a date and time, with only the members the station calls (Value and Text).
using System;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class DateTimePicker : TextBox
    {
        /// <summary>
        /// The date and time the text holds; null while the text is empty or not a date. Setting
        /// Text to "" therefore clears Value.
        /// </summary>
        public DateTime? Value
        {
            get
            {
                DateTime value;
                if (DateTime.TryParse(Text, out value))
                    return value;
                return null;
            }
            set { Text = value.HasValue ? value.Value.ToString() : string.Empty; }
        }
    }
}
