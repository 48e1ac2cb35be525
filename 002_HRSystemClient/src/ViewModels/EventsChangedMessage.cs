/*
 * Defines a message record whose only data is an optional title, which stays null when the record
 * is constructed without arguments.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging.Messages;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace HRSystem.Client.ViewModels;

public record EventsChangedMessage(string? CreatedTitle = null);
