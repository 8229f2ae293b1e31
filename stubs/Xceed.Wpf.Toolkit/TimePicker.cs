// Working replacement of the toolkit's time picker: a text box holding a time of day, kept in
// step with Value. Only the members MoviePoster uses.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class TimePicker : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(DateTime?), typeof(TimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        private bool parsing;

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimePicker picker = (TimePicker)d;
            if (!picker.parsing)
            {
                DateTime? value = (DateTime?)e.NewValue;
                picker.Text = value.HasValue ? value.Value.ToString("T", CultureInfo.CurrentCulture) : "";
            }
        }

        // A text that reads as a time sets the time of day of Value; anything else leaves Value as
        // it was.
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            DateTime typed;
            if (DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.NoCurrentDateDefault, out typed))
            {
                parsing = true;
                Value = (Value.HasValue ? Value.Value.Date : DateTime.Today) + typed.TimeOfDay;
                parsing = false;
            }
        }
    }
}
