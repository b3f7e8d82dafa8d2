/*
 * Bit flags for collection access; UpdatedContent also carries ModifyExistingContent's bit.
 */
using System;

namespace Valdefen.TalbeNo.Properties
{
    [Flags]
    public enum CollectionAccessType
    {
        None = 0,
        Read = 1,
        ModifyExistingContent = 2,
        UpdatedContent = ModifyExistingContent | 4
    }
}
