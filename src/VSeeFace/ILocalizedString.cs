namespace VSeeFace
{
	/// <summary>
	/// A component that builds its own texts from the string table; the localizer calls it when the
	/// language changes.
	/// </summary>
	public interface ILocalizedString
	{
		void UpdateLocalizedString();
	}
}
