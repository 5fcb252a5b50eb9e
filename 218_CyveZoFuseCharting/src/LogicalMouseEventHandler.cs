namespace CyveZo.Fuse.Charting
{
  public delegate void LogicalMouseEventHandler( object sender, LogicalMouseEventArgs e );

  public delegate void LogicalMouseButtonEventHandler( object sender, LogicalMouseButtonEventArgs e );
}
