namespace CyveZo.Algorithm.Dooku3
{
    using MathNet.Numerics.LinearAlgebra;

    /// <summary>
    /// Interface for a response list.
    /// </summary>
    public interface IResponseList
    {
        /// <summary>
        /// Gets the combined response.
        /// </summary>
        /// <value>
        /// The combined response.
        /// </value>
        Vector Response { get; }
    }
}
