/*
 * A styled WPF control for the text based wizard, with a Style property for each of its template
 * parts and a TBWViewModel property. When it loads, it finds the template's SearchTextBox, hooks
 * that box's KeyDown, and calls the view model's Loaded. When it unloads, it unhooks KeyDown,
 * calls the view model's Unloaded and listens for the next Loaded. Key presses in the search box
 * go to the view model's SearchKeyDownCommand.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyveZo.Fuse.UI.FittingControls.ViewModels;

namespace CyveZo.Fuse.UI.FittingControls.Controls
{
   /// <summary>
   /// The template is expected to supply a TextBox named SearchTextBox. If it does not, or the
   /// element is not a FrameworkElement, the control still works but search key presses are not
   /// forwarded.
   /// </summary>
   [TemplatePart(Name = SEARCH_TEXTBOX, Type = typeof(TextBox))]
	public class TextBasedWizardControl: Control
   {
      private const string SEARCH_TEXTBOX = "SearchTextBox";

      /// <summary>
      /// Each Style property is registered without metadata, so it reads null until a style is
      /// assigned or bound.
      /// </summary>
      public static readonly DependencyProperty CategoryTextStyleProperty = DependencyProperty.Register("CategoryTextStyle", typeof(Style), typeof(TextBasedWizardControl));
      public static readonly DependencyProperty ProblemTextStyleProperty = DependencyProperty.Register("ProblemTextStyle", typeof(Style), typeof(TextBasedWizardControl));
      public static readonly DependencyProperty SolutionTextStyleProperty = DependencyProperty.Register("SolutionTextStyle", typeof(Style), typeof(TextBasedWizardControl));
      public static readonly DependencyProperty SearchTextBoxStyleProperty = DependencyProperty.Register("SearchTextBoxStyle", typeof(Style), typeof(TextBasedWizardControl));
      public static readonly DependencyProperty CategoryListBoxStyleProperty = DependencyProperty.Register("CategoryListBoxStyle", typeof(Style), typeof(TextBasedWizardControl));
      public static readonly DependencyProperty ProblemListBoxStyleProperty = DependencyProperty.Register("ProblemListBoxStyle", typeof(Style), typeof(TextBasedWizardControl));
      public static readonly DependencyProperty SolutionListBoxStyleProperty = DependencyProperty.Register("SolutionListBoxStyle", typeof(Style), typeof(TextBasedWizardControl));
      public static readonly DependencyProperty SearchButtonStyleProperty = DependencyProperty.Register("SearchButtonStyle", typeof(Style), typeof(TextBasedWizardControl));
      public static readonly DependencyProperty ClearButtonStyleProperty = DependencyProperty.Register("ClearButtonStyle", typeof(Style), typeof(TextBasedWizardControl));
      public static readonly DependencyProperty ApplyRightButtonStyleProperty = DependencyProperty.Register("ApplyRightButtonStyle", typeof(Style), typeof(TextBasedWizardControl));
      public static readonly DependencyProperty ApplyLeftButtonStyleProperty = DependencyProperty.Register("ApplyLeftButtonStyle", typeof(Style), typeof(TextBasedWizardControl));
      public static readonly DependencyProperty ApplyBothButtonStyleProperty = DependencyProperty.Register("ApplyBothButtonStyle", typeof(Style), typeof(TextBasedWizardControl));
      /// <summary>
      /// The view model can stay null. Every use checks it first, so an unbound control loads,
      /// unloads and takes key presses without calling anything.
      /// </summary>
      public static readonly DependencyProperty TBWViewModelProperty = DependencyProperty.Register("TBWViewModel", typeof(TBWViewModel), typeof(TextBasedWizardControl));
      public Style CategoryTextStyle
      {
         get
         {
            return (Style)GetValue(CategoryTextStyleProperty);
         }
         set
         {
            SetValue(CategoryTextStyleProperty, value);
         }
      }

      public Style ProblemTextStyle
      {
         get
         {
            return (Style)GetValue(ProblemTextStyleProperty);
         }
         set
         {
            SetValue(ProblemTextStyleProperty, value);
         }
      }

      public Style SolutionTextStyle
      {
         get
         {
            return (Style)GetValue(SolutionTextStyleProperty);
         }
         set
         {
            SetValue(SolutionTextStyleProperty, value);
         }
      }

      public Style SearchTextBoxStyle
      {
         get
         {
            return (Style)GetValue(SearchTextBoxStyleProperty);
         }
         set
         {
            SetValue(SearchTextBoxStyleProperty, value);
         }
      }

      public Style CategoryListBoxStyle
      {
         get
         {
            return (Style)GetValue(CategoryListBoxStyleProperty);
         }
         set
         {
            SetValue(CategoryListBoxStyleProperty, value);
         }
      }

      public Style ProblemListBoxStyle
      {
         get
         {
            return (Style)GetValue(ProblemListBoxStyleProperty);
         }
         set
         {
            SetValue(ProblemListBoxStyleProperty, value);
         }
      }

      public Style SolutionListBoxStyle
      {
         get
         {
            return (Style)GetValue(SolutionListBoxStyleProperty);
         }
         set
         {
            SetValue(SolutionListBoxStyleProperty, value);
         }
      }

      public Style SearchButtonStyle
      {
         get
         {
            return (Style)GetValue(SearchButtonStyleProperty);
         }
         set
         {
            SetValue(SearchButtonStyleProperty, value);
         }
      }

      public Style ClearButtonStyle
      {
         get
         {
            return (Style)GetValue(ClearButtonStyleProperty);
         }
         set
         {
            SetValue(ClearButtonStyleProperty, value);
         }
      }

      public Style ApplyRightButtonStyle
      {
         get
         {
            return (Style)GetValue(ApplyRightButtonStyleProperty);
         }
         set
         {
            SetValue(ApplyRightButtonStyleProperty, value);
         }
      }

      public Style ApplyLeftButtonStyle
      {
         get
         {
            return (Style)GetValue(ApplyLeftButtonStyleProperty);
         }
         set
         {
            SetValue(ApplyLeftButtonStyleProperty, value);
         }
      }

      public Style ApplyBothButtonStyle
      {
         get
         {
            return (Style)GetValue(ApplyBothButtonStyleProperty);
         }
         set
         {
            SetValue(ApplyBothButtonStyleProperty, value);
         }         
      }
      
      public TBWViewModel TBWViewModel
      {
         get
         {
            return (TBWViewModel)GetValue(TBWViewModelProperty);
         }
         set
         {
            SetValue(TBWViewModelProperty, value);            
         }     
      }

      /// <summary>
      /// Overriding DefaultStyleKey makes WPF look up the default style and template keyed by this
      /// type. Without it the control would use the base Control style and have no template parts.
      /// </summary>
      static TextBasedWizardControl()
      {
         DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBasedWizardControl), new FrameworkPropertyMetadata(typeof(TextBasedWizardControl)));
      }

      /// <summary>
      /// Only Loaded is hooked here. Each load and unload handler removes itself and adds the
      /// other, so the two run in turn.
      /// </summary>
      public TextBasedWizardControl()
      {
         Loaded += new RoutedEventHandler(TextBasedWizardControl_Loaded);
      }

      /// <summary>
      /// Template parts are not looked up here. The search box is found in the Loaded handler, once
      /// the template has been applied.
      /// </summary>
      public override void OnApplyTemplate()
      {         
         base.OnApplyTemplate();
      }

      /// <summary>
      /// Returns null when the template has no child with that name, or when the child is not a
      /// FrameworkElement.
      /// </summary>
      private FrameworkElement LocateFrameworkElement(string name)
      {
         FrameworkElement frameworkElement = null;

         var templateChild = GetTemplateChild(name);

         if (templateChild != null)
         {
            frameworkElement = templateChild as FrameworkElement;
         }

         return frameworkElement;
      }

      /// <summary>
      /// KeyDown is routed through FrameworkElement, so any element found under the name is hooked,
      /// not just a TextBox.
      /// </summary>
      private void SubscribeToTextEvent()
      {
         var searchTextBox = LocateFrameworkElement(SEARCH_TEXTBOX);

         if (searchTextBox != null)
         {
            searchTextBox.KeyDown += SearchTextBox_KeyDown;
         }
      }

      /// <summary>
      /// Looks the box up again by name instead of keeping a reference. Removing a handler that was
      /// never attached does nothing.
      /// </summary>
      private void UnsubscribeToTextEvent()
      {
         var searchTextBox = LocateFrameworkElement(SEARCH_TEXTBOX);

         if (searchTextBox != null)
         {
            searchTextBox.KeyDown -= SearchTextBox_KeyDown;
         }
      }

      /// <summary>
      /// This handler removes itself before the next Loaded can fire, so a second Loaded cannot
      /// attach KeyDown twice. For example, load, unload and reload leaves one KeyDown handler.
      /// </summary>
      private void TextBasedWizardControl_Loaded(object sender, RoutedEventArgs e)
      {
         SubscribeToTextEvent();

         Loaded -= new RoutedEventHandler(TextBasedWizardControl_Loaded);
         Unloaded += new RoutedEventHandler(TextBasedWizardControl_Unloaded);

         if (TBWViewModel != null)
         {
            TBWViewModel.Loaded();
         }
      }

      /// <summary>
      /// Mirrors the Loaded handler and puts Loaded back, so a control that is removed and then
      /// reinserted hooks the search box again and tells the view model again.
      /// </summary>
      private void TextBasedWizardControl_Unloaded(object sender, RoutedEventArgs e)
      {
         UnsubscribeToTextEvent();

         Unloaded -= new RoutedEventHandler(TextBasedWizardControl_Unloaded);
         Loaded += new RoutedEventHandler(TextBasedWizardControl_Loaded);

         if (TBWViewModel != null)
         {
            TBWViewModel.Unloaded();
         }
      }


      /// <summary>
      /// The raw KeyEventArgs is the parameter for both CanExecute and Execute, so the view model
      /// decides key by key whether to act.
      /// </summary>
      void SearchTextBox_KeyDown(object sender, KeyEventArgs e)
      {
         if (TBWViewModel != null && TBWViewModel.SearchKeyDownCommand != null && TBWViewModel.SearchKeyDownCommand.CanExecute(e))
         {
            TBWViewModel.SearchKeyDownCommand.Execute(e);
         }
      }
   }
}
