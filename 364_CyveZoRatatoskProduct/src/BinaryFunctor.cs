namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Binary functor defines a typed functor that takes two arguments and returns one result of the specified type.
    /// </summary>
    /// <typeparam name="TArg0"></typeparam>
    /// <typeparam name="TArg1"></typeparam>
    /// <typeparam name="TRes"></typeparam>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    public delegate TRes BinaryFunctor<TArg0, TArg1, TRes>(TArg0 x, TArg1 y);
}
