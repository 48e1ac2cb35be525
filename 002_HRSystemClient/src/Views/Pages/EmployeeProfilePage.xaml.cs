/*
 * Code-behind for an employee profile form that masks and reformats five date text boxes and
 * limits salary input to numbers. Each date box is grouped with its popup calendar and a setter
 * into a DateField, and the date handlers map their sender back to that group through
 * FindDateField. While the user types, digits are masked into MM/dd/yyyy. On focus, a "MMM dd,
 * yyyy" display value is turned back into that form for editing, and on losing focus a parsable
 * value is rewritten in the long form. Writes go through SetDate, whose Formatting flag keeps
 * TextChanged from reacting to the page's own changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Text.RegularExpressions;
using System.Globalization;
using System;
using System.Linq;

namespace HRSystem.Client.Views.Pages
{
    public partial class EmployeeProfilePage : UserControl
    {
        /// <summary>
        /// Set writes to the view model property when DataContext is the expected view model, and
        /// otherwise writes straight into the box. Formatting is true only while SetDate runs.
        /// </summary>
        private sealed class DateField
        {
            public required TextBox Box { get; init; }
            public required Popup Popup { get; init; }
            public required System.Windows.Controls.Calendar Calendar { get; init; }
            public required Action<string> Set { get; init; }
            public bool Formatting { get; set; }
        }

        /// <summary>
        /// Filled lazily, because the named controls are assigned by InitializeComponent and would
        /// still be null in a field initializer.
        /// </summary>
        private DateField[]? _dateFields;

        public EmployeeProfilePage()
        {
            InitializeComponent();
        }

        private ViewModels.Pages.EmployeeProfileViewModel? ViewModel => DataContext as ViewModels.Pages.EmployeeProfileViewModel;

        private DateField[] DateFields
        {
            get
            {
                // The array is built once, but each Set lambda reads ViewModel on every call, so a
                // DataContext assigned later is still used.
                return _dateFields ??= new[]
                {
                    new DateField
                    {
                        Box = JoiningDateTextBox,
                        Popup = JoiningDateCalendarPopup,
                        Calendar = JoiningDateCalendar,
                        Set = v => { if (ViewModel != null) ViewModel.Job.JoiningDate = v; else JoiningDateTextBox.Text = v; }
                    },
                    new DateField
                    {
                        Box = DobDateTextBox,
                        Popup = DobDateCalendarPopup,
                        Calendar = DobDateCalendar,
                        Set = v => { if (ViewModel != null) ViewModel.Personal.DateOfBirth = v; else DobDateTextBox.Text = v; }
                    },
                    new DateField
                    {
                        Box = ContractStartDateTextBox,
                        Popup = ContractStartDateCalendarPopup,
                        Calendar = ContractStartDateCalendar,
                        Set = v => { if (ViewModel != null) ViewModel.Job.ContractStartDate = v; else ContractStartDateTextBox.Text = v; }
                    },
                    new DateField
                    {
                        Box = ContractEndDateTextBox,
                        Popup = ContractEndDateCalendarPopup,
                        Calendar = ContractEndDateCalendar,
                        Set = v => { if (ViewModel != null) ViewModel.Job.ContractEndDate = v; else ContractEndDateTextBox.Text = v; }
                    },
                    new DateField
                    {
                        Box = ProbationEndDateTextBox,
                        Popup = ProbationEndDateCalendarPopup,
                        Calendar = ProbationEndDateCalendar,
                        Set = v => { if (ViewModel != null) ViewModel.Job.ProbationEndDate = v; else ProbationEndDateTextBox.Text = v; }
                    }
                };
            }
        }

        /// <summary>
        /// A TextBox or Calendar sender is matched directly. Any other sender, such as a button
        /// inside a date box's visual tree, is resolved by walking up to the enclosing TextBox. The
        /// method returns null when nothing matches.
        /// </summary>
        private DateField? FindDateField(object sender)
        {
            switch (sender)
            {
                case TextBox box:
                    return DateFields.FirstOrDefault(f => f.Box == box);
                case System.Windows.Controls.Calendar cal:
                    return DateFields.FirstOrDefault(f => f.Calendar == cal);
            }

            var ancestor = FindAncestor<TextBox>(sender as DependencyObject);
            return ancestor == null ? null : DateFields.FirstOrDefault(f => f.Box == ancestor);
        }

        /// <summary>
        /// The starting element itself counts as a match. The method returns null once the walk
        /// passes the tree root.
        /// </summary>
        private static T? FindAncestor<T>(DependencyObject? current) where T : DependencyObject
        {
            while (current != null)
            {
                if (current is T found)
                    return found;
                current = VisualTreeHelper.GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// The flag wraps the write so that the TextChanged raised by the binding update or the
        /// direct text assignment is ignored.
        /// </summary>
        private void SetDate(DateField field, string value)
        {
            field.Formatting = true;
            field.Set(value);
            field.Formatting = false;
        }

        /// <summary>
        /// Pasted text bypasses this handler and is filtered in ProfileDate_Pasting.
        /// </summary>
        private void ProfileDate_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Only allow digits
            e.Handled = !Regex.IsMatch(e.Text, @"^\d$");
        }

        private void ProfileDate_TextChanged(object sender, TextChangedEventArgs e)
        {
            var field = FindDateField(sender);
            if (field == null || field.Formatting) return;
            var textBox = field.Box;

            // Text with letters, such as the "Jan 05, 2024" display form, is left alone so the
            // mask does not strip it to digits.
            if (Regex.IsMatch(textBox.Text, @"[a-zA-Z]")) return;

            string digitsOnly = Regex.Replace(textBox.Text, @"\D", "");
            if (digitsOnly.Length > 8) digitsOnly = digitsOnly.Substring(0, 8);

            // For example, "051" becomes "05/1", "0512" becomes "05/12", and "05122024" becomes
            // "05/12/2024".
            string formatted = digitsOnly.Length <= 4
                ? digitsOnly.Length <= 2
                    ? digitsOnly
                    : digitsOnly.Substring(0, 2) + "/" + digitsOnly[2..]
                : $"{digitsOnly.Substring(0, 2)}/{digitsOnly.Substring(2, 2)}/{digitsOnly[4..]}";

            // Skipping an unchanged value avoids a needless write and caret jump.
            if (textBox.Text == formatted) return;
            SetDate(field, formatted);
            // Replacing the text would otherwise move the caret, so it is put back at the end.
            textBox.CaretIndex = formatted.Length;
        }

        private void ProfileDate_GotFocus(object sender, RoutedEventArgs e)
        {
            var field = FindDateField(sender);
            if (field == null) return;
            // Abbreviated and full month names are both accepted, so "Jan 05, 2024" becomes
            // "01/05/2024". Selecting all lets new typing replace it.
            if (DateTime.TryParseExact(field.Box.Text, "MMM dd, yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                || DateTime.TryParseExact(field.Box.Text, "MMMM dd, yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                SetDate(field, date.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
                field.Box.SelectAll();
            }
        }

        private void ProfileDate_LostFocus(object sender, RoutedEventArgs e)
        {
            var field = FindDateField(sender);
            if (field == null) return;
            // Parsing uses the invariant culture, so "01/05/2024" reads as January 5 and is shown
            // as "Jan 05, 2024". Unparsable text stays as typed.
            if (DateTime.TryParse(field.Box.Text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            {
                SetDate(field, date.ToString("MMM dd, yyyy", CultureInfo.InvariantCulture));
            }
        }

        private void ProfileDateCalendarIcon_Click(object sender, RoutedEventArgs e)
        {
            var field = FindDateField(sender);
            if (field != null)
                field.Popup.IsOpen = true;
        }

        private void ProfileDateCalendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            var field = FindDateField(sender);
            // The method returns when no field matches or the selection was cleared.
            if (field?.Calendar.SelectedDate is not { } date) return;
            SetDate(field, date.ToString("MMM dd, yyyy", CultureInfo.InvariantCulture));
            field.Box.CaretIndex = field.Box.Text.Length;
            field.Popup.IsOpen = false;
        }

        /// <summary>
        /// Only all-digit text may be pasted, so slashes are rejected and non-text data is
        /// cancelled.
        /// </summary>
        private void ProfileDate_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                if (!Regex.IsMatch((string)e.DataObject.GetData(typeof(string)), @"^\d+$"))
                    e.CancelCommand();
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// Digits pass, and a point passes only if the box has none yet, so a second "." is
        /// blocked.
        /// </summary>
        private void Salary_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            var textBox = (TextBox)sender;
            if (Regex.IsMatch(e.Text, @"^\d$")) return;
            if (e.Text == "." && !textBox.Text.Contains('.')) return;
            e.Handled = true;
        }

        private void Salary_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                // The pasted text must be digits optionally followed by a point and more digits:
                // "1500." passes, ".5" does not.
                if (!Regex.IsMatch((string)e.DataObject.GetData(typeof(string)), @"^\d+(\.\d*)?$"))
                    e.CancelCommand();
            }
            else
            {
                e.CancelCommand();
            }
        }
    }
}
