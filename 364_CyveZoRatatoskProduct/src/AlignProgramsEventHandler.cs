namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Defines the method that will handle align programs issues
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    /// <returns></returns>
    public delegate bool AlignProgramsEventHandler(object sender, AlignProgramsEventArgs e);
}
