namespace CyveZo.Fuse3.Pattern.Interfaces;

/// <summary>
/// Creates the pattern view models.
/// </summary>
public interface IPatternFactory
{
    IInstrumentHeaderViewModel CreateInstrumentHeaderViewModel();
}
