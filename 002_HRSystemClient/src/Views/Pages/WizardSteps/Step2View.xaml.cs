/*
 * Handles input for the contract dates, work hours and salary fields of the second wizard step.
 * Each contract date box takes digits only, typed or pasted, and TextChanged inserts slashes to
 * build an MM/dd/yyyy draft. Leaving the box turns a draft that parses into the long 'MMM dd,
 * yyyy' form, and entering it again turns that back into the numeric form. The calendar popups
 * write the long form directly. The start and end dates run the same logic with separate
 * reentrancy flags, so a change to one copy must be made to the other as well.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace HRSystem.Client.Views.Pages.WizardSteps;

public partial class Step2View : UserControl
{
    /// <summary>
    /// Set while a handler writes the start date box itself, so the TextChanged raised by that
    /// write returns early instead of reformatting again; the end date box has its own flag, so the
    /// two boxes never block each other.
    /// </summary>
    private bool _isFormattingStartDate = false;
    private bool _isFormattingEndDate = false;

    public Step2View()
    {
        InitializeComponent();
    }

    private void ContractStartDate_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // Only allow digits
        e.Handled = !Regex.IsMatch(e.Text, "^\\d$");
    }

    private void ContractStartDate_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (_isFormattingStartDate) return;

        var textBox = (TextBox)sender;
        
        // If it's in long-form, e.g. "Jan 01, 2026", don't mess with it
        if (Regex.IsMatch(textBox.Text, @"[a-zA-Z]"))
            return;

        // Keeps only the digits and at most eight of them, the length of MMddyyyy, so a ninth
        // typed digit is dropped.
        string raw = Regex.Replace(textBox.Text, @"\D", "");
        if (raw.Length > 8) raw = raw.Substring(0, 8);

        // Slashes go after the second and fourth digits: '011' gives '01/1', and '01152026' gives
        // '01/15/2026'.
        string formatted = raw.Length switch
        {
            <= 2 => raw,
            <= 4 => raw.Substring(0, 2) + "/" + raw.Substring(2),
            _ => raw.Substring(0, 2) + "/" + raw.Substring(2, 2) + "/" + raw.Substring(4)
        };

        // Returns when the text already has its formatted shape, which also ends the event raised
        // by the write below.
        if (textBox.Text == formatted) return;

        _isFormattingStartDate = true;
        textBox.Text = formatted;
        // Puts the caret after the inserted slashes so typing carries on at the end.
        textBox.CaretIndex = formatted.Length;
        _isFormattingStartDate = false;
    }

    private void ContractStartDate_GotFocus(object sender, RoutedEventArgs e)
    {
        var textBox = (TextBox)sender;
        // Only the exact long form is converted back: 'Jan 15, 2026' becomes '01/15/2026' and is
        // fully selected, so the next keystroke replaces it. Any other text is left as it is.
        if (DateTime.TryParseExact(textBox.Text, "MMM dd, yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
        {
            _isFormattingStartDate = true;
            textBox.Text = date.ToString("MM/dd/yyyy");
            textBox.SelectAll();
            _isFormattingStartDate = false;
        }
    }

    private void ContractStartDate_LostFocus(object sender, RoutedEventArgs e)
    {
        var textBox = (TextBox)sender;
        // Parses month-first with the invariant culture; on success the long form is shown, which TextChanged
        // leaves alone because it contains letters.
        if (DateTime.TryParse(textBox.Text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
        {
            _isFormattingStartDate = true;
            textBox.Text = date.ToString("MMM dd, yyyy");
            _isFormattingStartDate = false;
        }
    }

    private void ContractStartDateCalendarIcon_Click(object sender, RoutedEventArgs e)
    {
        ContractStartDateCalendarPopup.IsOpen = true;
    }

    private void ContractStartDateCalendar_SelectedDatesChanged(object? sender, SelectionChangedEventArgs e)
    {
        // A cleared selection has no value, so the text stays unchanged and the popup remains
        // open.
        if (ContractStartDateCalendar.SelectedDate.HasValue)
        {
            _isFormattingStartDate = true;
            // Writes the long form under the guard, so TextChanged leaves it alone and the box
            // matches what LostFocus would produce.
            ContractStartDateTextBox.Text = ContractStartDateCalendar.SelectedDate.Value.ToString("MMM dd, yyyy");
            ContractStartDateTextBox.CaretIndex = ContractStartDateTextBox.Text.Length;
            _isFormattingStartDate = false;
            ContractStartDateCalendarPopup.IsOpen = false;
        }
    }

    private void ContractStartDate_Pasting(object sender, DataObjectPastingEventArgs e)
    {
        if (e.DataObject.GetDataPresent(typeof(string)))
        {
            string pasteData = (string)e.DataObject.GetData(typeof(string));
            // Pasted text must be digits only, so a date with slashes such as '01/15/2026' is
            // rejected; non-text data is refused in the else branch. Digits that are accepted are
            // then formatted by TextChanged.
            if (!Regex.IsMatch(pasteData, @"^\d+$"))
            {
                e.CancelCommand();
            }
        }
        else
        {
            e.CancelCommand();
        }
    }

    /// <summary>
    /// The end date handlers below repeat the start date ones, using _isFormattingEndDate and the
    /// end date controls.
    /// </summary>
    private void ContractEndDate_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // Only allow digits
        e.Handled = !Regex.IsMatch(e.Text, "^\\d$");
    }

    private void ContractEndDate_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (_isFormattingEndDate) return;

        var textBox = (TextBox)sender;

        // If it's in long-form, e.g. "Jan 01, 2026", don't mess with it
        if (Regex.IsMatch(textBox.Text, @"[a-zA-Z]"))
            return;

        string raw = Regex.Replace(textBox.Text, @"\D", "");
        if (raw.Length > 8) raw = raw.Substring(0, 8);

        string formatted = raw.Length switch
        {
            <= 2 => raw,
            <= 4 => raw.Substring(0, 2) + "/" + raw.Substring(2),
            _ => raw.Substring(0, 2) + "/" + raw.Substring(2, 2) + "/" + raw.Substring(4)
        };

        if (textBox.Text == formatted) return;

        _isFormattingEndDate = true;
        textBox.Text = formatted;
        textBox.CaretIndex = formatted.Length;
        _isFormattingEndDate = false;
    }

    private void ContractEndDate_GotFocus(object sender, RoutedEventArgs e)
    {
        var textBox = (TextBox)sender;
        if (DateTime.TryParseExact(textBox.Text, "MMM dd, yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
        {
            _isFormattingEndDate = true;
            textBox.Text = date.ToString("MM/dd/yyyy");
            textBox.SelectAll();
            _isFormattingEndDate = false;
        }
    }

    private void ContractEndDate_LostFocus(object sender, RoutedEventArgs e)
    {
        var textBox = (TextBox)sender;
        // Same month-first parse with the invariant culture as the start date's LostFocus.
        if (DateTime.TryParse(textBox.Text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
        {
            _isFormattingEndDate = true;
            textBox.Text = date.ToString("MMM dd, yyyy");
            _isFormattingEndDate = false;
        }
    }

    private void ContractEndDateCalendarIcon_Click(object sender, RoutedEventArgs e)
    {
        ContractEndDateCalendarPopup.IsOpen = true;
    }

    private void ContractEndDateCalendar_SelectedDatesChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (ContractEndDateCalendar.SelectedDate.HasValue)
        {
            _isFormattingEndDate = true;
            ContractEndDateTextBox.Text = ContractEndDateCalendar.SelectedDate.Value.ToString("MMM dd, yyyy");
            ContractEndDateTextBox.CaretIndex = ContractEndDateTextBox.Text.Length;
            _isFormattingEndDate = false;
            ContractEndDateCalendarPopup.IsOpen = false;
        }
    }

    private void ContractEndDate_Pasting(object sender, DataObjectPastingEventArgs e)
    {
        if (e.DataObject.GetDataPresent(typeof(string)))
        {
            string pasteData = (string)e.DataObject.GetData(typeof(string));
            if (!Regex.IsMatch(pasteData, @"^\d+$"))
            {
                e.CancelCommand();
            }
        }
        else
        {
            e.CancelCommand();
        }
    }

    /// <summary>
    /// Work hours accept whole numbers only, and no formatting is applied afterwards.
    /// </summary>
    private void WorkHours_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // Only allow digits
        e.Handled = !Regex.IsMatch(e.Text, "^\\d$");
    }

    private void WorkHours_Pasting(object sender, DataObjectPastingEventArgs e)
    {
        if (e.DataObject.GetDataPresent(typeof(string)))
        {
            string pasteData = (string)e.DataObject.GetData(typeof(string));
            if (!Regex.IsMatch(pasteData, @"^\d+$"))
            {
                e.CancelCommand();
            }
        }
        else
        {
            e.CancelCommand();
        }
    }

    /// <summary>
    /// A typed character must be a digit, or a single '.' when the box has none yet, so '1200.5'
    /// can be entered but a second point is blocked.
    /// </summary>
    private void Salary_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        var textBox = (TextBox)sender;
        // Allow digits
        if (Regex.IsMatch(e.Text, "^\\d$")) return;

        // Allow one decimal point if text doesn't already contain one
        if (e.Text == "." && !textBox.Text.Contains('.')) return;

        e.Handled = true;
    }

    private void Salary_Pasting(object sender, DataObjectPastingEventArgs e)
    {
        if (e.DataObject.GetDataPresent(typeof(string)))
        {
            string pasteData = (string)e.DataObject.GetData(typeof(string));
            // Pasted text must be digits with an optional point and decimals: '1200', '1200.' and
            // '1200.50' pass, while '.5' and '1,200' do not.
            if (!Regex.IsMatch(pasteData, @"^\d+(\.\d*)?$"))
            {
                e.CancelCommand();
            }
        }
        else
        {
            e.CancelCommand();
        }
    }
}
