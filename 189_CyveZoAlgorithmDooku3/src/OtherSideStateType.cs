/*
 * States expected of the other side; only Off and Pr carry Display names.
 */
using System.ComponentModel.DataAnnotations;

namespace CyveZo.Algorithm.Dooku3
{
    public enum OtherSideStateType
    {
        [Display(Name = "No evaluation (no link)")]
        Off = 0,
        [Display(Name = "If this side is (Auto-)Omni, then use (Auto-)Omni Filter. If this side is Active or Semi-Omni, then use Active Filter.")]
        Pr = 1,
        /// <summary>
        /// DirEta is declared before Dir but has value 5, so declaration order is not numeric
        /// order.
        /// </summary>
        DirEta = 5,
        Dir = 2,
        Mon = 3,
        Foc = 4
    }
}
