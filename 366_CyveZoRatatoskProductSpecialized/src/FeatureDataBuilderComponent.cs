/*
 * A blackboard component that configuration binds to one hearing instrument program and that
 * carries recipe data and recipe components. FeatureDataBuilder looks it up by program id and adds
 * it to that program's blackboard. Setting its Blackboard then adds any recipe components whose
 * properties the blackboard lacks, and the recipe data becomes table transformations. It adds no
 * properties or encoders of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.Product.Specialized
{
    /// <summary>
    /// Feature data builder component operating on hearing instrument programs.
    /// </summary>
    [HasManualStateMaintenance]
    public class FeatureDataBuilderComponent : BlackboardComponent
    {
        #region Constructor

        /// <summary>
        /// Default constructor.
        /// </summary>
        private FeatureDataBuilderComponent()
        {
        }


        #endregion Constructor

        #region Transformation member

        /// <summary>
        /// Initializes the HearingInstrumentProgram prior to a feature data building run.
        /// </summary>
        public void InitializePriorToRun()
        {
        }


        #endregion Transformation members

        #region BlackboardComponent overloads

        protected override IEnumerable<BlackboardTransformation> ConstructTransformations()
        {
            var transformations = new List<BlackboardTransformation>();
            int i = 0;
            // Entries missing inputs or outputs are skipped without advancing i, so names stay
            // consecutive: for entries A (complete), B (no outputs), C (complete) the names are
            // TableTransformation0 and TableTransformation1.
            foreach (RecipeModelData data in recipeModelData)
            {
                data.Blackboard = Blackboard;
                if (data.InputNames.Any() && data.OutputNames.Any())
                {
                    transformations.Add(new TableTransformation("TableTransformation" + i, data.GetDataTable(), data.InputNames, data.OutputNames));
                    i++;
                }
            }
            return transformations;
        }

        protected override IEnumerable<BlackboardProperty> ConstructProperties()
        {
            yield break;
        }

        protected override List<PropertyEncoder> ConstructEncoders()
        {
            return new List<PropertyEncoder>();
        }

        #endregion

        #region Hearing instrument program binding

        /// <summary>
        /// FeatureDataBuilder.GetComponent matches this value against a program id through
        /// Configuration.FindAll and takes the first match.
        /// </summary>
        [ConfigurationProperty]
        public Guid HearingInstrumentProgramId { get; private set; }

        #endregion Hearing instrument program binding

        #region Recipe serialization

        [ConfigurationProperty]
        private RecipeModelData[] RecipeModelData
        {
            get { return recipeModelData.ToArray(); }
            // The setter copies the array into a new list and the getter returns a fresh array, so
            // editing a returned array does not change the component.
            set { recipeModelData = new List<RecipeModelData>(value); }
        }

        [ConfigurationProperty]
        private BlackboardComponent[] RecipeComponents
        {
            get { return recipeComponents.ToArray(); }
            set { recipeComponents = new List<BlackboardComponent>(value); }
        }

        #endregion

        #region ReadOnly...
        public override Blackboard Blackboard
        {
            get
            {
                return base.Blackboard;
            }
            set
            {
                // The base assignment must come first so that Blackboard.Add below targets the new
                // blackboard.
                base.Blackboard = value;
                
                // A recipe component is added when at least one of its properties is missing from
                // the new blackboard, and skipped when all are already present.
                foreach (var recipeComponent in recipeComponents.Where(
                    r => !r.GetProperties().All(p => value.Properties.ContainsKey(p.Name)))) 
                {
                    Blackboard.Add(recipeComponent);
                }
                
            }
        }
        
        private List<RecipeModelData> recipeModelData = new List<RecipeModelData>();
        private List<BlackboardComponent> recipeComponents = new List<BlackboardComponent>();

        #endregion ReadOnly...
    }
}
