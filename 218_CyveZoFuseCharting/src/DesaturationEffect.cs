namespace CyveZo.Fuse.Charting {
   using System.Windows;
   using System.Windows.Media.Effects;

   /// <summary>
   /// The effect a series is drawn through, desaturated by Factor (1 full colour, 0 grey). No pixel
   /// shader is set, so the series is drawn as is.
   /// </summary>
   public class DesaturationEffect : ShaderEffect {
      public static readonly DependencyProperty FactorProperty =
         DependencyProperty.Register("Factor", typeof(double), typeof(DesaturationEffect), new UIPropertyMetadata(1.0d, PixelShaderConstantCallback(0)));

      public double Factor {
         get { return (double)GetValue(FactorProperty); }
         set { SetValue(FactorProperty, value); }
      }
   }
}
