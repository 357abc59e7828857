// Stand-in for the TFS client library's Microsoft.TeamFoundation.Common helpers (not the real
// library).
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.TeamFoundation.Common
{
    public static class EnumerableExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> collection) => collection == null || !collection.Any();
    }
}
