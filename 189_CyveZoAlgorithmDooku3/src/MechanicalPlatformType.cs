namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// Defines mechanical platform types.
    /// </summary>
    public enum MechanicalPlatformType
    {
       /// <summary>
       /// The converter parses these names case-sensitively, so renaming a member changes the
       /// strings it accepts.
       /// </summary>
       BehindTheEar =0,
       RemoteMic =1,
       InTheEar=2
    }
}
