/*
 * Solutions of one problem, kept in ascending Int64 key order.
 */
using System;
using System.Collections.Generic;

namespace CyveZo.Fuse.TextBaseWizard
{
    public class TextWizardSolutions : SortedList<Int64,TextWizardSolution>
    {
    }
}
