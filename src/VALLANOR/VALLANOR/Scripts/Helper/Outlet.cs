/*
 * Outlet labels with explicit values 0 to 25 and None as -1; the labels are not alphabetical, so
 * rely on the numbers, not their order.
 */
namespace VALLANOR.VALLANOR.Scripts.Helper;

public enum Outlet
{
    None = -1,
    // SquuThree
    A1 = 0, A2 = 1, A3 = 2, A4 = 3, A5 = 4, A6 = 5, A7 = 6, A8 = 7, B1 = 8,
    G1 = 9, C1 = 10, G2 = 11, C2 = 12, H1 = 13, D1 = 14, I = 15, J = 16, H2 = 17, 
    D2 = 18, G3 = 19, C3 = 20, K = 21, E = 22, F = 23, L = 24,
    
    // LightSwitchCorrespondence
    B2 = 25,
}   
