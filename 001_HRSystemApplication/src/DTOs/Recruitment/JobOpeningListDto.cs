/*
 * Immutable positional record holding one job opening's summary values: vacancy and applicant
 * counts, status text and days open.
 */
namespace HRSystem.Application.DTOs.Recruitment;

public record JobOpeningListDto(
    Guid Id,
    string Title,
    string Department,
    string Position,
    string Location,
    int Vacancies,
    int Applicants,
    string Status,
    int DaysOpen,
    DateTime PostedDate);
