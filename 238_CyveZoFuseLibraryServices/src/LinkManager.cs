using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;

namespace CyveZo.Fuse.Library.Services
{
    /// <summary>
    /// The first ref is the value to write and may be replaced; the second is the incoming value.
    /// Returns true on a match, but ConvertHelper ignores the result.
    /// </summary>
    public delegate Boolean LinkConverter(ref object leftData, ref object rightData, object parameter);

	/// <summary>
	/// The first constructor describes one side to register: binding path, source and start value.
	/// The second is used inside a DataPair: Data holds the last seen value, Obj is written to, and
	/// DependencyProp names the CLR property to set.
	/// </summary>
	public class BindingData
	{
        public BindingData(DependencyObject obj, DependencyProperty prop, string propname, object src, object val)
        {
            DependencyObj = obj;
            DependencyProp = prop;
            Name = propname;
            Source = src;
            Value = val;
        }

        public BindingData(Object data, Object obj, DependencyProperty dependencyProp)
        {
            Data = data;
            Obj = obj;
            DependencyProp = dependencyProp;
        }


        public DependencyObject DependencyObj
        {
            get;
            private set;
        }

        public DependencyProperty DependencyProp
        {
            get;
            set;
        }

        public string Name
        {
            get;
            private set;
        }
        
        public Object Source
        {
            get;
            private set;
        }

        public Object Value
        {
            get;
            private set;
        }

        public Object Data { get; set; }

        public Object Obj { get; set; }

        public LinkConverter LnkConverter;
	}

    /// <summary>
    /// Initialized stays false until LinkObjects has attached the binding; while false, Convert
    /// only records values.
    /// </summary>
    public class DataPair
    {
        public BindingData LeftBindingObject { get; set; }

        public BindingData RightBindingObject { get; set; }

        public Boolean Initialized { get; set; } 


        public DataPair(BindingData lObject, BindingData rObject)
        {
            this.Initialized = false;
            LeftBindingObject = lObject;
            RightBindingObject = rObject;

        }
    }
	/// <summary>
	/// values[0] is the left source and values[1] the right. The side whose value differs from its
	/// recorded Data is pushed to the other side, and the result goes into the hidden Item's
	/// SelectedValue.
	/// </summary>
	public class LinkerMultiConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			object value = values[0];
			if (parameter != null)
			{
                DataPair dataObject = parameter as DataPair;
                
                //SetValue in the Binding Class is used to populate the Array
                //only if the initialized flag is false.. if SetValue for the 
                //Binding class with the Control Type is not initialized,
                //then any change in the Value for the control will not create
                //Any issue with Binding using the value returned from the converter
                if (!dataObject.Initialized)
                {
                    if (values.Length >= 1)
                    {
                        dataObject.LeftBindingObject.Data = values[0];
                    }

                    if (values.Length >= 2)
                    {
                        dataObject.RightBindingObject.Data = values[1];
                    }
                }
                else
                {
                    // Left is checked first, so when both sides changed since the last call, the
                    // left change wins and is pushed right.
                    if (!Equals(dataObject.LeftBindingObject.Data, values[0]))
                    {
                        // Starts as the current right value, so if the converter finds no match,
                        // the right side is rewritten with its own value.
                        value = values[1];
                        ConvertHelper(dataObject.LeftBindingObject, dataObject.RightBindingObject, values[0], ref value, parameter);
                    }
                    else if (!Equals(dataObject.RightBindingObject.Data, values[1]))
                    {
                        value = values[0];
                        ConvertHelper(dataObject.RightBindingObject, dataObject.LeftBindingObject, values[1], ref value, parameter);
                    }
                }
			}


			return value;

		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			// Writes to the sides go through ConvertHelper by reflection, not through this method.
			throw new Exception("The method or operation is not implemented.");
		}

        /// <summary>
        /// Records the new source value, maps it through the source side's converter if there is
        /// one, then sets the named CLR property on dest.Obj.
        /// </summary>
        public static void ConvertHelper(BindingData source, BindingData dest, object sourceData, ref object destData, object parameter)
        {
            source.Data = sourceData;
            // If dest.Obj has no public property with that name, nothing is written and dest.Data
            // keeps its old value.
            var prop = dest.Obj.GetType().GetProperty(dest.DependencyProp.Name);

            if(prop != null)
            {
                
                if (source.LnkConverter != null)
                {
                    // The destination goes first and the source second, matching the LinkConverter
                    // contract.
                    source.LnkConverter(ref destData, ref sourceData, parameter);
                }
                else
                {
                    destData = sourceData;
                }

                // Recorded before the write, so if the write makes Convert run again, both sides
                // already match their recorded values and nothing is pushed back.
                dest.Data = destData;
                prop.SetValue(dest.Obj, destData, null);
            }
        }
	}

	/// <summary>
	/// Holds the left and right binding descriptions and creates one hidden Item per pair carrying
	/// a MultiBinding. Unlinking clears them.
	/// </summary>
	public class LinkManager
	{

		public Items ItemsForLeftProduct = new Items();
		public Items ItemsForRightProduct = new Items();

		public List<BindingData> leftBindings = new List<BindingData>();
		public List<BindingData> rightBindings = new List<BindingData>();

        private List<MultiBinding> multiBindings = new List<MultiBinding>();


		private Items items = new Items();

		public LinkManager()
		{

		}

		/// <summary>
		/// Used when the left side changed. Only when both Items share an Id, and the right Item
		/// has a value with the incoming value's Name, is the first argument replaced, with that
		/// value of the right Item. Otherwise it is left as is.
		/// </summary>
		private Boolean ConvertRightToLeft(ref object rightData, ref object leftData, object parameter)
		{
			Boolean retVal = false;

			ItemValue leftVal = leftData as ItemValue;
			DataPair data = parameter as DataPair;
            Item rightItem = data.RightBindingObject.Obj as Item;
            Item leftItem = data.LeftBindingObject.Obj as Item;

            if (leftVal != null && rightItem.Id == leftItem.Id)
            {
                foreach (ItemValue val in rightItem.Values)
                {
                    if (val.Name == leftVal.Name)
                    {
                        rightData = val;
                        retVal = true;
                        break;
                    }
                }
            }

			return retVal;
		}

		/// <summary>
		/// Used when the right side changed. There is no Id check here, only a Name match against
		/// the left Item's values.
		/// </summary>
		private Boolean ConvertLeftToRight(ref object leftData, ref object rightData, object parameter)
		{
			Boolean retVal = false;

			ItemValue rightVal = rightData as ItemValue;
            Item leftItem = ((DataPair)parameter).LeftBindingObject.Obj  as Item;

            foreach (ItemValue val in leftItem.Values)
            {
                if (rightVal != null && val.Name == rightVal.Name)
                {
                    leftData = val;
                    retVal = true;
                    break;
                }
			}
			
			return retVal;
		}

		//This is the call to initialize or break the data binding from right to left and
		//left to right as need. Data is added to the collection for left and right bindings
		//and then iterated two loops through the collection.
		//IsLinked is a Boolean used to determine whether the binding process should occur
		//or whether the items in the collections should be cleared out.
		public void LinkObjects(Boolean IsLinked)
		{

			// Linking again without unlinking adds another set of hidden Items and MultiBindings
			// for the same pairs.
			if (IsLinked)
			{
                //Remove the extra data in the right or the left bindings when
                //the linking is performed. When the auto save functionality is there,
                //then there will be certain common product categories which will be there
                //in the left or right bindings and if not cleared appropriately will try
                //to create a match on the items having the same ID. Same IDs leads to
                //the selection getting changed.

                for (int i = 0; i < leftBindings.Count; i++)
                {
                    var Collection1 = rightBindings;
                    var Collection2 = rightBindings;
                    
                    // Only the longer list is pruned, and the right one when counts are equal.
                    // Each pass chooses again, so over several passes both lists can be trimmed.
                    // Example: left Ids A,B,C and right Ids B,C; the first pass drops A from the
                    // left, then the later passes remove nothing.
                    if(leftBindings.Count > rightBindings.Count)
                    {
                      Collection1 = leftBindings;
                      Collection2 = rightBindings;
                    }
                    else
                    {
                        Collection1 = rightBindings;
                        Collection2 = leftBindings;
                    }
                    
                    // Copied to an array because entries are removed from Collection1 inside this
                    // loop.
                    foreach (BindingData itemToBind in Collection1.ToArray())
                    {
                        Boolean bFound = false;
                        // Every Source must be an Item with a non-null Id, or this throws.
                        Item item1 = (Item)itemToBind.Source;

                        foreach (BindingData itemToCheck in Collection2)
                        {
                            Item item2 = (Item)itemToCheck.Source;

                            if (item1.Id.Equals(item2.Id))
                            {
                                bFound = true;
                                break;
                            }
                        }

                        if (!bFound)
                        {
                            Collection1.Remove(itemToBind);
                        }
                    }
                }

				// Pairs are matched by index, not by Id, so both lists must be in the same order
				// after pruning.
				for (int i = 0; i < leftBindings.Count && i < rightBindings.Count; i++)
				{
					BindingData leftBinding = leftBindings[i];
					BindingData rightBinding = rightBindings[i];

                    MultiBinding m = new MultiBinding();
					m.Converter = new LinkerMultiConverter();

                    // The hidden Item is only a binding target. It is kept in items so it can be
                    // unbound by index later.
                    Item item = new Item();
                    items.Add(item);

                    // Each inner binding watches the Name path on its Source; a change there runs
                    // Convert again.
                    Binding lBinding = new Binding(leftBinding.Name);
                    lBinding.Source = leftBinding.Source;
                    lBinding.Mode = BindingMode.TwoWay;
					
					m.Bindings.Add(lBinding);
				
                    
					Binding rBinding = new Binding(rightBinding.Name);
                    rBinding.Source = rightBinding.Source;
                    rBinding.Mode = BindingMode.TwoWay;


					m.Bindings.Add(rBinding);

					// Data starts as the registered Value; the first Convert replaces it with the
					// actual source values.
					BindingData leftData = new BindingData(leftBinding.Value, leftBinding.DependencyObj, leftBinding.DependencyProp);

                    //Assignment of the Update Convertor to the Left BindData if the Type of Class being associated with Data is item
                    if(leftBinding.Source.GetType().Name == "Item")
                    {
                        leftData.LnkConverter = ConvertRightToLeft;
                    }

                    
                    BindingData rightData = new BindingData(rightBinding.Value, rightBinding.DependencyObj, rightBinding.DependencyProp);

                    //Assignment of the Update Convertor to the Right BindData if the Type of Class being associated with Data is item
                    if (rightBinding.Source.GetType().Name == "Item")
                    {
                        rightData.LnkConverter = ConvertLeftToRight;
                    }

					DataPair data = new DataPair(leftData, rightData);
					m.ConverterParameter = data;

					BindingOperations.SetBinding(item, Item.SelectedValueProperty, m);
					
					multiBindings.Add(m);

					// Set only after SetBinding, so the first evaluation records both current
					// values instead of copying one side over the other.
					data.Initialized = true;

				}
			}
			else
			{

				for (int i = 0; i < multiBindings.Count; i++)
				{
					// items and multiBindings receive one entry per pair in the same loop, so
					// index i refers to the same pair in both.
					BindingOperations.ClearBinding(items[i], Item.SelectedValueProperty);
				}

				// leftBindings and rightBindings are kept, so linking again rebuilds from the same
				// already-pruned lists.
				multiBindings.Clear();

				items.Clear();
			}
		}
	}
}
