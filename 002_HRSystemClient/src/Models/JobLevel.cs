/*
 * Job level values; declaration order gives them underlying values 0 through 8, with JuniorLevel
 * first and CLevel last.
 */
namespace HRSystem.Client.Models;

public enum JobLevel
{
    JuniorLevel,
    MidLevel01,
    MidLevel02,
    SeniorLevel,
    Lead,
    Manager,
    Director,
    VP,
    CLevel
}
