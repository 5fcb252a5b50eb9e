namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Trinary functor defines a typed functor that takes three arguments and returns one result of the specified type.
    /// </summary>
    /// <typeparam name="TArg0"></typeparam>
    /// <typeparam name="TArg1"></typeparam>
    /// <typeparam name="TArg2"></typeparam>
    /// <typeparam name="TRes"></typeparam>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="z"></param>
    /// <returns></returns>
    public delegate TRes TrinaryFunctor<TArg0, TArg1, TArg2, TRes>(TArg0 x, TArg1 y, TArg2 z);
}
