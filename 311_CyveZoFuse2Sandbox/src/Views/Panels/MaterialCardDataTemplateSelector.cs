/*
 * Chooses item templates for material cards: grid-line renderer cards get
 * GridLinesRendererTemplate, other cards share one cached card template, and anything else gets
 * the implicit DataTemplate found for its runtime type from the container's resources. A null item
 * yields no template.
 */
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse2.Sandbox.ViewModels.Panels;

namespace CyveZo.Fuse2.Sandbox.Views.Panels
{
  public class MaterialCardDataTemplateSelector : DataTemplateSelector
  {
    public DataTemplate? MaterialCardDataTemplateTemplate { get; set; }
    public DataTemplate? GridLinesRendererTemplate { get; set; }

    public override DataTemplate? SelectTemplate(object? item, DependencyObject? container)
    {
      DataTemplate? template = null;

      if (item != null)
      {
        if (item is MaterialCardViewModel materialCardViewModel)
        {
          if (materialCardViewModel.IsGridLinesRenderer)
          {
            template = GridLinesRendererTemplate;
          }
          else
          {
            // The lookup runs only while the property is null; the first template found is kept
            // and reused for every later card, and a failed lookup is retried on the next card.
            MaterialCardDataTemplateTemplate ??= GetImplicitDataTemplate(item, container);
            template = MaterialCardDataTemplateTemplate != null ? MaterialCardDataTemplateTemplate : null;
          }
        }
        else
        {
          template = GetImplicitDataTemplate(item, container);
        }
      }
      return template;
    }

    private DataTemplate? GetImplicitDataTemplate(object? item, DependencyObject? container)
    {
      DataTemplate? template = null;

      if (item != null && container != null)
      {
        DataTemplateKey key = new DataTemplateKey(item.GetType());
        // The container must be a FrameworkElement, or this cast throws.
        object? containerResource = ((FrameworkElement)container).TryFindResource(key);
        if (containerResource is DataTemplate)
        {
          template = (DataTemplate)containerResource;
        }
        else
        {
          template = null;
        }
      }
      return template;
    }
  }
}
