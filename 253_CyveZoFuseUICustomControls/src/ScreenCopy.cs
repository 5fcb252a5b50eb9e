/*
 * Copies the current values of matching controls from one ear side's screen to the other. CanCopy
 * allows this only when both ears have an active product with the same ProductID, and
 * CopySideScreen can be told to skip that check. CopySideScreen pairs source and destination
 * controls by dictionary key and passes each pair to CopySideUIElement. That method copies check
 * state, slider value or selected index according to the control type, and otherwise recurses
 * through both visual trees child by child. An exception in the loop ends the copy and is passed
 * to ExceptionHandler as negligible.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.UI.CustomControls
{
    public static class ScreenCopy
    {
        public static bool CanCopy
        {
            get
            {
                // Short-circuit evaluation means the ProductStore lookups run only after both
                // sides are known to have an active product; the session is queried again for each
                // term.
                return (Session.Instance.GetActiveProduct(EarSide.RIGHT_EAR) != null &&
                        Session.Instance.GetActiveProduct(EarSide.LEFT_EAR) != null &&
                        Session.Instance.GetActiveProduct(EarSide.RIGHT_EAR).ProductStore.ProductID ==
                        Session.Instance.GetActiveProduct(EarSide.LEFT_EAR).ProductStore.ProductID);
            }
        }

        /// <summary>
        /// Copies the values of the matching controls from one side's screen to the other side's screen
        /// </summary>
        public static bool CopySideScreen(Dictionary<string, UIElement> lsUIElementsRight, Dictionary<string, UIElement> lsUIElementsLeft, CopyDirection direction, bool bAlwaysCopy)
        {
            // bAlwaysCopy overrides the product match. A false result from here is the only sign
            // to the caller that nothing was copied.
            if (!CanCopy && !bAlwaysCopy)
                return false;
            
            try
            {
                // RightToLeft reads from the right dictionary and writes to the left one; any
                // other direction value does the reverse.
                Dictionary<string, UIElement> sourceList = direction == CopyDirection.RightToLeft ? lsUIElementsRight : lsUIElementsLeft;
                Dictionary<string, UIElement> destList = direction == CopyDirection.RightToLeft ? lsUIElementsLeft : lsUIElementsRight;

                //Loop through all the copyable elements of the source dictionary
                foreach (KeyValuePair<string, UIElement> kvp in sourceList)
                {
                    UIElement sourceElement = kvp.Value;

                    //Ok, look for the corresponding UIElement in the destList
                    var searchRes = destList.Where(e => e.Key == kvp.Key);

                    // Dictionary keys are unique, so the search finds zero or one entry; a key
                    // present on only one side is skipped without error.
                    if (searchRes != null && searchRes.Count() == 1)
                    {
                        KeyValuePair<string, UIElement> foundValue = searchRes.First();
                        //Ok, we found it, set the destination to have the same value of the element found in the 'source'
                        UIElement destinationElement = foundValue.Value;

                        //Copy value
                        CopySideUIElement(sourceElement, destinationElement);
                    }
                }

            }
            catch (Exception ee)
            {
                // Controls copied before the failure keep their new values; the rest of the loop
                // is abandoned.
                ExceptionHandler.HandleException(new DFuseException("Copy side screen control error: " + ee.Message, ExceptionSeverity.Negligible, 0, ee));
            }

            // This is also reached after a caught exception has been reported, so true means a
            // copy was attempted, not that every control was copied.
            return true;
        }


        /// <summary>
        /// Copy The UIElements, different behavior according to the type
        /// </summary>
        /// <param name="SourceEle"></param>
        /// <param name="DestEle"></param>
        private static void CopySideUIElement(UIElement SourceEle, UIElement DestEle)
        {
            //CheckBox
            if (SourceEle.GetType() == typeof(CheckBox))
            {
                // CheckBox, ComboBox and ListView are matched by exact type, so their subclasses
                // fall through to the recursive branch. DiscreteSlider is matched with is, so its
                // subclasses are copied directly. A destination of another type is left unchanged.
                CheckBox SrcCheck = (CheckBox)SourceEle;
                //Ok, we found it, set the destination to have the same value of the element found in the 'source'
                if (DestEle.GetType() == typeof(CheckBox))
                {
                    CheckBox DestCheck = (CheckBox)DestEle;
                    if (DestCheck.IsEnabled)
                    {
                        DestCheck.IsChecked = SrcCheck.IsChecked.Value;
                    }
                }
            }
            else if (SourceEle is DiscreteSlider)
            {
                //Discrete slider
                DiscreteSlider SrcSlider = (DiscreteSlider)SourceEle;
                if (DestEle is DiscreteSlider)
                {
                    DiscreteSlider DestSlider = (DiscreteSlider)DestEle;
                    DestSlider.Value = SrcSlider.Value;
                }
            }
            else if (SourceEle.GetType() == typeof(ComboBox))
            {
                //Combobox
                ComboBox SrcCombobox = (ComboBox)SourceEle;
                if (DestEle.GetType() == typeof(ComboBox))
                {
                    ComboBox DestCombobox = (ComboBox)DestEle;
                    if (DestCombobox.IsEnabled)
                    {
                        // The index is copied, not the item, so both combo boxes need their items
                        // in the same order to show the same choice.
                        DestCombobox.SelectedIndex = SrcCombobox.SelectedIndex;
                    }
                }
            }
            else if (SourceEle.GetType() == typeof(ListView))
            {
                //ListView
                ListView SrcListView = (ListView)SourceEle;
                if (DestEle.GetType() == typeof(ListView))
                {
                    ListView DestListView = (ListView)DestEle;
                    if (DestListView.IsEnabled)
                    {
                        DestListView.SelectedIndex = SrcListView.SelectedIndex;
                    }
                }
            }
            else if (SourceEle.GetType() != typeof(Button) && SourceEle.GetType() != typeof(TextBlock))
            {
                // Buttons and TextBlocks are skipped together with their children. Other elements
                // are walked in step, pairing the i-th source child with the i-th destination
                // child, so both sides need the same tree shape. A destination with fewer children
                // makes GetChild throw, which ends the copy in CopySideScreen's catch.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(SourceEle); i++)
                {
                    UIElement SourceEleSubChild = (UIElement)VisualTreeHelper.GetChild(SourceEle, i);
                    UIElement DestEleSubChild = (UIElement)VisualTreeHelper.GetChild(DestEle, i);
                    CopySideUIElement(SourceEleSubChild, DestEleSubChild);//recursive
                }
            }
        }
    }
}
