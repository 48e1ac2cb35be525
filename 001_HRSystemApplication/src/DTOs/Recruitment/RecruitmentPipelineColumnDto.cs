/*
 * Groups cards under one stage; Count is stored separately, not derived from Cards.
 */
using System.Collections.Generic;

namespace HRSystem.Application.DTOs.Recruitment;

public record RecruitmentPipelineColumnDto(
    string StageKey,
    string StageLabel,
    int Count,
    List<RecruitmentPipelineCardDto> Cards
);
