namespace CyveZo.Fuse2.Config;

using XPlatform.Common;

public static class Branding
{
  public static BrandConstant? GetBrandConstant()
  {
    BrandConstant? brandConstant;

    brandConstant = BrandConstant.Obrirex;

    return brandConstant;
  }
}
