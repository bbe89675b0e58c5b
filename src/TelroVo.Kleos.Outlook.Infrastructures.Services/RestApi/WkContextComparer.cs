/*
 * Gives WkContext value equality for hashed collections. Equals and GetHashCode read the same four
 * fields under the same rules, so contexts that compare equal always produce equal hashes.
 */
using System;
using System.Collections.Generic;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    /// <summary>
    /// Two contexts are the same session when session id, site, user name and context id agree.
    /// </summary>
    internal sealed class WkContextComparer : IEqualityComparer<WkContext>
    {
        public bool Equals(WkContext x, WkContext y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            // One null and one non-null never match. Two nulls were already caught by the
            // reference test above.
            if (x == null || y == null)
            {
                return false;
            }
            // Site and user name compare ignoring case, with null read as empty. So null matches
            // "", and "North" matches "NORTH".
            return x.SessionID == y.SessionID
                && StringComparer.OrdinalIgnoreCase.Equals(x.Site ?? string.Empty, y.Site ?? string.Empty)
                && StringComparer.OrdinalIgnoreCase.Equals(x.UserName ?? string.Empty, y.UserName ?? string.Empty)
                && x.ContextId == y.ContextId;
        }

        public int GetHashCode(WkContext obj)
        {
            if (obj == null)
            {
                return 0;
            }
            // unchecked lets the multiply-and-add wrap on overflow instead of throwing in a
            // checked build. Null strings hash as empty, in step with Equals.
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + obj.SessionID.GetHashCode();
                hash = hash * 31 + StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Site ?? string.Empty);
                hash = hash * 31 + StringComparer.OrdinalIgnoreCase.GetHashCode(obj.UserName ?? string.Empty);
                hash = hash * 31 + obj.ContextId.GetHashCode();
                return hash;
            }
        }
    }
}
