/*
 * Data holders for the payroll pages: rows for runs, the employee dashboard, adjustments, the
 * monthly trend chart, and the pay statement modal. None of these types compute anything. Whoever
 * builds them sets every value, and bindings read those values. Money is held as decimal, and the
 * chart height is held as a double for layout.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace HRSystem.Client.ViewModels.Pages;

/// <summary>One employee's line of a payroll run, as the runs and breakdown tables show it.</summary>
public class PayrollRunRow
{
    /// <summary>
    /// EntryId and RunId are separate Guids, so one row can be matched both to its own entry and to
    /// the run it belongs to.
    /// </summary>
    public Guid EntryId { get; set; }
    public Guid RunId { get; set; }
    public Guid EmployeeGuid { get; set; }
    /// <summary>
    /// EmployeeId is a string kept alongside the Guid in EmployeeGuid; nothing here derives one
    /// from the other.
    /// </summary>
    public string EmployeeId { get; set; } = string.Empty;
    public string EmployeeName { get; set; } = string.Empty;
    public string Initials { get; set; } = string.Empty;
    /// <summary>
    /// A WPF Brush set by the builder; it is null until assigned.
    /// </summary>
    public Brush? AvatarBg { get; set; }
    public string JobTitle { get; set; } = string.Empty;
    public string Department { get; set; } = string.Empty;
    public decimal BaseSalary { get; set; }
    public decimal Additions { get; set; }
    public decimal Deductions { get; set; }
    /// <summary>
    /// NetPay is stored, not computed. For example, 5000 base plus 200 additions minus 300
    /// deductions shows 4900 only if the builder sets 4900.
    /// </summary>
    public decimal NetPay { get; set; }
    public string BankMask { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
}

/// <summary>One employee's row of the payroll dashboard.</summary>
public class PayrollEmployeeRow
{
    public Guid EmployeeGuid { get; set; }
    public string EmployeeId { get; set; } = string.Empty;
    public string EmployeeName { get; set; } = string.Empty;
    public string Initials { get; set; } = string.Empty;
    public Brush? AvatarBg { get; set; }
    public string Department { get; set; } = string.Empty;
    public decimal BaseSalary { get; set; }
    public decimal Deductions { get; set; }
    public decimal NetPay { get; set; }
    public string PayDate { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    /// <summary>
    /// A plain flag; the builder decides whether a row offers sending salary.
    /// </summary>
    public bool CanSendSalary { get; set; }
}

/// <summary>One bonus or deduction of the adjustments table.</summary>
public class AdjustmentRow
{
    public Guid Id { get; set; }
    public Guid EmployeeGuid { get; set; }
    public string EmployeeName { get; set; } = string.Empty;
    public string Initials { get; set; } = string.Empty;
    public Brush? AvatarBg { get; set; }
    /// <summary>
    /// Type is a free string; nothing in this class restricts it to bonus or deduction.
    /// </summary>
    public string Type { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public DateTime Date { get; set; }
    public string Reason { get; set; } = string.Empty;
}

/// <summary>One month's bar of the payroll trend chart; HeightPercent is 0..1 of the tallest.</summary>
public class MonthlyTrendBar
{
    public string Month { get; set; } = string.Empty;
    public decimal Value { get; set; }
    /// <summary>
    /// The builder must scale this against the tallest bar. For example, with a tallest month of
    /// 8000, a month of 6000 gets 0.75.
    /// </summary>
    public double HeightPercent { get; set; }
    public bool IsLight { get; set; }
}

/// <summary>One earning line of a pay statement.</summary>
public class EarningLine
{
    public string Label { get; set; } = string.Empty;
    public string SubLabel { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public bool IsMuted { get; set; }
}

/// <summary>One deduction line of a pay statement.</summary>
public class DeductionLine
{
    public string Label { get; set; } = string.Empty;
    public string SubLabel { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public bool IsMuted { get; set; }
}

/// <summary>The pay statement modal's content for one employee and run.</summary>
public class PayStatementData
{
    public string EmployeeName { get; set; } = string.Empty;
    public string EmployeeId { get; set; } = string.Empty;
    public string JobTitle { get; set; } = string.Empty;
    public string Department { get; set; } = string.Empty;
    public string BankMask { get; set; } = string.Empty;
    public string PaymentDate { get; set; } = string.Empty;
    public string SalarySlipMonth { get; set; } = string.Empty;
    /// <summary>
    /// Both line collections start empty so bindings see an empty list, but the public setters
    /// allow them to be replaced.
    /// </summary>
    public ObservableCollection<EarningLine> Earnings { get; set; } = [];
    public ObservableCollection<DeductionLine> Deductions { get; set; } = [];
    /// <summary>
    /// The totals and NetSalary are stored separately from the line collections, so the builder
    /// must keep them consistent with the sums of Earnings and Deductions.
    /// </summary>
    public decimal TotalEarnings { get; set; }
    public decimal TotalDeductions { get; set; }
    public decimal NetSalary { get; set; }
    public string NetSalaryInWords { get; set; } = string.Empty;
}
