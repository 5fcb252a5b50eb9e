namespace CyveZo.Algorithm.Dooku3.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
 
        private static global::System.Resources.ResourceManager resourceMan;
 
        private static global::System.Globalization.CultureInfo resourceCulture;
 
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }
 
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CyveZo.Algorithm.Dooku3.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
 
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
 
        internal static string AnInitiallyUnstableSolution
        {
            get
            {
                return ResourceManager.GetString("AnInitiallyUnstableSolution", resourceCulture);
            }
        }

        internal static string AnUnconstrainedSolutionLargeCoeff
        {
            get
            {
                return ResourceManager.GetString("AnUnconstrainedSolutionLargeCoeff", resourceCulture);
            }
        }

        internal static string AnUnconstrainedSolutionLargePoles
        {
            get
            {
                return ResourceManager.GetString("AnUnconstrainedSolutionLargePoles", resourceCulture);
            }
        }

        internal static string CoefficientOutOfRange
        {
            get
            {
                return ResourceManager.GetString("CoefficientOutOfRange", resourceCulture);
            }
        }

        internal static string DcTermNotAvailableInModeller
        {
            get
            {
                return ResourceManager.GetString("DcTermNotAvailableInModeller", resourceCulture);
            }
        }

        internal static string FeedbackPathSufferDistortion
        {
            get
            {
                return ResourceManager.GetString("FeedbackPathSufferDistortion", resourceCulture);
            }
        }

        internal static string IinterestingSolutionWasSkipped
        {
            get
            {
                return ResourceManager.GetString("IinterestingSolutionWasSkipped", resourceCulture);
            }
        }

        internal static string MathError
        {
            get
            {
                return ResourceManager.GetString("MathError", resourceCulture);
            }
        }

        internal static string NoGoodSolutionFound
        {
            get
            {
                return ResourceManager.GetString("NoGoodSolutionFound", resourceCulture);
            }
        }

        internal static string NoGoodStartingPoint
        {
            get
            {
                return ResourceManager.GetString("NoGoodStartingPoint", resourceCulture);
            }
        }

        internal static string NoInitiallyStableSolutionFound
        {
            get
            {
                return ResourceManager.GetString("NoInitiallyStableSolutionFound", resourceCulture);
            }
        }

        internal static string NoisyFrontMeasurement
        {
            get
            {
                return ResourceManager.GetString("NoisyFrontMeasurement", resourceCulture);
            }
        }

        internal static string NoisyFrontMeasurement1
        {
            get
            {
                return ResourceManager.GetString("NoisyFrontMeasurement1", resourceCulture);
            }
        }

        internal static string NoisyFrontMeasurement2
        {
            get
            {
                return ResourceManager.GetString("NoisyFrontMeasurement2", resourceCulture);
            }
        }

        internal static string NoisyRearMeasurement
        {
            get
            {
                return ResourceManager.GetString("NoisyRearMeasurement", resourceCulture);
            }
        }

        internal static string NoisyRearMeasurement1
        {
            get
            {
                return ResourceManager.GetString("NoisyRearMeasurement1", resourceCulture);
            }
        }

        internal static string NoisyRearMeasurement2
        {
            get
            {
                return ResourceManager.GetString("NoisyRearMeasurement2", resourceCulture);
            }
        }

        internal static string NoSolutionWasFound
        {
            get
            {
                return ResourceManager.GetString("NoSolutionWasFound", resourceCulture);
            }
        }

        internal static string PoleCoefficientOutOfRange
        {
            get
            {
                return ResourceManager.GetString("PoleCoefficientOutOfRange", resourceCulture);
            }
        }

        internal static string QuadProgFailed
        {
            get
            {
                return ResourceManager.GetString("QuadProgFailed", resourceCulture);
            }
        }

        internal static string SignificantPeakTail
        {
            get
            {
                return ResourceManager.GetString("SignificantPeakTail", resourceCulture);
            }
        }

        internal static string SomethingMayHaveReintroducedInstability
        {
            get
            {
                return ResourceManager.GetString("SomethingMayHaveReintroducedInstability", resourceCulture);
            }
        }
    }
}
