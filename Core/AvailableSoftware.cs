using System.Collections.Generic;

namespace Valdefen.TalbeNo.Core
{
    /// <summary>
    /// The manifest: every software that can be had from blob storage.
    /// </summary>
    public class AvailableSoftware
    {
        public List<Software> Softwares { get; set; } = new List<Software>();
    }
}
