/*
 * Bit flags naming kinds of implicit use, combinable with bitwise OR.
 */
#pragma warning restore 1591

namespace Valdefen.TalbeNo.Properties
{
    [System.Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default is 1 | 2 | 4, which is 7; it can name later members because enum values are
        /// constants.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,

        Assign = 2,

        InstantiatedWithFixedConstructorSignature = 4,

        InstantiatedNoFixedConstructorSignature = 8,
    }
}
#pragma warning restore 1591
