namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// A UnaryFunctor takes on argument and returns one result of the specified type.  
    /// </summary>
    /// <typeparam name="TArg"></typeparam>
    /// <typeparam name="TRes"></typeparam>
    /// <param name="x"></param>
    /// <returns></returns>
    public delegate TRes UnaryFunctor<TArg, TRes>(TArg x);
}
