/*
 * Payload-free record whose type alone signals closing the position-creation drawer.
 */
using HRSystem.Client.ViewModels;

namespace HRSystem.Client.ViewModels;

public record CloseCreatePositionDrawerMessage;
