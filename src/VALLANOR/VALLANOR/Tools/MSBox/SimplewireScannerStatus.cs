/*
 * Scanner status numbered 0 to 3: none, lost, far, near.
 */
namespace VALLANOR.VALLANOR.Tools.MSBox;

public enum SimplewireScannerStatus
{
    None = 0,
    Lost = 1, 
    Far = 2, 
    Near = 3
}
