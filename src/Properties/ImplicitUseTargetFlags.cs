/*
 * Bit flags for implicit-use targets; WithMembers is 3, and Default equals Itself.
 */
#pragma warning restore 1591

namespace Valdefen.TalbeNo.Properties
{
    [System.Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1,

        Members = 2,

        WithInheritors = 4,

        WithMembers = Itself | Members,
    }
}

#pragma warning restore 1591
