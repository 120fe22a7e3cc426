/*
 * Wraps a settable list of missing items; no behaviour of its own.
 */
using System.Collections.Generic;

namespace Telratro.Core.Business.DataRecovery
{
    public class MissingItems
    {
        public List<MissingItem> Items { get; set; }

        /// <summary>
        /// Leaves Items null until a caller assigns a list.
        /// </summary>
        public MissingItems()
        {

        }
    }
}
