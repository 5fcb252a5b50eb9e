/*
 * Builds the bindable header for an instrument. The constructor asks the injected component
 * factory for a layout plus full name, serial number, firmware version and headline feature view
 * models, and styles the layout's title and thumbnail. It also exposes a flag that tells the view
 * whether to show instrument details.
 */
namespace CyveZo.Fuse3.Pattern;

using Prism.Mvvm;

using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Pattern.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;

using System.Diagnostics.CodeAnalysis;


[SuppressMessage("Performance", "CA1812:Avoid uninstantiated internal classes", Justification = "Instantiated by the Factory.")]
public class InstrumentHeaderViewModel : BindableBase, IInstrumentHeaderViewModel
{
    private bool _ShowInstrumentDetails;

    protected internal InstrumentHeaderViewModel(IComponentFactory componentFactory, bool showInstrumentDetails = true)
    {
        // With a null factory, every child property stays null and ShowInstrumentDetails keeps its
        // default false, whatever argument was passed.
        if (componentFactory is not null)
        {
            this.Title = componentFactory.CreateLayoutViewModel();
            // Styling is skipped if the factory returns no layout, so the other children are still
            // created.
            if (this.Title is not null)
            {
                this.Title.Title.FontSize = FontSize.H5;
                this.Title.Thumbnail.Content = IconPack.IconTypes.BatteryStatus;
                this.Title.Thumbnail.SetWidth(MaterialAllSizes.Size24);
            }

            this.FullName = componentFactory.CreateFullNameViewModel();
            this.SerialNumber = componentFactory.CreateSerialNumberViewModel();
            this.FirmwareVersion = componentFactory.CreateFirmwareVersionViewModel();
            this.HeadlineFeatures = componentFactory.CreateHeadlineFeaturesViewModel();
            // Set through the property so that later changes raise PropertyChanged; at
            // construction no bindings are listening yet.
            this.ShowInstrumentDetails = showInstrumentDetails;
        }
    }


    public ILayoutViewModel Title { get; }

    public IFullNameViewModel FullName { get; }

    public ISerialNumberViewModel SerialNumber { get; }

    public IFirmwareVersionViewModel FirmwareVersion { get; }

    public IHeadlineFeaturesViewModel HeadlineFeatures { get; }

    public bool ShowInstrumentDetails
    {
        get => this._ShowInstrumentDetails;
        // Prism's SetProperty stores the value and raises PropertyChanged only when it differs
        // from the current one.
        set => this.SetProperty(ref this._ShowInstrumentDetails, value);
    }
}
