/*
 * Creates instrument header view models and passes each one the component factory given at
 * construction. The parameterless constructor chains with null, so headers it creates get no child
 * view models.
 */
namespace CyveZo.Fuse3.Pattern
{
    using CyveZo.Fuse3.Component.Interfaces;
    using CyveZo.Fuse3.Pattern.Interfaces;

    public class PatternFactory : IPatternFactory
    {
        private readonly IComponentFactory _ComponentFactory;

        public PatternFactory() : this(null) { }

        public PatternFactory(IComponentFactory componentFactory) => this._ComponentFactory = componentFactory;

        public IInstrumentHeaderViewModel CreateInstrumentHeaderViewModel() => new InstrumentHeaderViewModel(this._ComponentFactory);
    }
}
