/*
 * Answers permission checks from an AppPermissionsData dataset read from XML. The constructor
 * fills a per-instance copy, and LoadPermissionData fills a shared static copy. Both copies are
 * searched the same way by GetPermission: the permission row is found by name, then the assignment
 * row matching the product ID and that permission's ID. A permission with no name row, or no
 * assignment for the product, counts as allowed with a scalar of 0. The Stat methods read whatever
 * LoadPermissionData last loaded, so it must run before them.
 */
using System;
using TORTATOR.Licensing.Management;
using System.IO;
using TORTATOR.Utilities;
using System.Management;
using System.Data;

namespace TORTATOR.Licensing.Management
{
    class AppPermissions
    {
        static string staticProductID = "";
        static AppPermissionsData staticApData = new AppPermissionsData();

        AppPermissionsData apData = new AppPermissionsData();
        string productID = "";

        public AppPermissions(string permissionsData, string productID)
        {
            this.productID = productID;

            StringReader sr = new StringReader(permissionsData);

            apData.ReadXml(sr);
        }

        public static void LoadPermissionData(string productID, string permissionsData)
        {
            staticProductID = productID;

            StringReader sr = new StringReader(permissionsData);

            // Clearing first drops rows from a previous load, so a reload replaces the shared
            // permissions instead of merging into them.
            staticApData.Clear();
            staticApData.ReadXml(sr);
        }

        public static bool StatIsPermitted(string permissionName)
        {
            AppPermissionsData.AppPermissionAssignmentsRow ap = GetPermission(staticApData, staticProductID, permissionName);

            if (ap == null)
                return true; // no entry - allowed

            return ap.IsPermitted;
        }

        public static int StatGetPermissionScalar(string permissionName)
        {
            AppPermissionsData.AppPermissionAssignmentsRow ap = GetPermission(staticApData, staticProductID, permissionName);

            // A missing assignment yields 0, the same value as an explicit scalar of 0.
            if (ap != null)
                return ap.ScalarValue;

            return 0;
        }

        public bool IsPermitted(string permissionName)
        {
            AppPermissionsData.AppPermissionAssignmentsRow ap = GetPermission(apData, productID, permissionName);

            if (ap == null)
                return true; // no entry - allowed

            return ap.IsPermitted;
        }

        public int GetPermissionScalar(string permissionName)
        {
            AppPermissionsData.AppPermissionAssignmentsRow ap = GetPermission(apData, productID, permissionName);

            // Same lookup as StatGetPermissionScalar, but against this instance's own dataset and
            // product ID.
            if (ap != null)
                return ap.ScalarValue;

            return 0;
        }

        private static AppPermissionsData.AppPermissionAssignmentsRow GetPermission(AppPermissionsData apData, string productID, string permissionName)
        {
            AppPermissionsData.AppPermissionsRow ap = apData.AppPermissions.FindByPermissionName(permissionName);

            if (ap == null)
                return null;

            // Doubling single quotes keeps the ID inside the quoted literal of the Select filter,
            // so a'b becomes a''b; a null ID is searched as empty.
            string escapedProductID = (productID ?? "").Replace("'", "''");

            AppPermissionsData.AppPermissionAssignmentsRow[] aps = (AppPermissionsData.AppPermissionAssignmentsRow[])apData.AppPermissionAssignments.Select("ProductID = '" + escapedProductID + "' AND PermissionID = " + ap.PermissionID.ToString());

            // If several assignments match, only the first row Select returns is used.
            if (aps.Length > 0)
                return aps[0];
            else
                return null;
        }
    }
}
