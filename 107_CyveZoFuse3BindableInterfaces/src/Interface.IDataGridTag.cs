namespace CyveZo.Fuse3.Bindable.Interfaces;

/// <summary>
/// Tag of a data grid; it adds nothing to the shared element settings.
/// </summary>
public interface IDataGridTag : IFrameworkElementTag
{
}
