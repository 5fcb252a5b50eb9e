namespace CyveZo.Fuse.Charting {
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Input;

   /// <summary>
   /// A text box for a level under a chart: it takes digits and a leading minus
   /// sign only, typed or pasted.
   /// </summary>
   public class NumericEdit : TextBox {
      public NumericEdit() {
         PreviewTextInput += OnPreviewTextInput;
         DataObject.AddPastingHandler(this, OnPasting);
      }

      /// <summary>
      /// The text would still be a whole number, or the start of one, with the input in place.
      /// </summary>
      public static bool IsNumericText(string text) {
         for (int i = 0; i < text.Length; i++) {
            if (!char.IsDigit(text[i]) && !(i == 0 && text[i] == '-')) {
               return false;
            }
         }
         return true;
      }

      private string TextWith(string input) {
         return Text.Remove(SelectionStart, SelectionLength).Insert(SelectionStart, input);
      }

      private void OnPreviewTextInput(object sender, TextCompositionEventArgs e) {
         e.Handled = !IsNumericText(TextWith(e.Text));
      }

      private void OnPasting(object sender, DataObjectPastingEventArgs e) {
         string pasted = e.DataObject.GetData(DataFormats.Text) as string;
         if (pasted == null || !IsNumericText(TextWith(pasted))) {
            e.CancelCommand();
         }
      }
   }
}
