/*
 * Decides whether a user's grants allow a permission name of up to three slash-separated segments:
 * module, object type and operation. IsGranted splits the name, checks the module segment against
 * the module grants unless it is "*", then checks the object type, or the object type and
 * operation, against the object-type grants. The extension methods build names that start with
 * "*", so they test only object-type grants.
 */
using System;
using System.Linq;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures
{
    /// <summary>
    /// Checks a permission name ("module", "*/objectType", "*/objectType/operation") against the grants of a user.
    /// </summary>
    public class PermissionChecker
    {
        public bool IsGranted(string permissionName, WKPermission permission)
        {
            // A null or empty name is never granted.
            if (string.IsNullOrEmpty(permissionName))
            {
                return false;
            }

            string[] segments = permissionName.Split('/');
            // Four or more segments, as in "a/b/c/d", throw instead of returning false.
            if (segments.Length > 3)
            {
                throw new InvalidOperationException("Task level permissions are not supported: " + permissionName);
            }

            // "*" in the first segment skips the module check entirely.
            if (segments[0] != "*" && !Contains(permission.ModuleGrants, segments[0]))
            {
                return false;
            }

            // With one segment the module check above was the whole test; "*" alone is therefore
            // always granted.
            switch (segments.Length)
            {
                case 1:
                    return true;
                case 2:
                    return Contains(permission.ObjectTypeOperationGrants, segments[1]);
                default:
                    // The two segments are joined back with "/", so the grant must be stored in
                    // that same "objectType/operation" form.
                    return Contains(permission.ObjectTypeOperationGrants, segments[1] + "/" + segments[2]);
            }
        }

        /// <summary>
        /// A null grant list grants nothing. Names are compared ordinally and case-insensitively,
        /// so "document" matches a grant "Document".
        /// </summary>
        private static bool Contains(System.Collections.Generic.IEnumerable<string> grants, string name)
        {
            return grants != null && grants.Any(g => string.Equals(g, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Shortcuts that build the permission names IsGranted expects, so callers do not assemble the
    /// slashes themselves.
    /// </summary>
    public static class PermissionCheckerExtensions
    {
        public static bool CheckModuleGrant(this PermissionChecker checker, string module, WKPermission permission)
        {
            return checker.IsGranted(module, permission);
        }

        public static bool CheckObjectTypeGrant(this PermissionChecker checker, string objectType, WKPermission permission)
        {
            return checker.IsGranted("*/" + objectType, permission);
        }

        public static bool CheckOperationGrant(this PermissionChecker checker, string objectType, string operation, WKPermission permission)
        {
            return checker.IsGranted("*/" + objectType + "/" + operation, permission);
        }
    }
}
