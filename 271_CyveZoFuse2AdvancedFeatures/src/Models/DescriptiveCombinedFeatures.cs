/*
 * An empty bindable model with no members of its own, built on Prism's BindableBase.
 */
using Prism.Mvvm;

namespace CyveZo.Fuse2.AdvancedFeatures.Models;
public class DescriptiveCombinedFeatures : BindableBase
{ }
