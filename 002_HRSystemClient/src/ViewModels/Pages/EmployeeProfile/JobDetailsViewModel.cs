/*
 * Backs the job-details part of an employee profile, holding the option lists, the selected items
 * and the text fields for dates, salary and pay. The Load* methods fill the department, shift,
 * manager and position lists from the services, making each collection edit through
 * UiThreadHelper.RunOnUiAsync. ApplyFromDto then matches the DTO's ids against whatever those
 * lists hold, so the lists should be loaded first. Each plain value (enum or string) has a paired
 * LocalizedOption selection, and change handlers keep the two in step under a shared re-entrancy
 * flag. The Resolve* and Normalize* methods turn the edited text back into values for saving.
 */
using System.Collections.ObjectModel;
using System.Globalization;

using CommunityToolkit.Mvvm.ComponentModel;

using HRSystem.Application.DTOs;
using HRSystem.Application.DTOs.WorkShift;
using HRSystem.Client.Models;
using HRSystem.Client.Services;
using HRSystem.Client.Utilities;
using HRSystem.Domain.Common;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.ViewModels.Pages.EmployeeProfile;

public partial class JobDetailsViewModel : ObservableObject
{
	/// <summary>
	/// Source of departments, positions and department-scoped employees; every call to it sits in a
	/// try whose catch passes the error to _logger.
	/// </summary>
	private readonly IEmployeeService _employeeService;
	private readonly IWorkShiftService _workShiftService;
	private readonly IEmployeeProfileLogger _logger;

	/// <summary>
	/// True only while ApplyFromDto runs, so OnSelectedDepartmentItemChanged leaves the manager and
	/// the lists alone while the DTO's own values are applied.
	/// </summary>
	private bool _isPopulatingFromDto;
	/// <summary>
	/// Re-entrancy guard shared by every value/option handler pair: while one handler writes its
	/// partner property, the partner's handler returns at once instead of writing back.
	/// </summary>
	private bool _syncingOptions;
	/// <summary>
	/// Incremented at the start of each manager load and captured locally; a load whose number no
	/// longer matches after its await drops its result. Example: loads 1 and 2 start, load 1
	/// finishes last, 1 != 2, so it leaves load 2's list in place.
	/// </summary>
	private int _managersVersion;
	/// <summary>
	/// Same versioning as _managersVersion, applied to the position (job title) list.
	/// </summary>
	private int _positionsVersion;

	/// <summary>
	/// Reads a string from the WPF application resources and returns the key itself when the entry
	/// is missing or isn't a string.
	/// </summary>
	private static string Res(string key) =>
		System.Windows.Application.Current.Resources[key] as string ?? key;

	// Placeholders for "no manager" / "no work shift". The Load* methods re-add them to their
	// collections after each Clear(), and changing the department resets the manager to its placeholder.
	public EmployeeSelectDto NoManagerPlaceholder { get; private set; }
	/// <summary>
	/// Both placeholders carry Guid.Empty as their Id, which is how RefreshPlaceholders and
	/// OnSelectedManagerItemChanged tell them apart from real entries.
	/// </summary>
	public WorkShiftSelectItem NoWorkShiftPlaceholder { get; private set; }

	public JobDetailsViewModel(
		IEmployeeService employeeService,
		IWorkShiftService workShiftService,
		IEmployeeProfileLogger logger)
	{
		_employeeService = employeeService;
		_workShiftService = workShiftService;
		_logger = logger;
		NoManagerPlaceholder = new EmployeeSelectDto(Guid.Empty, Res("Profile_NoManager"), null, null, null, null);
		NoWorkShiftPlaceholder = new WorkShiftSelectItem(Guid.Empty, Res("Profile_NoWorkShift"));
		// The static lambda takes the instance as a parameter rather than capturing it; on each
		// language change RefreshLocalizedOptions runs.
		LocalizationManager.AddWeakLanguageChangedHandler(this, static self => self.RefreshLocalizedOptions());
	}

	// ── Salary currency list ───────────────────────────────────────────────────

	public IReadOnlyList<Currency> Currencies { get; } = Currency.All;

	// ── Pay frequency options ───────────────────────────────────────────────────

	public ObservableCollection<LocalizedOption> PayFrequencyOptions { get; } = new()
	{
		new LocalizedOption("Monthly", "Wiz_PayFreq_Monthly"),
		new LocalizedOption("Bi-Monthly", "Wiz_PayFreq_BiMonthly"),
		new LocalizedOption("Weekly", "Wiz_PayFreq_Weekly"),
		new LocalizedOption("Bi-Weekly", "Wiz_PayFreq_BiWeekly"),
		new LocalizedOption("Annually", "Wiz_PayFreq_Annually")
	};

	/// <summary>
	/// Paired with the SelectedPayFrequency string; the two handlers near the end of the class copy
	/// each change to the other.
	/// </summary>
	[ObservablePropertyAttribute] private LocalizedOption? _selectedPayFrequencyOption;

	// ── Job title options ───────────────────────────────────────────────────────

	public ObservableCollection<PositionSelectDto> JobTitleOptions { get; } = new();

	/// <summary>
	/// Reset to null whenever positions reload; each change raises JobTitle through its handler.
	/// </summary>
	[ObservablePropertyAttribute] private PositionSelectDto? _selectedJobTitleItem;

	// ── Department options ──────────────────────────────────────────────────────

	public ObservableCollection<DepartmentSelectDto> DepartmentOptions { get; } = new();

	/// <summary>
	/// Set by the user, it resets the manager and starts fresh position and manager loads for the
	/// new department; ApplyFromDto sets it without those effects.
	/// </summary>
	[ObservablePropertyAttribute] private DepartmentSelectDto? _selectedDepartmentItem;

	// ── Employment type options ──────────────────────────────────────────────────

	[ObservablePropertyAttribute] private EmploymentType _selectedEmploymentType = EmploymentType.FullTime;

	/// <summary>
	/// Unlike the other option lists, these options carry EmploymentType enum values, so the
	/// handlers cast Value to the enum rather than to string.
	/// </summary>
	public ObservableCollection<LocalizedOption> EmploymentTypeOptions { get; } = new()
	{
		new LocalizedOption(EmploymentType.FullTime, "EmpType_FullTime"),
		new LocalizedOption(EmploymentType.PartTime, "EmpType_PartTime"),
		new LocalizedOption(EmploymentType.Contract, "EmpType_Contract"),
		new LocalizedOption(EmploymentType.Internship, "EmpType_Internship"),
		new LocalizedOption(EmploymentType.Freelance, "EmpType_Freelance"),
		new LocalizedOption(EmploymentType.Remote, "EmpType_Remote")
	};

	/// <summary>
	/// Paired with SelectedEmploymentType; a null option is ignored and leaves the enum unchanged.
	/// </summary>
	[ObservablePropertyAttribute] private LocalizedOption? _selectedEmploymentTypeOption;

	// ── Job level options ───────────────────────────────────────────────────────

	[ObservablePropertyAttribute] private string _selectedJobLevel = string.Empty;

	/// <summary>
	/// Option values are compared with ordinal string equality, so SelectedJobLevel must hold
	/// exactly one of these strings for an option to be selected.
	/// </summary>
	public ObservableCollection<LocalizedOption> JobLevelOptions { get; } = new()
	{
		new LocalizedOption("Junior Level",  "JobLevel_Junior"),
		new LocalizedOption("Mid Level 01",  "JobLevel_Mid01"),
		new LocalizedOption("Mid Level 02",  "JobLevel_Mid02"),
		new LocalizedOption("Senior Level",  "JobLevel_Senior"),
		new LocalizedOption("Lead",          "JobLevel_Lead"),
		new LocalizedOption("Manager",       "JobLevel_Manager"),
		new LocalizedOption("Director",      "JobLevel_Director"),
		new LocalizedOption("VP",            "JobLevel_VP"),
		new LocalizedOption("C-Level",       "JobLevel_CLevel")
	};

	/// <summary>
	/// Paired with SelectedJobLevel; a null option clears the string to empty.
	/// </summary>
	[ObservablePropertyAttribute] private LocalizedOption? _selectedJobLevelOption;

	// ── Work location options ───────────────────────────────────────────────────

	[ObservablePropertyAttribute] private string _selectedWorkLocation = string.Empty;

	public ObservableCollection<LocalizedOption> WorkLocationOptions { get; } = new()
	{
		new LocalizedOption("On-site",    "WorkLoc_OnSite"),
		new LocalizedOption("Remote",     "WorkLoc_Remote"),
		new LocalizedOption("Hybrid",     "WorkLoc_Hybrid"),
		new LocalizedOption("Field Work", "WorkLoc_FieldWork")
	};

	/// <summary>
	/// Paired with SelectedWorkLocation through the same guarded handlers as the job level pair.
	/// </summary>
	[ObservablePropertyAttribute] private LocalizedOption? _selectedWorkLocationOption;

	// ── Manager & shift live options ───────────────────────────────────────────

	public ObservableCollection<EmployeeSelectDto> ManagerOptions { get; } = new();

	/// <summary>
	/// Null or an item with Guid.Empty counts as no manager; its handler fills the ManagerName,
	/// ManagerTitle and ManagerInitials labels and sets HasManager.
	/// </summary>
	[ObservablePropertyAttribute] private EmployeeSelectDto? _selectedManagerItem;

	/// <summary>
	/// Filled from the active shifts with no department filter; after each load its first entry is
	/// the no-shift placeholder.
	/// </summary>
	public ObservableCollection<WorkShiftSelectItem> WorkShiftOptions { get; } = new();

	[ObservablePropertyAttribute] private WorkShiftSelectItem? _selectedWorkShiftItem;

	// True when a real manager (not the placeholder) is currently selected.
	[ObservablePropertyAttribute] private bool _hasManager;

	[ObservablePropertyAttribute] private string _managerName = string.Empty;
	[ObservablePropertyAttribute] private string _managerTitle = string.Empty;
	/// <summary>
	/// Starts as "??", but OnSelectedManagerItemChanged sets it to empty whenever the placeholder
	/// or null is selected.
	/// </summary>
	[ObservablePropertyAttribute] private string _managerInitials = "??";

	// ── Existing-dept properties ────────────────────────────────────────────────

	[ObservablePropertyAttribute] private string _joiningDate = string.Empty;
	[ObservablePropertyAttribute] private string _workingHours = string.Empty;
	[ObservablePropertyAttribute] private string _employeeCode = string.Empty;

	// ── New fields ──────────────────────────────────────────────────────────────

	[ObservablePropertyAttribute] private string _baseSalary = string.Empty;
	/// <summary>
	/// Default currency code until ApplyFromDto replaces it with Currency.NormalizeCode of the DTO
	/// value.
	/// </summary>
	[ObservablePropertyAttribute] private string _selectedSalaryCurrency = "EGP";
	/// <summary>
	/// Default, and the value ApplyFromDto falls back to when the DTO's pay frequency is blank.
	/// </summary>
	[ObservablePropertyAttribute] private string _selectedPayFrequency = "Monthly";
	[ObservablePropertyAttribute] private string _contractStartDate = string.Empty;
	[ObservablePropertyAttribute] private string _contractEndDate = string.Empty;
	[ObservablePropertyAttribute] private string _probationEndDate = string.Empty;

	// ── Computed display properties ─────────────────────────────────────────────

	public string JobTitle => SelectedJobTitleItem?.Title ?? "—";
	/// <summary>
	/// Computed, so a change is announced only by explicit OnPropertyChanged calls in the selection
	/// handlers and in ApplyFromDto.
	/// </summary>
	public string Department => SelectedDepartmentItem?.Name ?? "—";

	/// <summary>
	/// Re-reads the display text of each fixed option, then rebuilds the placeholders, whose text
	/// is taken from resources once at creation.
	/// </summary>
	private void RefreshLocalizedOptions()
	{
		foreach (var option in EmploymentTypeOptions)
			option.RefreshDisplay();

		foreach (var option in JobLevelOptions)
			option.RefreshDisplay();

		foreach (var option in WorkLocationOptions)
			option.RefreshDisplay();

		foreach (var option in PayFrequencyOptions)
			option.RefreshDisplay();

		RefreshPlaceholders();
	}

	/// <summary>
	/// Swaps in new placeholder instances with the current language's text, in the same list
	/// positions, and moves the selection over when it was on a placeholder.
	/// </summary>
	private void RefreshPlaceholders()
	{
		// Captured before the swap, while the selection still refers to the old placeholder
		// instance.
		var managerWasPlaceholder = SelectedManagerItem is not null && SelectedManagerItem.Id == Guid.Empty;
		var shiftWasPlaceholder = SelectedWorkShiftItem is not null && SelectedWorkShiftItem.Id == Guid.Empty;

		var oldManagerPh = NoManagerPlaceholder;
		var oldShiftPh = NoWorkShiftPlaceholder;
		NoManagerPlaceholder = new EmployeeSelectDto(Guid.Empty, Res("Profile_NoManager"), null, null, null, null);
		NoWorkShiftPlaceholder = new WorkShiftSelectItem(Guid.Empty, Res("Profile_NoWorkShift"));

		// An index of -1 means the old placeholder isn't in the list, and then nothing is
		// replaced.
		var managerIndex = ManagerOptions.IndexOf(oldManagerPh);
		if (managerIndex >= 0)
			ManagerOptions[managerIndex] = NoManagerPlaceholder;

		var shiftIndex = WorkShiftOptions.IndexOf(oldShiftPh);
		if (shiftIndex >= 0)
			WorkShiftOptions[shiftIndex] = NoWorkShiftPlaceholder;

		// Reassigned because the selection still points at the old instance, which has just been
		// replaced in the list.
		if (managerWasPlaceholder)
			SelectedManagerItem = NoManagerPlaceholder;
		if (shiftWasPlaceholder)
			SelectedWorkShiftItem = NoWorkShiftPlaceholder;
	}

	// ── Loading helpers ──────────────────────────────────────────────────────────

	public async Task LoadDepartmentOptionsAsync()
	{
		try
		{
			// A null result is treated as an empty list; only the collection edits go through the
			// UI-thread helper.
			var depts = await _employeeService.GetDepartmentsForSelectAsync();
			await UiThreadHelper.RunOnUiAsync(() =>
			{
				DepartmentOptions.Clear();
				foreach (var item in depts ?? [])
					DepartmentOptions.Add(item);
			});
		}
		catch (Exception ex)
		{
			// On failure the department list keeps what it held before, unlike the shift and
			// manager loaders, which fall back to the placeholder alone.
			_logger.LogError(ex, nameof(LoadDepartmentOptionsAsync));
		}
	}

	public async Task LoadWorkShiftOptionsAsync()
	{
		try
		{
			var shifts = await _workShiftService.GetActiveAsync();
			await UiThreadHelper.RunOnUiAsync(() =>
			{
				WorkShiftOptions.Clear();
				// Placeholder goes first so "no work shift" is always the first choice.
				WorkShiftOptions.Add(NoWorkShiftPlaceholder);
				foreach (WorkShiftDto shift in shifts ?? [])
					WorkShiftOptions.Add(new WorkShiftSelectItem(shift.Id, shift.Name));
			});
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, nameof(LoadWorkShiftOptionsAsync));
			// On failure the list is cut down to the placeholder alone.
			await UiThreadHelper.RunOnUiAsync(() =>
			{
				WorkShiftOptions.Clear();
				WorkShiftOptions.Add(NoWorkShiftPlaceholder);
			});
		}
	}

	public async Task LoadManagersForDepartmentAsync(Guid? departmentId)
	{
		// A fetch overtaken by a later department change leaves the list to the later one.
		var version = ++_managersVersion;
		// Reset to just the placeholder before any fetch, so a null or empty department leaves
		// only "no manager" to choose.
		await UiThreadHelper.RunOnUiAsync(() =>
		{
			ManagerOptions.Clear();
			ManagerOptions.Add(NoManagerPlaceholder);
		});

		// Null and Guid.Empty both mean no department: no fetch is made.
		if (departmentId is null || departmentId == Guid.Empty) return;

		try
		{
			var employees = await _employeeService.GetEmployeesForSelectByDepartmentAsync(departmentId.Value);

			// Employees with no job level are kept; the others stay only if their level appears in
			// JobLevelList.ManagerLevels, ignoring case, and the result is sorted by FullName.
			var eligibleManagers = (employees ?? [])
				.Where(m => m.JobLevel is null || JobLevelList.ManagerLevels
					.Contains(m.JobLevel, StringComparer.OrdinalIgnoreCase))
				.OrderBy(m => m.FullName)
				.ToList();

			// Checked after the fetch and filter but before touching the list, so a load overtaken
			// by a later department change writes nothing.
			if (version != _managersVersion) return;
			await UiThreadHelper.RunOnUiAsync(() =>
			{
				ManagerOptions.Clear();
				ManagerOptions.Add(NoManagerPlaceholder);
				foreach (var manager in eligibleManagers)
					ManagerOptions.Add(manager);
			});
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, nameof(LoadManagersForDepartmentAsync));
			// A stale failure also returns early, so it can't wipe a list filled by a newer load.
			if (version != _managersVersion) return;
			await UiThreadHelper.RunOnUiAsync(() =>
			{
				ManagerOptions.Clear();
				ManagerOptions.Add(NoManagerPlaceholder);
			});
		}
	}

	public async Task LoadPositionsForDepartmentAsync(Guid? departmentId)
	{
		var version = ++_positionsVersion;
		// Clears the titles and the selected title at once, so a title from the previous
		// department can't stay selected while the fetch runs.
		await UiThreadHelper.RunOnUiAsync(() =>
		{
			JobTitleOptions.Clear();
			SelectedJobTitleItem = null;
		});

		if (departmentId is null || departmentId == Guid.Empty) return;

		try
		{
			var positions = await _employeeService.GetPositionsByDepartmentAsync(departmentId.Value);
			// Same stale-load check as in LoadManagersForDepartmentAsync.
			if (version != _positionsVersion) return;
			await UiThreadHelper.RunOnUiAsync(() =>
			{
				JobTitleOptions.Clear();
				foreach (var position in positions ?? [])
					JobTitleOptions.Add(position);
			});
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, nameof(LoadPositionsForDepartmentAsync));
			if (version != _positionsVersion) return;
			// On failure the title list is left empty with nothing selected.
			await UiThreadHelper.RunOnUiAsync(() => JobTitleOptions.Clear());
		}
	}

	// ── Population from DTO ─────────────────────────────────────────────────────

	public void ApplyFromDto(EmployeeDto dto)
	{
		// Set before any selection so the department handler skips its manager reset and reloads;
		// finally clears it even if a setter throws.
		_isPopulatingFromDto = true;
		try
		{
			// Matched only against the lists already loaded; a missing list or an unknown id
			// leaves the selection null.
			SelectedJobTitleItem = dto.PositionId.HasValue
				? JobTitleOptions.FirstOrDefault(p => p.Id == dto.PositionId.Value)
				: null;

			SelectedDepartmentItem = dto.DepartmentId.HasValue
				? DepartmentOptions.FirstOrDefault(d => d.Id == dto.DepartmentId.Value)
				: null;

			// The enum handler runs only when the value actually changes, so the option is also
			// assigned explicitly below.
			SelectedEmploymentType = dto.EmploymentType;
			SelectedEmploymentTypeOption = EmploymentTypeOptions
				.FirstOrDefault(o => (EmploymentType)o.Value == dto.EmploymentType);

			// Server text is trimmed and mapped to the JobLevelConstants.All entry that equals it
			// ignoring case; text with no match becomes empty, and then no option is selected.
			SelectedJobLevel = ResolveJobLevelToCanonical(dto.JobLevel) ?? string.Empty;
			SelectedJobLevelOption = JobLevelOptions
				.FirstOrDefault(o => (string)o.Value == SelectedJobLevel);

			// Matched case-sensitively, so a location that differs from an option only in case
			// leaves the option null while the string is kept.
			SelectedWorkLocation = dto.WorkLocation ?? string.Empty;
			SelectedWorkLocationOption = WorkLocationOptions
				.FirstOrDefault(o => (string)o.Value == SelectedWorkLocation);

			// Managers are dept-scoped — if not loaded for this dept we create a self-contained item
			if (dto.ManagerId.HasValue)
			{
				var found = ManagerOptions.FirstOrDefault(m => m.Id == dto.ManagerId.Value);
				if (found is not null)
				{
					SelectedManagerItem = found;
				}
				else
				{
					// A manager outside the loaded department list gets an item built from the
					// DTO's id and name (or an em dash) and is appended, so the selection can
					// still show it; the next manager load clears it.
					var orphan = new EmployeeSelectDto(dto.ManagerId.Value, dto.ManagerName ?? "—", null, null, null, null);
					ManagerOptions.Add(orphan);
					SelectedManagerItem = orphan;
				}
			}
			else
			{
				// The placeholder makes OnSelectedManagerItemChanged clear the manager labels and
				// set HasManager to false.
				SelectedManagerItem = NoManagerPlaceholder;
			}

			// Restore active shift selection within the shift list
			if (dto.WorkShiftId.HasValue)
			{
				var found = WorkShiftOptions.FirstOrDefault(s => s.Id == dto.WorkShiftId.Value);
				if (found is not null)
				{
					SelectedWorkShiftItem = found;
				}
				else
				{
					// Not in the shift list — add it so card header always shows the real shift
					var orphan = new WorkShiftSelectItem(dto.WorkShiftId.Value, dto.WorkShiftName ?? "—");
					WorkShiftOptions.Add(orphan);
					SelectedWorkShiftItem = orphan;
				}
			}
			else
			{
				SelectedWorkShiftItem = NoWorkShiftPlaceholder;
			}

			// Formatted with the invariant culture, e.g. 2 January 2026 becomes "Jan 02, 2026",
			// the first format ParseJoiningDate tries.
			JoiningDate = dto.HireDate?.ToString("MMM dd, yyyy", CultureInfo.InvariantCulture) ?? string.Empty;
			WorkingHours = dto.WorkingHours ?? string.Empty;
			EmployeeCode = dto.EmployeeCode ?? string.Empty;
			// Invariant formatting keeps "." as the decimal separator, which is the first form
			// ResolveSalaryForUpdate parses.
			BaseSalary = dto.Salary?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
			SelectedSalaryCurrency = Currency.NormalizeCode(dto.SalaryCurrency);
			// Blank becomes "Monthly"; a value outside the five option values is kept as text but
			// leaves the option null.
			SelectedPayFrequency = string.IsNullOrWhiteSpace(dto.PayFrequency) ? "Monthly" : dto.PayFrequency;
			SelectedPayFrequencyOption = PayFrequencyOptions.FirstOrDefault(o => (string)o.Value == SelectedPayFrequency);
			ContractStartDate = dto.ContractStartDate?.ToString("MMM dd, yyyy", CultureInfo.InvariantCulture) ?? string.Empty;
			ContractEndDate = dto.ContractEndDate?.ToString("MMM dd, yyyy", CultureInfo.InvariantCulture) ?? string.Empty;
			ProbationEndDate = dto.ProbationEndDate?.ToString("MMM dd, yyyy", CultureInfo.InvariantCulture) ?? string.Empty;

			// When no manager item is selected, fall back to ManagerName from the DTO.
			if (SelectedManagerItem is null && !string.IsNullOrEmpty(dto.ManagerName))
			{
				HasManager = true;
				ManagerName = dto.ManagerName;
				ManagerTitle = "Manager";
				ManagerInitials = BuildInitials(dto.ManagerName);
			}

			// Raised here whether or not the selections changed, since the handlers raise them
			// only on an actual change.
			OnPropertyChanged(nameof(JobTitle));
			OnPropertyChanged(nameof(Department));
		}
		finally
		{
			_isPopulatingFromDto = false;
		}
	}

	// Normalizes date texts back to "MMM dd, yyyy" so the Save validation
	// doesn't reject a valid date just because its ViewModel holds the raw server string.
	public void NormalizeJoiningDateForSave()
	{
		// Each parseable field is rewritten to "MMM dd, yyyy", e.g. "2026-01-02" becomes "Jan 02,
		// 2026"; unparseable text comes back unchanged.
		JoiningDate = NormalizeDateText(JoiningDate) ?? JoiningDate;
		ContractStartDate = NormalizeDateText(ContractStartDate) ?? ContractStartDate;
		ContractEndDate = NormalizeDateText(ContractEndDate) ?? ContractEndDate;
		ProbationEndDate = NormalizeDateText(ProbationEndDate) ?? ProbationEndDate;
	}

	// Returns the parsed salary, null when the field is empty, or currentSalary when the text can't be parsed.
	public decimal? ResolveSalaryForUpdate(decimal? currentSalary)
	{
		// Blank text returns null, which clears the salary rather than keeping the current one.
		if (string.IsNullOrWhiteSpace(BaseSalary)) return null;
		// Tries the invariant culture first, then the current one; NumberStyles.Number allows
		// thousands separators, so "1,500.25" gives 1500.25. If both attempts fail, currentSalary
		// is returned, so bad text doesn't erase the stored value.
		if (!decimal.TryParse(BaseSalary.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out var parsed) &&
		    !decimal.TryParse(BaseSalary.Trim(), NumberStyles.Number, CultureInfo.CurrentCulture, out parsed))
			return currentSalary;
		return parsed;
	}

	// For optional date fields: clears on empty/placeholder, preserves current on parse failure.
	public static DateOnly? ResolveOptionalDateForUpdate(string? text, DateOnly? current)
	{
		// The em dash is the empty-value display text, so it clears the date just as blank text
		// does.
		if (string.IsNullOrWhiteSpace(text) || text.Trim() == "—") return null;
		return ParseJoiningDate(text) ?? current;
	}

	// Reformats a date string to the UI's canonical "MMM dd, yyyy" form (e.g.
	// "2026-01-02" / "1/2/2026" → "Jan 02, 2026"). Invalid input passes through unchanged.
	private static string? NormalizeDateText(string? value)
	{
		// Blank and em-dash values are returned as they are, so empty fields aren't turned into a
		// date.
		if (string.IsNullOrWhiteSpace(value) || value.Trim() == "—") return value;
		return ParseJoiningDate(value)?.ToString("MMM dd, yyyy", CultureInfo.InvariantCulture) ?? value;
	}

	// Parses the user-typed joining date text into a DateOnly for DTO update.
	// Returns null when text is empty or a placeholder, and currentHireDate when it can't be parsed.
	public static DateOnly? ResolveHireDateForUpdate(string? joiningDate, DateOnly? currentHireDate)
	{
		if (string.IsNullOrWhiteSpace(joiningDate) || joiningDate.Trim() == "—") return null;
		// An unparseable entry keeps the stored hire date instead of clearing it.
		return ParseJoiningDate(joiningDate) ?? currentHireDate;
	}

	/// <summary>
	/// Shared date parser for the Resolve* and Normalize* methods; it returns null for any text it
	/// can't read.
	/// </summary>
	private static DateOnly? ParseJoiningDate(string value)
	{
		var trimmed = value.Trim();
		string[] formats = ["MMM dd, yyyy", "MMMM dd, yyyy", "MM/dd/yyyy", "M/d/yyyy"];
		// The fixed formats are tried first with the invariant culture; anything else goes to a
		// general invariant parse, which also accepts ISO text such as "2026-01-02".
		if (DateTime.TryParseExact(trimmed, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt))
			return DateOnly.FromDateTime(dt);
		if (DateTime.TryParse(trimmed, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
			return DateOnly.FromDateTime(dt);
		return null;
	}

	/// <summary>
	/// Returns the JobLevelConstants.All spelling of the value, or null when the value is blank or
	/// has no match.
	/// </summary>
	private static string? ResolveJobLevelToCanonical(string? value)
	{
		if (string.IsNullOrWhiteSpace(value)) return null;
		var trimmed = value.Trim();
		return JobLevelConstants.All
			.FirstOrDefault(j => string.Equals(j, trimmed, StringComparison.OrdinalIgnoreCase));
	}

	// ── Helpers ─────────────────────────────────────────────────────────────────

	private static string BuildInitials(string name)
	{
		// Uses the first letter of the first and last words, uppercased: "alpha beta gamma" gives
		// "AG", one word gives one letter, and no words give "??".
		var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		return parts.Length >= 2
			? $"{parts[0][0]}{parts[^1][0]}".ToUpper()
			: parts.Length == 1 ? parts[0][0].ToString().ToUpper() : "??";
	}

	// ── Property-change handlers (label/DTO sync) ───────────────────────────────

	partial void OnSelectedPayFrequencyChanged(string value)
	{
		// Skips the write-back when the paired option handler caused this change.
		if (_syncingOptions) return;
		_syncingOptions = true;
		SelectedPayFrequencyOption = PayFrequencyOptions.FirstOrDefault(o => (string)o.Value == value);
		_syncingOptions = false;
	}

	partial void OnSelectedPayFrequencyOptionChanged(LocalizedOption? value)
	{
		if (_syncingOptions) return;
		_syncingOptions = true;
		// A cleared option sets the string to empty, not back to "Monthly".
		SelectedPayFrequency = value is null ? string.Empty : (string)value.Value;
		_syncingOptions = false;
	}

	partial void OnSelectedJobTitleItemChanged(PositionSelectDto? value)
		=> OnPropertyChanged(nameof(JobTitle));

	partial void OnSelectedDepartmentItemChanged(DepartmentSelectDto? value)
	{
		OnPropertyChanged(nameof(Department));
		// Runs only for user-driven changes; during ApplyFromDto the DTO supplies the manager and
		// no reload starts.
		if (!_isPopulatingFromDto)
		{
			// Reset manager so the user picks it fresh for the new dept
			SelectedManagerItem = NoManagerPlaceholder;
			// WorkShiftOptions is a global list — intentionally not reset.
			// Fire-and-forget keeps the setter synchronous
			_ = LoadPositionsForDepartmentAsync(value?.Id);
			// Both loads start without being awaited; their version counters decide which result
			// wins when department changes overlap.
			_ = LoadManagersForDepartmentAsync(value?.Id);
		}
	}

	partial void OnSelectedEmploymentTypeChanged(EmploymentType value)
	{
		if (_syncingOptions) return;
		_syncingOptions = true;
		SelectedEmploymentTypeOption = EmploymentTypeOptions.FirstOrDefault(o => (EmploymentType)o.Value == value);
		_syncingOptions = false;
	}

	partial void OnSelectedEmploymentTypeOptionChanged(LocalizedOption? value)
	{
		// Null is ignored because an enum has no empty value to copy, so the enum keeps its last
		// value.
		if (_syncingOptions || value is null) return;
		_syncingOptions = true;
		SelectedEmploymentType = (EmploymentType)value.Value;
		_syncingOptions = false;
	}

	partial void OnSelectedJobLevelChanged(string value)
	{
		if (_syncingOptions) return;
		_syncingOptions = true;
		SelectedJobLevelOption = JobLevelOptions.FirstOrDefault(o => (string)o.Value == value);
		_syncingOptions = false;
	}

	partial void OnSelectedJobLevelOptionChanged(LocalizedOption? value)
	{
		if (_syncingOptions) return;
		_syncingOptions = true;
		SelectedJobLevel = value is null ? string.Empty : (string)value.Value;
		_syncingOptions = false;
	}

	partial void OnSelectedWorkLocationChanged(string value)
	{
		if (_syncingOptions) return;
		_syncingOptions = true;
		SelectedWorkLocationOption = WorkLocationOptions.FirstOrDefault(o => (string)o.Value == value);
		_syncingOptions = false;
	}

	partial void OnSelectedWorkLocationOptionChanged(LocalizedOption? value)
	{
		if (_syncingOptions) return;
		_syncingOptions = true;
		SelectedWorkLocation = value is null ? string.Empty : (string)value.Value;
		_syncingOptions = false;
	}

	// Keep display labels + DTO string properties in sync with the selected item
	partial void OnSelectedManagerItemChanged(EmployeeSelectDto? value)
	{
		// The placeholder's Guid.Empty id is treated the same as null.
		if (value is not null && value.Id != Guid.Empty)
		{
			ManagerName = value.FullName;
			// When the employee has no job level, "Manager" is shown as the title.
			ManagerTitle = value.JobLevel ?? "Manager";
			ManagerInitials = BuildInitials(value.FullName);
			HasManager = true;
		}
		else
		{
			ManagerName = string.Empty;
			ManagerTitle = string.Empty;
			ManagerInitials = string.Empty;
			HasManager = false;
		}
	}
}
