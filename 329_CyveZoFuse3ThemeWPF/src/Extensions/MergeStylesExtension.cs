/*
 * A XAML markup extension that builds a new Style by merging BasedOn first and Style second, so
 * the second style's entries come after the first's. Merging follows each style's BasedOn chain,
 * copying setters, triggers and resources into the fresh Style. IsOverwrite decides whether a
 * later setter for the same property replaces the earlier one in place or is appended after it.
 */
using System;
using System.Windows;
using System.Windows.Markup;

namespace CyveZo.Fuse3.Theme.WPF.Extensions
{
    [MarkupExtensionReturnType(typeof(Style))]
    public class MergeStylesExtension
        : MarkupExtension
    {
        /// <summary>
        /// ConstructorArgument maps these properties to the three-argument constructor for XAML
        /// serialization.
        /// </summary>
        [ConstructorArgument("basedOn")]
        public Style BasedOn
        {
            get;
            set;
        }

        [ConstructorArgument("style")]
        public Style Style
        {
            get;
            set;
        }

        [ConstructorArgument("isOverwrite")]
        public bool IsOverwrite
        {
            get;
            set;
        }

        public MergeStylesExtension()
        {
        }

        public MergeStylesExtension(Style basedOn, Style style, bool isOverwrite)
            : this()
        {
            BasedOn = basedOn;
            Style = style;
            IsOverwrite = isOverwrite;
        }

        private void MergeStyles(Style style1, Style style2)
        {
            if (style1 != null && style2 != null)
            {
                // The target type moves to the more derived type: merging a Control style and then
                // a Button style leaves Button. Otherwise it stays as it is.
                if (style1.TargetType.IsAssignableFrom(style2.TargetType))
                {
                    style1.TargetType = style2.TargetType;
                }
                // The base chain is merged first, so style2's own setters come later and, with
                // IsOverwrite, replace the inherited ones.
                if (style2.BasedOn != null)
                {
                    MergeStyles(style1, style2.BasedOn);
                }
                foreach (SetterBase setter2 in style2.Setters)
                {
                    bool @override = false;
                    if (IsOverwrite)
                    {
                        if (setter2 is Setter setter)
                        {
                            // Replacement keeps slot j, so setter order is kept, and only the
                            // first Setter found for the property is replaced. Entries that are
                            // not Setter objects, or any entry when IsOverwrite is false, are
                            // appended.
                            for (int j = 0; j < style1.Setters.Count; j++)
                            {
                                if (style1.Setters[j] is Setter setter4 && setter4.Property == setter.Property)
                                {
                                    style1.Setters.RemoveAt(j);
                                    style1.Setters.Insert(j, setter2);
                                    @override = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (!@override)
                    {
                        style1.Setters.Add(setter2);
                    }
                }
                foreach (TriggerBase trigger in style2.Triggers)
                {
                    style1.Triggers.Add(trigger);
                }
                // A key present in both styles ends up with style2's value.
                foreach (object key in style2.Resources.Keys)
                {
                    style1.Resources[key] = style2.Resources[key];
                }
            }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            Style result = null;
            // If either style is missing, the extension yields null.
            if (BasedOn != null && Style != null)
            {
                result = new Style();
                MergeStyles(result, BasedOn);
                MergeStyles(result, Style);
            }
            return result;
        }
    }
}
