/// <summary>Something that keeps expressions by trigger: the driver, or the fixed hotkey actions.</summary>
public interface IExpressionHolder
{
    OpenSeeVRMDriver.OpenSeeVRMExpression GetExpression(string trigger);
}
