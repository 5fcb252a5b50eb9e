/*
 * Builds the data for a bass chart comparing how long the left and right active products spent in
 * four microphone-mode combinations. The constructor reads the session's active products and calls
 * BuildBassChartData, which gets each ear's ADL data and passes both to CreateChart. CreateChart
 * copies four values per ear and checks that the two ears agree. If they do not, it makes an
 * inconsistent-data chart; if they do, it fills four image holders with captions and rounded
 * percentages and asks ADLChartHelper to build charts from this view model. Results go into
 * ChartContainers, ThumbList and E2EChart, which are filled only during construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using CyveZo.Fuse.ADL;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.ADLDataManager;

#pragma warning disable 1591

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Holds one image URI with its caption and formatted percentage text; Dispose only clears the
    /// three references and sets a flag so later calls do nothing.
    /// </summary>
    public class E2EImageHolder : IDisposable
    {
        public Uri ImageSource { get; private set; }
        public String Caption { get; private set; }
        public String PercentageInCaption { get; private set; }
        private bool _Disposed;

        public E2EImageHolder(Uri imageUri, String caption, String percentageInCaption)
        {
            ImageSource = imageUri;
            Caption = caption;
            PercentageInCaption = percentageInCaption;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_Disposed)
            {
                ImageSource = null;
                Caption = null;
                PercentageInCaption = null;
                _Disposed = true;
            }
        }
    }

    public class ADLPageViewModel : IDisposable
    {
        private ISession _Session;
        private IConfigMan _ConfigMan;
        private ActiveProduct _RightProduct;
        private ActiveProduct _LeftProduct;
        private IStringServiceManager _StringService;
        private bool _IsDisposed;

        /// <summary>
        /// Both arguments are required. The active products are read before BuildBassChartData,
        /// because it returns early, leaving both lists empty, when either ear has no active
        /// product.
        /// </summary>
        public ADLPageViewModel(ISession session, IConfigMan configMan)
        {
            if (session == null) { throw new ArgumentNullException(); }
            if (configMan == null) { throw new ArgumentNullException(); }
            // The lists are created before the build so CreateChart can add to them, and they are
            // empty rather than null when no chart is built.
            ThumbList = new List<UIElement>();
            ChartContainers = new List<ChartBaseContainer>();
            _Session = session;
            _ConfigMan = configMan;
            _StringService = _ConfigMan.StrServiceManager;
            _RightProduct = _Session.GetActiveProduct(EarSide.RIGHT_EAR);
            _LeftProduct = _Session.GetActiveProduct(EarSide.LEFT_EAR);
            BuildBassChartData();
        }

        /// <summary>
        /// These four holders stay null unless the bass data passed the consistency check and its
        /// total time was positive.
        /// </summary>
        public E2EImageHolder DirRight_DirLeft { get; private set; }
        public E2EImageHolder OmniRight_DirLeft { get; private set; }
        public E2EImageHolder DirRight_OmniLeft { get; private set; }
        public E2EImageHolder OmniRight_OmniLeft { get; private set; }
        public List<UIElement> ThumbList { get; set; }
        public List<ChartBaseContainer> ChartContainers { get; set; }
        public ADLChartBase E2EChart { get; private set; }

        private void BuildBassChartData()
        {
            String bassParameter = "ADLBass3PerMicrophoneMode";
            // A missing product, ADL data, parameter table or bass key on either ear ends the
            // build silently with no container added.
            if (_RightProduct == null || _LeftProduct == null) { return; }
            ADLData leftAdlData = ADLDataHelper.GetADLData(EarSide.LEFT_EAR, _Session);
            if (leftAdlData == null || leftAdlData.Parameters == null || !leftAdlData.Parameters.ContainsKey(bassParameter)) { return; }
            ADLData rightAdlData = ADLDataHelper.GetADLData(EarSide.RIGHT_EAR, _Session);
            if (rightAdlData == null || rightAdlData.Parameters == null || !rightAdlData.Parameters.ContainsKey(bassParameter)) { return; }
            var chartHelper = new ChartSingleContainer();
            CreateChart(bassParameter, leftAdlData, rightAdlData, chartHelper, _StringService.GetString(LocalStrings.BassE2E));
        }

        private void CreateChart(String ADLParameter, ADLData leftAdlData, ADLData rightAdlData, ChartSingleContainer chartHelper, ObjectName title)
        {
            // The caller has already confirmed the key is present in both tables, so the matching
            // pair's value is taken here.
            var leftAdlParameter = leftAdlData.Parameters.ToList().Find(p => p.Key == ADLParameter).Value;
            var rightAdlParameter = rightAdlData.Parameters.ToList().Find(p => p.Key == ADLParameter).Value;

            if ((rightAdlParameter != null) && (leftAdlParameter != null) && ADLDataHelper.IsParamValidForThisProduct(rightAdlParameter, EarSide.RIGHT_EAR, _Session) && ADLDataHelper.IsParamValidForThisProduct(leftAdlParameter, EarSide.LEFT_EAR, _Session))
            {
                ADLChartBase thumbChart = null;
                ADLChartBase detailedChart = null;
                // Only the first four data points of each ear are read, so the parameter must hold
                // at least four; SetE2EChartValues maps index 0 to omni/omni, 1 to omni right/dir
                // left, 2 to dir right/omni left and 3 to dir/dir.
                double[] rightEarBassData = new double[4];
                double[] leftEarBassData = new double[4];
                for (int i = 0; i < 4; i++)
                {
                    rightEarBassData[i] = rightAdlParameter.ADLDataPoints[i].YValue;
                    leftEarBassData[i] = leftAdlParameter.ADLDataPoints[i].YValue;
                }

                // When the ears disagree, both the detailed chart and the thumb show the localized
                // inconsistent-data message instead of the usage images.
                if(!IsBassDataValid(rightEarBassData, leftEarBassData)){
                    detailedChart = ADLChartHelper.CreateInvalidDataChart(_StringService.GetString(LocalStrings.InconsistentDataMessage).StringValue);
                    if(chartHelper.Thumb == null){
                        thumbChart = ADLChartHelper.CreateInvalidDataChart(_StringService.GetString(LocalStrings.InconsistentDataMessage).StringValue);
                    }
                }else{
                    double totalBassTime = CalculateBassTotalUseTime(rightEarBassData);
                    // A zero total would divide by zero when computing percentages; returning here
                    // also skips adding the container, so nothing is shown.
                    if(totalBassTime <= 0){
                        return;
                    }
                    SetE2EChartValues(rightEarBassData, totalBassTime);
                    // CreateE2EChart is given this view model, so SetE2EChartValues must run first
                    // or the image holders would still be null.
                    detailedChart = ADLChartHelper.CreateE2EChart(this);
                    if (chartHelper.Thumb == null)
                    {
                        thumbChart = ADLChartHelper.CreateE2EChart(this);
                    }   
                }
                
                // The container is created new in BuildBassChartData, so its thumb is null here
                // and is built once from the thumb chart.
                if (chartHelper.Thumb == null)
                {
                    UIElement thumbUC = ADLChartHelper.CreateThumb(thumbChart, title);
                    chartHelper.Thumb = thumbUC;
                }

                chartHelper.Chart = detailedChart;
                E2EChart = detailedChart;
                chartHelper.Title = title;
            }
            // The container is added even when a parameter is not valid for its product; it then
            // has no chart, title or thumb, and nothing is added to ThumbList.
            ChartContainers.Add(chartHelper);
            if (chartHelper.Thumb != null)
            {
                ThumbList.Add(chartHelper.Thumb);
            }
        }

        /// <summary>
        /// Percentages come only from the right ear's data, and their order must match the image
        /// order used here.
        /// </summary>
        private void SetE2EChartValues(double[] rightEarBassData, double totalBassTime){
            double[] bPercentages = CalculatePercentages(rightEarBassData, totalBassTime);
            OmniRight_OmniLeft = GetImageHolder(bPercentages[0], ChartConstants.Omni_R_Omni_L);
            OmniRight_DirLeft = GetImageHolder(bPercentages[1], ChartConstants.Omni_R_Dir_L);
            DirRight_OmniLeft = GetImageHolder(bPercentages[2], ChartConstants.Dir_R_Omni_L);
            DirRight_DirLeft = GetImageHolder(bPercentages[3], ChartConstants.Dir_R_Dir_L);
        }

        /// <summary>
        /// Each slot except the last is rounded on its own, and the last takes whatever is left so
        /// the four always add up to 100. For example, data {1, 1, 1, 0} with total 3 gives 33, 33,
        /// 33 and then 1 for the last slot, even though its time is 0.
        /// </summary>
        private double[] CalculatePercentages(double[] rightEarBassData, double totalBassTime){
            double totalPercentage = 0;
            double[] percentageValues = new double[rightEarBassData.Length];
            for(int i = 0; i < rightEarBassData.Length -1 ; i++){
                double myNum = GetPercentageInCaption(rightEarBassData[i], totalBassTime);
                totalPercentage += myNum;
                percentageValues[i] = myNum;
            }
            percentageValues[rightEarBassData.Length - 1] = 100 - totalPercentage;
            return percentageValues;
        }

        private E2EImageHolder GetImageHolder(double percentage, String imageName){
            // The format rounds to no decimals and adds a space before the sign, so 33 becomes "33
            // %".
            return new E2EImageHolder(GetUri(imageName), GetCaption(imageName), String.Format("{0:0} %", percentage));
        }

        /// <summary>
        /// A name not among the four image constants gives an empty caption.
        /// </summary>
        private String GetCaption(String location){
            switch (location) { 
            case ChartConstants.Dir_R_Dir_L:
                return _StringService.GetString(LocalStrings.DirRight_DirLeft).StringValue;
            case ChartConstants.Omni_R_Dir_L:
                return _StringService.GetString(LocalStrings.OmniRight_DirLeft).StringValue;
            case ChartConstants.Dir_R_Omni_L:
                return _StringService.GetString(LocalStrings.DirRight_OmniLeft).StringValue;
            case ChartConstants.Omni_R_Omni_L:
                return _StringService.GetString(LocalStrings.OmniRight_OmniLeft).StringValue;
            }
            return "";
        }

        private double GetPercentageInCaption(double data, double totalTime){
            // Math.Round with no mode rounds halves to even, so 12.5 becomes 12 and 13.5 becomes
            // 14.
            return Math.Round((data * 100) / totalTime);
        }

        /// <summary>
        /// A Uri is returned only when the file exists. A missing image preference or file raises
        /// ArgumentException, which passes up through CreateChart and out of the constructor.
        /// </summary>
        private Uri GetUri(string fileName){
            try
            {
                var uri = buildtUriPath(fileName);
                if (IsPathValidFor(uri))
                {
                    return new Uri(uri);
                }
                
            }
            catch (Exception ex) { throw ex; }
            return null;
        }

        private String buildtUriPath(string fileName){
            // The preference value is joined directly to the file name with no separator added, so
            // it must end with one for the file to be found.
            var path = ConfigMan.Instance.GetAppPreference("ImagePath");
            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentException("Unable to find Image Preference Path");
            }
            return path + fileName;
        }

        private bool IsPathValidFor(String path){
            if (!File.Exists(path))
            {
                throw new ArgumentException("File not found");
            }
            return true;
        }

        /// <summary>
        /// Only the right ear's times are summed; the left ear's values are used only for the
        /// consistency check.
        /// </summary>
        private static double CalculateBassTotalUseTime(double[] rightEarBassData){
            double totalTime = 0;
            for (int i = 0; i < 4; i++)
            {
                totalTime += rightEarBassData[i];
            }
            return totalTime;
        }

        /// <summary>
        /// The two mixed-mode slots are compared crosswise: left index 1 against right index 2, and
        /// left index 2 against right index 1. All four relative differences must be strictly below
        /// 0.10.
        /// </summary>
        private bool IsBassDataValid(double[] rightEarBassData, double[] leftEarBassData) { 
            bool retVal = false;
            if(CalculateDiffrentiation(leftEarBassData[0], rightEarBassData[0]) < 0.10 && 
                CalculateDiffrentiation(leftEarBassData[1], rightEarBassData[2]) < 0.10 &&
                CalculateDiffrentiation(leftEarBassData[2], rightEarBassData[1]) < 0.10 &&
                CalculateDiffrentiation(leftEarBassData[3], rightEarBassData[3]) < 0.10){
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// The result is the relative difference |r - l| / (r + l). For example, 45 and 55 give 10
        /// / 100 = 0.10, which fails the strict check, while 46 and 54 give 0.08. A sum at or below
        /// double.Epsilon returns 0.01, which passes.
        /// </summary>
        private double CalculateDiffrentiation(double leftEarBassData, double rightEarBassData){
            double differentiation = 0;
            if ((rightEarBassData + leftEarBassData) <= double.Epsilon)
            {
                differentiation = 0.01;
            }else{
                differentiation = Math.Abs(rightEarBassData - leftEarBassData) / (rightEarBassData + leftEarBassData);
            }
            return differentiation;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The image holders are released only when called from Dispose; the flag makes repeat
        /// calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_IsDisposed)
            {
                if (disposing)
                {
                    DisposeImages(DirRight_DirLeft);
                    DisposeImages(DirRight_OmniLeft);
                    DisposeImages(OmniRight_DirLeft);
                    DisposeImages(OmniRight_OmniLeft);
                }
                _IsDisposed = true;
            }
        }

        private void DisposeImages(E2EImageHolder image){
            if (image != null)
            {
                image.Dispose();
            }
            image = null;
        }

        /// <summary>
        /// Each name is used both as an image file name appended to the image path and as the key
        /// that GetCaption uses to pick a caption.
        /// </summary>
        private sealed class ChartConstants
        {
            public const string Dir_R_Dir_L = "Dir_R_Dir_L.png";
            public const string Omni_R_Dir_L = "Omni_R_Dir_L.png";
            public const string Dir_R_Omni_L = "Dir_R_Omni_L.png";
            public const string Omni_R_Omni_L = "Omni_R_Omni_L.png";
        }

        /// <summary>
        /// Identifiers passed to the string service to look up the localized captions, chart title
        /// and message.
        /// </summary>
        private class LocalStrings
        {
            public const String DirRight_DirLeft = "6471";
            public const String DirRight_OmniLeft = "6472";
            public const String OmniRight_DirLeft = "6473";
            public const String OmniRight_OmniLeft = "6474";
            public const String BassE2E = "6465";
            public const String InconsistentDataMessage = "6656";
        }
    }
}
#pragma warning restore 1591
