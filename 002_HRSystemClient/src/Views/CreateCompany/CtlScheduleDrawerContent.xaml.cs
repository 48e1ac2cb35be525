/*
 * Restricts input in the schedule drawer. Time boxes take only typed digits and reformat to at
 * most four digits, with a colon after the second. The holiday date picker's inner text box takes
 * only digits and slashes. Pasting is filtered separately from typing.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace HRSystem.Client.Views.CreateCompany;

public partial class CtlScheduleDrawerContent : UserControl
{
    private static readonly Regex _timeDigitRegex = new("^[0-9]$", RegexOptions.Compiled);
    private static readonly Regex _timeCharRegex = new("^[0-9:]$", RegexOptions.Compiled);
    private static readonly Regex _dateCharRegex = new("^[0-9/]$", RegexOptions.Compiled);
    /// <summary>
    /// Stops re-entry, because assigning tb.Text inside TimeBox_TextChanged raises TextChanged
    /// again.
    /// </summary>
    private bool _isTimeFormatting;

    public CtlScheduleDrawerContent()
    {
        InitializeComponent();
    }

    private void TimeBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // A colon is blocked when typed, since the colon is inserted by formatting.
        e.Handled = !_timeDigitRegex.IsMatch(e.Text);
    }

    private void TimeBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (_isTimeFormatting || sender is not TextBox tb) return;
        _isTimeFormatting = true;

        var raw = new string(tb.Text.Where(char.IsDigit).ToArray());
        if (raw.Length > 4) raw = raw[..4];

        string formatted = raw.Length <= 2
            ? raw
            : raw[..2] + ":" + raw[2..];

        if (formatted != tb.Text)
        {
            // The caret shifts by the length change: '12' plus a typed '3' gives '123', which
            // becomes '12:3', so delta is 1 and the caret moves from 3 to 4.
            int delta = formatted.Length - tb.Text.Length;
            int newCaret = Math.Max(0, Math.Min(tb.CaretIndex + delta, formatted.Length));
            tb.Text = formatted;
            tb.CaretIndex = newCaret;
        }

        _isTimeFormatting = false;
    }

    private void TimeBox_Pasting(object sender, DataObjectPastingEventArgs e)
    {
        if (e.DataObject.GetDataPresent(typeof(string)))
        {
            var text = (string?)e.DataObject.GetData(typeof(string));
            // Pasted colons pass, and TextChanged then strips and reformats them; any other
            // character, or no text data, cancels the paste.
            if (text is not null && !text.All(c => _timeCharRegex.IsMatch(c.ToString())))
                e.CancelCommand();
        }
        else
        {
            e.CancelCommand();
        }
    }

    private void HolidayDatePicker_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is not DatePicker dp) return;
        // The text box is a template part, so the handlers attach on Loaded; if the part is
        // absent, input goes unfiltered.
        if (dp.Template.FindName("PART_TextBox", dp) is not DatePickerTextBox tb) return;

        tb.PreviewTextInput += DatePicker_PreviewTextInput;
        DataObject.AddPastingHandler(tb, DatePicker_Pasting);
    }

    private void DatePicker_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        e.Handled = !_dateCharRegex.IsMatch(e.Text);
    }

    private void DatePicker_Pasting(object sender, DataObjectPastingEventArgs e)
    {
        if (e.DataObject.GetDataPresent(typeof(string)))
        {
            var text = (string?)e.DataObject.GetData(typeof(string));
            if (text is not null && !text.All(c => char.IsDigit(c) || c == '/'))
                e.CancelCommand();
        }
        else
        {
            e.CancelCommand();
        }
    }
}
