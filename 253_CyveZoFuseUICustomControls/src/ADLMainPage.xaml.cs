using CyveZo.Fuse.ADL;
using CyveZo.Fuse.ADLDataManager;
using CyveZo.Fuse.ADLEVFTCommon;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.UI.CustomControls
{
  /// <summary>
  /// Interaction logic for ADLPage.xaml
  /// </summary>
  public partial class ADLMainPage : Page, INotifyPropertyChanged
  {
    #region PreferenceBools

    /// <summary>
    /// The preference for showing the ADL data dialog after read HI
    /// </summary>
    public PreferenceBool ShowADLAfterRead { get; set; }

    /// <summary>
    /// The preference for showing the ADL observation
    /// </summary>
    public PreferenceBool ShowADLObservations { get; set; }

    #endregion

    private List<ChartBaseContainer> _ChartContainers = new List<ChartBaseContainer>();
    private List<UIElement> _ThumbList = new List<UIElement>();

		private List<WinADLObservation> _lsObservations = new List<WinADLObservation>();
		public Window ParentWindow { get; set; }

    private ADLPopupWindow _PopupWindow;
    private IStringServiceManager _StringService;


    public bool IsDoubleChartVisible
    {
      get
      {
        return _IsDoubleChartVisible;
      }
      private set
      {
        _IsDoubleChartVisible = value;
        NotifyPropertyChanged("IsDoubleChartVisible");
      }
    }
    private bool _IsDoubleChartVisible = true;

    public bool IsSingleChartVisible
    {
      get
      {
        return _IsSingleChartVisible;
      }
      private set
      {
        _IsSingleChartVisible = value;
        NotifyPropertyChanged("IsSingleChartVisible");
      }
    }
    private bool _IsSingleChartVisible = false;


    private int _UseTimePerProgramPieChartIndex;
    private readonly ISession _Session;
    private readonly IConfigMan _ConfigMan;
    private ADLPageViewModel _AdlPageViewModel;


    /// <summary>
    /// These are string IDs resolved through the string service, not display text.
    /// </summary>
    private class LocalStrings
		{
			public const string DataLogging = "2870";
			public const string Graph = "2871";
			public const string Observations = "2872";
			public const string PrefOpenWinAfterReadHI = "2873";
			public const string LeftSide = "2810";
			public const string RightSide = "2811";
			public const string Close = "2874";
			public const string Start = "2890";
			public const string Reset = "2891";
			public const string Off = "2892";
			public const string BothSide = "2895";

			public const string DataAtAGlance = "3989";
			public const string VolAdjData = "3990";
			public const string ProgramsAndEnvironments = "3991";
			public const string VolOverTime = "3992";
			public const string VolPerProgram = "3993";
			public const string VolPerEnv = "3994";
      public const string BassE2E = "6465";

      public const string Binuaral = "5820";
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="session">Session.Instance</param>
    /// <param name="configMan">ConfigMan.Instance</param>
    public ADLMainPage(ISession session, IConfigMan configMan)
		{
			ParentWindow = null;

      if (session != null)
			{
        _Session = session;
        _ConfigMan = configMan;
        _StringService = _ConfigMan.StrServiceManager;



        // The products are captured once here. The binaural reset checkbox works on these cached
        // products, while the other handlers query the session each time.
        _RightProduct = _Session.GetActiveProduct(EarSide.RIGHT_EAR);
        _LeftProduct = _Session.GetActiveProduct(EarSide.LEFT_EAR);
      }

	
			// The constants of LocalStrings are registered under the "ADLPage" key.
			UIStringHelper.Instance.AddStrings("ADLPage", typeof(LocalStrings));
      _AdlPageViewModel = new ADLPageViewModel(_Session, _ConfigMan);


      this.InitializeComponent();
			// Bindings such as IsDoubleChartVisible and IsSingleChartVisible resolve against the
			// page itself.
			this.DataContext = this;
      this.Loaded += new RoutedEventHandler(ADLMainPage_Loaded);


		}

		/// <summary>
		/// Initialize all fields and build the charts. Will be triggered on every 'NavigateTo' right before the page is being loaded.
		/// </summary>
		private void ADLMainPage_Loaded(object sender, RoutedEventArgs e)
		{
			// Loaded runs on every navigation to this page. Everything built below is cleared
			// first so charts and thumbs are not added twice.
			RightChart.Children.Clear();
			LeftChart.Children.Clear();
			Chart.Children.Clear();
		    Thumbs.ListItems = null;
		    _ThumbList.Clear();
		    _ChartContainers.Clear();

		    RightChartData.DataContext = null;
		    LeftChartData.DataContext = null;

      ShowADLAfterRead = _Session.FindPreference("ShowADLAfterRead") as PreferenceBool;
      ShowADLObservations = _Session.FindPreference("ShowADLObservations") as PreferenceBool;

			// Each control binds Value two-way, so its DataContext must be the preference object.
			// A missing preference leaves it null.
			ObservationExpander.DataContext = ShowADLObservations;
			ShowADLAfterReadHICtrl.DataContext = ShowADLAfterRead;


      //force open
      if (ShowADLObservations != null)
      {
        // Writing the class default as well as the value means Close saves true for this
        // preference.
        ShowADLObservations.DefaultValues[SourcePreference.User] = ShowADLObservations.Value = true;
      }


			// Find the ParentWindow (required when the page is being opened for asynchronous read HI)
			if (ParentWindow == null)
			{
				// This runs in Loaded, when the page is already part of a visual tree.
				ParentWindow = GetWindow(this);
			}


	
      GetADLObservations();

			// Hide the charts of a side without an active product
			if (_Session.GetActiveProduct( EarSide.LEFT_EAR ) == null)
			{
				((UIElement)LeftSide.Content).Visibility = System.Windows.Visibility.Hidden;
			}

			if (_Session.GetActiveProduct( EarSide.RIGHT_EAR ) == null)
			{
				((UIElement)RightSide.Content).Visibility = System.Windows.Visibility.Hidden;
			}

			// Link Data logging states to the UI
      ADLLoggingStateLeft.ItemsSource = ADLLoggingStateRight.ItemsSource = LoadADLStates();

			// Add change event listener when user change the slider of the Thumb list
			Thumbs.SelectionChanged += new EvenlySpacedList.SelectionChangedEventHandler(Thumbs_SelectionChanged);
      // The literal "3990" is the same ID as LocalStrings.VolAdjData. That one title is shared by
      // the three volume charts below.
      var statusLeft = _StringService.GetString("3990");
      // Build charts
      CreateCharts("ADLUseTimePerPreset", ADLChartType.Pie, new ChartDualContainer(), _StringService.GetString("3989"), _StringService.GetString("3991"));
      CreateCharts("ADLHistogramOnMeanVolumeControlLevelPreset1", ADLChartType.LineGraph, new ChartDualContainer(), statusLeft, _StringService.GetString("3992"));
      CreateCharts("ADLMeanVolumeControlLevelPerPreset", ADLChartType.Bar, new ChartDualContainer(), statusLeft, _StringService.GetString("3993"));
      CreateCharts("ADLMeanVolumeControlLevelPerEnvironmentPreset1", ADLChartType.Bar, new ChartDualContainer(), statusLeft, _StringService.GetString("3994"));

      // Thumbs and containers from the view model are appended after the dual charts. Any E2E
      // thumb therefore ends up last in the slider.
      CreateCharts();

      // Set the initial bar charts
      Thumbs.ListItems = _ThumbList;
	    SetDefaultSelection();
	  }

		/// <summary>
		/// Event handler for the "Close" button being clicked. Saves the preferences and closes the parent window.
		/// </summary>
		private void BtnCloseClicked(object sender, RoutedEventArgs e)
		{
			// save
			ShowADLAfterRead.DefaultValues[SourcePreference.User] = ShowADLAfterRead.Value;
      ShowADLObservations.DefaultValues[SourcePreference.User] = ShowADLObservations.Value;
			ConfigMan.Instance.SavePreferences(SourcePreference.User);

			ParentWindow.Close();
		}

		/// <summary>
		/// Event handler for clicking an observation, which shows the chart of that observation
		/// </summary>
		private void ObservationClick(object sender, RoutedEventArgs e)
		{
			FrameworkElement element = (sender as FrameworkElement);

			var ado = element.DataContext as WinADLObservation;

			ShowObservationChart(ado);
		}

		/// <summary>
		/// Event handler for mouse entering graphic elements, when a relevant, context sensitive tooltip will be shown.
		/// Uses the ADLDataPoints Description field as input for the ToolTip.
		/// </summary>
		private void barChart_DataPointMouseEnter(object sender, MouseEventArgs e)
		{
			FrameworkElement element = (sender as FrameworkElement);

			// The tooltip is set once, on the first hover. A null or empty description leaves it
			// unset, so it is checked again on the next hover.
			if (element.ToolTip == null)
			{
				ADLDataPoint adlp = element.Tag as ADLDataPoint;
				if (adlp.Description != null && adlp.Description.Length > 0)
				{
					element.ToolTip = adlp.Description;
				}
			}

		}

		/// <summary>
		/// Event handler for the Data logging radiobuttons
		/// </summary>
		private void OnRadioStateClicked(object sender, RoutedEventArgs e)
		{
      RadioButton rb = sender as RadioButton;
      if (rb != null)
      {
        WinADLLoggingState adlstate = rb.DataContext as WinADLLoggingState;
        if (adlstate != null)
        {
          string side = rb.Tag.ToString();
          // The Tag comes from the parent ItemsControl ("Right" or "Left"). Any other value maps
          // to None and the click is ignored.
          EarSide esSide = (side== "Right") ? EarSide.RIGHT_EAR : (side== "Left") ? EarSide.LEFT_EAR : EarSide.NO_EARS;
          if (esSide != EarSide.NO_EARS)
          {
            ActiveProduct ap = _Session.GetActiveProduct(esSide);
            if (ap != null)
            {
              Domain.ADL adl = ap.ADL;
              // The state is written and logged only when it differs, so clicking the current
              // state does nothing.
              if ((adl != null) && (adl.LoggingState != adlstate.ADLState))
              {
                adl.LoggingState = adlstate.ADLState;
                Logger.LogData("ADL Log state changed to: " + adl.LoggingState.ToString());
              }
            }
          }
        }

      }
		}

		/// <summary>
		/// Event handler for the binaural Data logging reset checkbox
		/// </summary>
		private void OnResetChecked(object sender, RoutedEventArgs e)
		{
			CheckBox cb = sender as CheckBox;
			// A null IsChecked takes the else branch and clears the flag on both products.
			if (cb.IsChecked == true)
			{
				SetADLDataState(_RightProduct, true);
				SetADLDataState(_LeftProduct, true);
			}
			else
			{
				SetADLDataState(_RightProduct, false);
				SetADLDataState(_LeftProduct, false);
			}
		}

    ActiveProduct _RightProduct;
    ActiveProduct _LeftProduct;

		private void SetADLDataState(ActiveProduct ap, bool resetBinaural)
		{

			if (ap != null)
			{
				Domain.ADL adl = ap.ADL;
				if (adl != null)
				{
					adl.ClearBASSADLLoggingData = resetBinaural;
				}
			}
		}

		private void HandleCleare2erbuttonclick()
		{

			ActiveProduct ap = _Session.GetActiveProduct(EarSide.BOTH_EARS);
			if (ap != null)
			{
				Domain.ADL adl = ap.ADL;
				if (adl != null)
				{
          adl.ClearBASSADLLoggingData = true;
				}
			}
		}

		/// <summary>
		/// Event handler for the slider, which shows the charts belonging to the selected thumb and hides the others.
		/// </summary>
		private void Thumbs_SelectionChanged(UIElement selectedItem, UIElement previousSelectedItem)
		{
			if (selectedItem != null)
			{
				// The selected thumb is dimmed and the previous one restored, which marks the
				// current choice in the slider.
				selectedItem.Opacity = 0.25;
			}

			if (previousSelectedItem != null)
			{
				previousSelectedItem.Opacity = 1.0;
			}

			// Every container is visited so that all non-selected charts collapse. The visibility
			// flags change only for the container whose thumb matches.
			foreach (var chartContainer in _ChartContainers)
			{
				if (chartContainer is ChartDualContainer)
				{
					SetDualChart(selectedItem, chartContainer);
				}
				else if (chartContainer is ChartSingleContainer)
				{
					SetSingleChart(selectedItem, chartContainer);
				}
			}
		}

		/// <summary>
		/// Sets a single chart and its data context
		/// </summary>
		private void SetSingleChart(UIElement selectedItem, ChartBaseContainer chartContainer)
		{
			var chart = chartContainer as ChartSingleContainer;

			// Containers are matched by their thumb reference, not by position in the list.
			if (chart.Thumb == selectedItem)
			{
				// Make it visible
				IsDoubleChartVisible = false;
				IsSingleChartVisible = true;

				if (chart.Chart != null)
				{
					chart.Chart.Visibility = System.Windows.Visibility.Visible;
					chart.Chart.Draw();

					// Link the caption to this chart
					ChartName.DataContext = chart;
				}
			}
			else if (chart.Chart != null)
			{
				chart.Chart.Visibility = System.Windows.Visibility.Collapsed;
			}
		}
		/// <summary>
		/// Sets a set of charts and their data contexts (e2e)
		/// </summary>
		private void SetDualChart(UIElement selectedItem, ChartBaseContainer chartContainer)
		{
			var chart = chartContainer as ChartDualContainer;

			// Find the possible match for the same parameter
			if (chart.Thumb == selectedItem)
			{
				// Make them visible
				IsDoubleChartVisible = true;
				IsSingleChartVisible = false;

				if (chart.RightChart != null)
				{
					chart.RightChart.Visibility = System.Windows.Visibility.Visible;
					chart.RightChart.Draw();
					RightChartData.DataContext = chart;

					// Link the caption to these charts
					RightChartName.DataContext = chart.RightChart.DataContext;
				}

				if (chart.LeftChart != null)
				{
					chart.LeftChart.Visibility = System.Windows.Visibility.Visible;
					chart.LeftChart.Draw();
					LeftChartData.DataContext = chart;

					// Link the caption to these charts
					LeftChartName.DataContext = chart.LeftChart.DataContext;
				}

			}
			else
			{
				// Make them invisible
				if (chart.RightChart != null)
				{
					chart.RightChart.Visibility = System.Windows.Visibility.Collapsed;
				}

				if (chart.LeftChart != null)
				{
					chart.LeftChart.Visibility = System.Windows.Visibility.Collapsed;
				}
			}
		}

		/// <summary>
		/// Event handler for when the ADLPopupWindow is closed.
		/// </summary>
		private void _PopupWindow_Closed(object sender, EventArgs e)
		{
			// Dropping the reference lets the next click create a new popup.
			_PopupWindow = null;
		}


		/// <summary>
		/// Triggered when the user clicks on an item in the charts Legend
		/// </summary>
		private void pieChart_DataPointLegendSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Only a single newly selected legend item triggers a sync. Deselection adds no items
			// and is ignored.
			if (e.AddedItems.Count == 1)
			{
				ADLDataPoint adlp = e.AddedItems[0] as ADLDataPoint;
				int progIndex = ADLChartHelper.GetProgramIndex(adlp, RightChart, LeftChart, _UseTimePerProgramPieChartIndex);
				SyncSides(progIndex, true);
			}
		}

		/// <summary>
		/// Triggered when the user hovers over an item in the chart
		/// </summary>
		private void pieChart_DataPointMouseEnter(object sender, MouseEventArgs e)
		{
			Path path = sender as Path;

			if (path != null)
			{
				var slice = path.Tag as Slice;
				int progIndex = ADLChartHelper.GetProgramIndex(slice.ADLDataPoint, RightChart, LeftChart, _UseTimePerProgramPieChartIndex);
				SyncSides(progIndex, true);
			}
		}

		/// <summary>
		/// Triggered when the user clicks the round button on the chart´s legend
		/// </summary>
		private void pieChart_DataPointLegendButtonClicked(object sender, RoutedEventArgs e)
		{
			Button path = sender as Button;

			if (path != null)
			{
				ADLDataPoint slice = path.DataContext as ADLDataPoint;
				ShowPopup(slice);
			}
		}

		/// <summary>
		/// Triggered when the user moves the mouse away from the item in the chart
		/// </summary>
		private void pieChart_DataPointMouseLeave(object sender, MouseEventArgs e)
		{
			Path path = sender as Path;

			if (path != null)
			{
				var slice = path.Tag as Slice;
				int progIndex = ADLChartHelper.GetProgramIndex(slice.ADLDataPoint, RightChart, LeftChart, _UseTimePerProgramPieChartIndex);
				// Passing false clears the highlight that the mouse-enter handler set on the
				// matching slices of both sides.
				SyncSides(progIndex, false);
			}
		}

		/// <summary>
		/// Triggered when the user clicks on a slice in the chart
		/// </summary>
		private void pieChart_DataPointClicked(object sender, MouseButtonEventArgs e)
		{
			Path path = sender as Path;

			if (path != null)
			{
				var slice = path.Tag as Slice;

				if (slice != null)
				{
					int progIndex = ADLChartHelper.GetProgramIndex(slice.ADLDataPoint, RightChart, LeftChart, _UseTimePerProgramPieChartIndex);
					SyncSides(progIndex, true);
					ShowPopup(slice.ADLDataPoint);
				}
			}

		}


    /// <summary>
    /// Set the default view when the page is loaded
    /// </summary>
    private void SetDefaultSelection()
		{
			if (Thumbs.ListItems.Count() > 0)
			{
				// If the hearing instrument has more than one preset, show the pie charts by default. Otherwise show the E2E charts (last in the list)
        ADLData adlData = ADLDataHelper.GetADLData(EarSide.RIGHT_EAR, _Session);
        int pieItems = 0;
				if (adlData != null && adlData.Parameters.ContainsKey("ADLUseTimePerPreset"))
				{
          pieItems = adlData.Parameters["ADLUseTimePerPreset"].ADLDataPoints.Count;

				}
        ADLData adlLeftData = ADLDataHelper.GetADLData(EarSide.LEFT_EAR, _Session);
        int pieLeftItems = 0;
        if (adlLeftData != null && adlLeftData.Parameters.ContainsKey("ADLUseTimePerPreset"))
        {
          pieLeftItems = adlLeftData.Parameters["ADLUseTimePerPreset"].ADLDataPoints.Count;

        }
        // More than one program entry on either ear opens the pie thumb. For example, 1 on the
        // right and 3 on the left still selects the pie. Otherwise the last thumb is selected.
        if (pieLeftItems > 1 || pieItems > 1)
				{
					Thumbs.SelectedItem = Thumbs.ListItems.First<UIElement>();
				}
				else
				{
					Thumbs.SelectedItem = Thumbs.ListItems.Last<UIElement>();
				}
			}
		}

    /// <summary>
    /// Puts the Data Logging states into a list
    /// </summary>
    private List<WinADLLoggingState> LoadADLStates()
		{
			List<WinADLLoggingState> list = new List<WinADLLoggingState>();
			list.Add(new WinADLLoggingState(ADLLoggingStates.On, _StringService.GetString(LocalStrings.Start)));
			list.Add(new WinADLLoggingState(ADLLoggingStates.Reset, _StringService.GetString(LocalStrings.Reset)));
			list.Add(new WinADLLoggingState(ADLLoggingStates.Off, _StringService.GetString(LocalStrings.Off)));
			return list;
		}
		
		/// <summary>
		/// Ensures that values are displayed at same index for both charts, because of the yes no chart.
		/// </summary>
		private void SyncSides(int programIndex, bool selectDataPoint)
		{

			if (programIndex >= 0)
			{


				PieChart chartRight = null;
				if (RightChart.Children.Count > 0)
					chartRight = RightChart.Children[_UseTimePerProgramPieChartIndex] as PieChart;

        PieChart chartLeft = null;
        if (LeftChart.Children.Count > 0)
					chartLeft = LeftChart.Children[_UseTimePerProgramPieChartIndex] as PieChart;


        int countR = 0;
        if (chartRight != null)
        {
          countR = chartRight.Paths.Count();

        }

        int countL = 0;
        if (chartLeft != null)
        {
          countL = chartLeft.Paths.Count();
        }

        // The larger slice count drives the loop so every slice of the longer side is updated. For
        // example, with 4 slices on the right and 3 on the left, indexes 0 to 3 are passed for
        // both charts.
        int count = Math.Max(countR, countL);

        for (var i = 0; i < count; i++)
        {
          ADLChartHelper.UpdateSliceStatus(programIndex, chartRight, i, selectDataPoint);
          ADLChartHelper.UpdateSliceStatus(programIndex, chartLeft, i, selectDataPoint);
        }
      }

		}





    #region ADL Observations

    private void GetADLObservations()
    {
      // ItemsSource is nulled and reassigned after refilling because a plain List raises no change
      // notification. Reassigning the same reference alone would not make the ListBox re-read it.
      _lsObservations.Clear();
      lbADLObservations.ItemsSource = null;

      ADLData adldata = ADLDataHelper.GetADLData(EarSide.LEFT_EAR, _Session);

      if (adldata != null)
      {
        // Observations are calculated per ear before they are read from the Observations
        // dictionary.
        adldata.CalculateObservations(EarSide.LEFT_EAR);
        AddObservationToList(ref adldata, EarSide.LEFT_EAR);
      }

      adldata = ADLDataHelper.GetADLData(EarSide.RIGHT_EAR, _Session);

      if (adldata != null)
      {
        adldata.CalculateObservations(EarSide.RIGHT_EAR);
        AddObservationToList(ref adldata, EarSide.RIGHT_EAR);
      }

      lbADLObservations.ItemsSource = _lsObservations;
    }

    /// <summary>
    /// Add the observations of the given data to the end of the winObservation list.
    /// </summary>
    /// <param name="adldata">Data holding the observations to add</param>
    private void AddObservationToList(ref ADLData adldata, EarSide side)
    {
      //find equal ado, if found, combine
      foreach (ADLObservation adlo in adldata.Observations.Values)
      {
        // Observations are matched by ID across ears. Left data is added first, so an ID present
        // in both ears is merged into the left entry and relabelled as both sides.
        if (_lsObservations.Find(p => p.AdlObservation.ID == adlo.ID) != null)
        {
          //the observation of the other ear has been added to the list already
          // combine 

          ConvertSingleEarObservationToBothEars(adlo);
        }
        else
        {
          var onSide = (side == EarSide.RIGHT_EAR) ? _StringService.GetString(LocalStrings.RightSide) : _StringService.GetString(LocalStrings.LeftSide);

          _lsObservations.Add(new WinADLObservation(adlo, side, onSide));
        }
      }
    }

    /// <summary>
    /// Show the observation chart window.
    /// </summary>
    /// <param name="winObservation">Observation to show</param>
    private void ShowObservationChart(WinADLObservation winObservation)
    {
      // The chart dialog opens only for observations with more than one parameter.
      if (winObservation != null && winObservation.AdlObservation.lsADLParas.Count > 1)
      {
        var param = winObservation.AdlObservation.GetObservationParameter(_StringService);
        if (param != null)
        {
          BarChartDialog dialog = new BarChartDialog(_ConfigMan);
          dialog.Parameter = param;
          dialog.Side = winObservation.Side;
          dialog.Caption = _StringService.GetString(LocalStrings.Observations);
          dialog.Owner = ParentWindow;
          // The dialog is offset from the parent's corner. For example, with Left 100 and Width
          // 800 the dialog's Left is 300; with Top 50 and Height 400 its Top is 100.
          dialog.Left = ParentWindow.Left + ParentWindow.Width / 4;
          dialog.Top = ParentWindow.Top + ParentWindow.Height / 8;
          dialog.ShowDialog();
        }
      }
    }

   
    private void ConvertSingleEarObservationToBothEars(ADLObservation adlo)
    {
      WinADLObservation existingObservation = _lsObservations.Find(p => p.AdlObservation.ID == adlo.ID);


      existingObservation.Side = EarSide.BOTH_EARS;
      existingObservation.OnSide = _StringService.GetString(LocalStrings.BothSide);

      List<ADLParameter> lsADLs = new List<ADLParameter>();
      foreach (ADLParameter adla in existingObservation.AdlObservation.lsADLParas)
      {
        var adlaCopy = adla.Clone();
        ADLParameter adlb = adlo.lsADLParas.FirstOrDefault(p => p.ID == adlaCopy.ID);//make sure we're using the right one of the two adlo's

        if (adlb != null)
        {
          int minLength = 0;

          if (adlaCopy.ADLDataPoints.Count != adlb.ADLDataPoints.Count)
          {
            Logger.LogData(String.Format("ADLObservation {0} DataPoint mismatch.  Expected value : {1}\tValue found : {2}",
              adlaCopy.Name.StringValue, adlaCopy.ADLDataPoints.Count, adlb.ADLDataPoints.Count));
            // On a length mismatch only the shared prefix is summed. For example, with 5 left
            // points and 3 right points, points 0 to 2 become sums and points 3 and 4 keep the
            // left values.
            minLength = ((adlaCopy.ADLDataPoints.Count <= adlb.ADLDataPoints.Count) ? adlaCopy.ADLDataPoints.Count : adlb.ADLDataPoints.Count);
          }
          else
          {
            minLength = adlaCopy.ADLDataPoints.Count;
          }

          for (int i = 0; i < minLength; i++)
          {
            // Binaural values are per-point sums of both ears. For example, 2 on the left and 3 on
            // the right gives 5.
            adlaCopy.ADLDataPoints[i].YValue += adlb.ADLDataPoints[i].YValue;
          }

          lsADLs.Add(adlaCopy);
        }

      }
      // Parameters whose ID is not found in the other ear's observation are not added to lsADLs,
      // so they drop out of the combined observation.
      existingObservation.AdlObservation.lsADLParas = lsADLs;
    }
    #endregion

    /// <summary>
		/// Display the ADLDataPoint values in a popup window
		/// </summary>
		private void ShowPopup(ADLDataPoint pt)
		{
			int programIndex = pt.HIPosition;
      int environmentIndex = ADLChartHelper.GetProgramIndex(pt, RightChart, LeftChart, _UseTimePerProgramPieChartIndex);

      // A negative HIPosition opens nothing.
      if (programIndex >= 0)
			{
				// At most one popup is kept. A second click retargets and activates the open popup
				// instead of opening another.
				if (_PopupWindow != null)
				{
					_PopupWindow.HIProgramIndex = programIndex;
          _PopupWindow.ProgramIndex = environmentIndex;
					_PopupWindow.Activate();
				}
				else
				{
					_PopupWindow = new ADLPopupWindow(programIndex, environmentIndex, _Session, _ConfigMan);
					_PopupWindow.Closed += new EventHandler(_PopupWindow_Closed);
					_PopupWindow.Owner = ParentWindow;
					_PopupWindow.Show();
				}
			}
		
		}


		/// <summary>
		/// Returns an window object by finding a visual parent object of type Window
		/// </summary>
		private Window GetWindow(DependencyObject elm)
		{
			// The walk follows visual parents until it reaches a Window or a subclass of one, so
			// the page must be hosted in a Window when this runs.
			DependencyObject p = VisualTreeHelper.GetParent(elm);
			Type t = p.GetType();
			if (t.IsSubclassOf(typeof(Window)) || t == typeof(Window))
			{
				return p as Window;
			}
			else
				return GetWindow(p);
		}

		/// <summary>
		/// Creates the charts of both sides for the given parameter and registers the container
		/// </summary>
		private void CreateCharts(string ADLParameter, ADLChartType type, ChartDualContainer chartContainer, ObjectName Title, ObjectName SubTitle)
		{
      CreateCharts(ADLParameter, type, EarSide.RIGHT_EAR, chartContainer, Title, SubTitle);
      CreateCharts(ADLParameter, type, EarSide.LEFT_EAR, chartContainer, Title, SubTitle);

			// Add various references
			_ChartContainers.Add(chartContainer);

			// Containers without a thumb stay in _ChartContainers but get no slider entry.
			if (chartContainer.Thumb != null)
				_ThumbList.Add(chartContainer.Thumb);


		}

		/// <summary>
		/// Creates the chart of one side for the given parameter
		/// </summary>
		private void CreateCharts(string adlParameterID, ADLChartType type, EarSide side, ChartDualContainer chartContainer, ObjectName Title, ObjectName SubTitle)
		{
			ActiveProduct ap = _Session.GetActiveProduct(side);
			if (ap != null)
			{
				// Each call replaces that side's summary context. The product is the same for
				// every parameter, so the last one built is the one shown.
				SummaryData sd = new SummaryData(ap, _Session, _ConfigMan);

				if (side == EarSide.RIGHT_EAR)
				{
					RightSummaryData.DataContext = sd;
				}
				else
				{
					LeftSummaryData.DataContext = sd;
				}





        ADLParameter parameter = ADLDataHelper.GetADLData(side, _Session)?.GetADLParameter(adlParameterID, ap.ProductStore.ClassifierHandles);

        if (parameter != null)
        {
          if (parameter != null && ADLDataHelper.IsParamValidForThisProduct(parameter, side, _Session))
          {
            ADLChartBase thumb = null;
            ADLChartBase chart = null;
            parameter.UpdateYRange();

            switch (type)
            {
              case ADLChartType.Bar:
                {
                  chart = ADLChartHelper.CreateBarChart(parameter);
                  // The thumb is built only for the first side processed, so each container gets
                  // exactly one thumb.
                  if (chartContainer.Thumb == null)
                  {
                    thumb = ADLChartHelper.CreateBarChart(parameter);

                  }

                  chart.DataPointMouseEnter += new ADLChartBase.DataPointMouseEnterEventHandler(barChart_DataPointMouseEnter);
                  break;
                }
              case ADLChartType.LineGraph:
                {
                  chart = ADLChartHelper.CreateLineGraph(parameter);
                  if (chartContainer.Thumb == null)
                  {
                    thumb = ADLChartHelper.CreateLineGraph(parameter);
                  }
                  break;
                }
              case ADLChartType.Pie:
                {
                  chart = ADLChartHelper.CreatePie(parameter);

                  //Register the index of the pie chart for "use time per program" (used for syncing the charts
                  if (adlParameterID == "ADLUseTimePerPreset")
                  {
                    // The pie's index is the number of thumbs registered before this container.
                    // SyncSides and GetProgramIndex use it as a child index into RightChart and
                    // LeftChart, so the pie must sit at that same position among the children on
                    // both sides. The pie is built first in the Loaded handler, so here the value
                    // is 0.
                    _UseTimePerProgramPieChartIndex = _ThumbList.Count;
                  }

                  chart.DataPointMouseEnter += new ADLChartBase.DataPointMouseEnterEventHandler(pieChart_DataPointMouseEnter);
                  chart.DataPointMouseLeave += new ADLChartBase.DataPointMouseLeaveEventHandler(pieChart_DataPointMouseLeave);
                  chart.DataPointClicked += new ADLChartBase.DataPointClickedEventHandler(pieChart_DataPointClicked);
                  ((PieChart)chart).DataPointLegendButtonClicked += new PieChart.DataPointLegendButtonClickedEventHandler(pieChart_DataPointLegendButtonClicked);
                  ((PieChart)chart).DataPointLegendSelectionChanged += new PieChart.DataPointLegendSelectionChangedEventHandler(pieChart_DataPointLegendSelectionChanged);


                  if (chartContainer.Thumb == null)
                  {
                    PieChart pieThumb = ADLChartHelper.CreatePie(parameter);
                    pieThumb.IsLegendVisible = false;
                    thumb = pieThumb;
                  }
                 
                 
                 
                  break;
                }


            }

            chart.DataContext = parameter;
            // Charts start hidden. SetDualChart shows only those of the selected thumb.
            chart.Visibility = System.Windows.Visibility.Hidden;

            if (chartContainer.Thumb == null)
            {
              UIElement thumbContainer = ADLChartHelper.CreateThumb(thumb, SubTitle);
              chartContainer.Thumb = thumbContainer;
            }


            if (side == EarSide.RIGHT_EAR)
            {
              chartContainer.RightChart = chart;
              RightChart.Children.Add(chart);
            }
            else
            {
              chartContainer.LeftChart = chart;
              LeftChart.Children.Add(chart);
            }

            // Both sides write the same Title and SubTitle into the shared container.
            chartContainer.Title = Title;
            chartContainer.SubTitle = SubTitle;
          }

        }
      }
    }

    private void CreateCharts()
    {

      foreach(var thumb in _AdlPageViewModel.ThumbList)
			{
				_ThumbList.Add(thumb);
			}


			foreach(var container in _AdlPageViewModel.ChartContainers)
			{

				_ChartContainers.Add(container);

			}

			// The E2E chart goes into the binaural grid, which is shown only while
			// IsSingleChartVisible is true.
			if(_AdlPageViewModel.E2EChart != null)
			{
				Chart.Children.Add(_AdlPageViewModel.E2EChart);
			}





		}

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string property)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(property));
    }

    #endregion


	}
}
