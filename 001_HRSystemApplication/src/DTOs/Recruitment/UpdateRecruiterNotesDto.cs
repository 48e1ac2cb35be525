/*
 * Single-field record whose RecruiterNotes value may be null.
 */
namespace HRSystem.Application.DTOs.Recruitment;

public record UpdateRecruiterNotesDto(string? RecruiterNotes);
