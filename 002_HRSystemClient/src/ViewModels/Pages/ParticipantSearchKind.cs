/*
 * Chooses whether a participant search targets employees or departments; Employee, declared first,
 * is the default.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;

namespace HRSystem.Client.ViewModels.Pages;

public enum ParticipantSearchKind
{
	Employee,
	Department
}
