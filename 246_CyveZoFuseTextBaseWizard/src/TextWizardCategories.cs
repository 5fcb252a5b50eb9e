/*
 * Categories kept in ascending Int64 key order, each owning its problems.
 */
using System;
using System.Collections.Generic;

namespace CyveZo.Fuse.TextBaseWizard {
    public class TextWizardCategories : SortedList<Int64, TextWizardCategory> {
    }
}
