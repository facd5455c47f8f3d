/*
 * Installation tester screens, with None as -1 for no screen.
 */
namespace VALLANOR;

public enum InstallationTesterScreenState
{
    None = -1,
    Rcd = 0,
    U = 1,
    Z = 2,
    ZLoop = 3,
    R200 = 4,
    ZLineScreen = 5,
    RIso = 6
}
