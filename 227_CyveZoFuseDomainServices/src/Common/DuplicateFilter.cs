/*
 * Collects exclusion predicates keyed by feature id and, for a given id, returns that feature from
 * each program which holds it and which none of the id's predicates match. GetFilteredFeatures
 * checks presence before evaluating criteria, so predicates only see programs whose environment
 * contains the feature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainServices.Common;
using IProgram = CyveZo.Fuse.Domain.Interfaces.IProgram;

namespace CyveZo.Fuse.DomainServices.Common
{
    internal class DuplicateFilter
    {
        private readonly ArgumentValidator _Validator = new ArgumentValidator();

        /// <summary>
        /// Several predicates may share one feature id; every matching entry is evaluated.
        /// </summary>
        private List<Tuple<string, Predicate<IProgram>>> _filterCriteria = new List<Tuple<string, Predicate<IProgram>>>();

        public void AddFilterCriteria(string featureId, Predicate<IProgram> programCriteria)
        {
            _Validator.VerifyParamsNonNull(featureId, programCriteria);
            _filterCriteria.Add(new Tuple<string, Predicate<IProgram>>(featureId, programCriteria));
        }

        public IList<IFeature> GetFilteredFeatures(string featureId, IList<IProgram> programs)
        {
            _Validator.VerifyParamsNonNull(featureId, programs);
            var filteredFeatures = new List<IFeature>();
            foreach (var program in programs)
            {
                // The && short-circuits, so predicates never run on a null program or one lacking
                // the feature.
                if (ContainsFeature(program, featureId) &&
                        MeetsAllFilterCriteria(program, featureId))
                {
                    filteredFeatures.Add(program.Environment.Features[featureId]);
                }
            }
            // An empty programs list gives an empty result.
            return filteredFeatures;
        }

        private static bool ContainsFeature(IProgram program, string featureId)
        {
            return program != null &&
                    program.Environment != null &&
                    program.Environment.Features != null &&
                    program.Environment.Features.ContainsKey(featureId);
        }
        private bool MeetsAllFilterCriteria(IProgram program, string featureId)
        {
            bool meetsFilter = true;

            var criteriaForThisFeature = _filterCriteria.Where(tuple => tuple.Item1 == featureId);
            foreach (var featureCriteria in criteriaForThisFeature)
            {
                // A predicate returning true excludes the program; with no criteria for the id the
                // result stays true.
                meetsFilter &= !featureCriteria.Item2.Invoke(program);
            }
            return meetsFilter;
        }
    }
}
