/*
 * Problems of one category, kept in ascending Int64 key order.
 */
using System;
using System.Collections.Generic;

namespace CyveZo.Fuse.TextBaseWizard
{
    public class TextWizardProblems : SortedList<Int64, TextWizardProblem>
    {
    }
}
