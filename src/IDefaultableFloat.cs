/// <summary>
/// A slider setting with a default value, which MagicSliders restores on a double click.
/// </summary>
public interface IDefaultableFloat
{
    float GetDefault();
}
