namespace CyveZo.Fuse2.FittingFrameWorkAPI;

using CyveZo.XPlatform.Common;
using F3DomainSupport = CyveZo.Fuse3.DomainSupport;

/// <summary>
/// Plain holder with no checks: nothing here keeps OtherSide opposite to CurrentSide or ties each
/// Other* value to OtherSide, so whoever fills it must set both sides together.
/// </summary>
internal class FeatureSet {

    public EarSide CurrentSide { get; set; }

    /// <summary>
    /// The opposite side of the CurrentSide property.
    /// </summary>
    public EarSide OtherSide { get; set; }

    /// <summary>
    /// Current side <see cref="F3DomainSupport.Features.Directionality"/>.
    /// </summary>
    public F3DomainSupport.Feature CurrentSideDirectionality { get; set; }
    ///<summary>
    /// Other side of CurrentSide <see cref="F3DomainSupport.Features.Directionality"/>.
    ///</summary>
    public F3DomainSupport.Feature OtherSideDirectionality { get; set; }

    /// <summary>
    /// Each feature value comes as a current-side and other-side pair so fitting logic can compare
    /// and adjust both ears in one step.
    /// </summary>
    public F3DomainSupport.FeatureValue CurrentSideDnrfv {get;set;}
    public F3DomainSupport.FeatureValue OtherSideDnrfv {get;set;}
    public F3DomainSupport.FeatureValue CurrentSideFFfv {get;set;}
    public F3DomainSupport.FeatureValue OtherSideFFfv {get;set;}
    public F3DomainSupport.FeatureValue CurrentSideUFfv {get;set;} 
    public F3DomainSupport.FeatureValue OtherSideUFfv {get;set;}
}
