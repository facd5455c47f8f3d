/*
 * A condition that can be switched on and off and reports a boolean result.
 */
namespace VALLANOR.VALLANOR.Tools.Installationtester;

public interface IExternalDeviceCondition
{
    public bool ConditionResult();
    public bool IsActive();
    public void SetActive(bool isActive);
}
