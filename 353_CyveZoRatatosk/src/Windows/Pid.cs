namespace CyveZo.Ratatosk.Windows
{
    /// <summary>
    /// USB product ids of the programmers.
    /// </summary>
    public static class Pid
    {
        public const int Airlink = 3;
    }
}
