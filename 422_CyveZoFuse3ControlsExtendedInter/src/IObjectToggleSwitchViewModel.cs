namespace CyveZo.Fuse3.Controls.Extended.Interfaces;

public interface IObjectToggleSwitchViewModel : IToggleSwitchViewModel<object>
{
}
