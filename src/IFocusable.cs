/// <summary>
/// Implemented by views that FocusController can close when Escape is pressed.
/// </summary>
public interface IFocusable
{
	void Close();
}
