/*
 * Immutable record for one application's card, with display-ready strings such as initials, avatar
 * color and stage label.
 */
using System;

namespace HRSystem.Application.DTOs.Recruitment;

public record RecruitmentPipelineCardDto(
    Guid ApplicationId,
    string Name,
    string Email,
    string JobTitle,
    string CurrentStageLabel,
    DateTime AppliedDate,
    double Rating,
    string Initials,
    string AvatarColor,
    string Subtitle
);
