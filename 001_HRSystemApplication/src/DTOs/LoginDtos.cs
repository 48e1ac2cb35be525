/*
 * Records for three login routes, each pairing a password with an email, employee code or phone
 * number.
 */
namespace HRSystem.Application.DTOs;

public record LoginDto(
    string Email,
    string Password
);

public record LoginWithEmployeeCodeDto(
    string EmployeeCode,
    string Password
);

public record LoginWithPhoneDto(
    string PhoneNumber,
    string Password
);
