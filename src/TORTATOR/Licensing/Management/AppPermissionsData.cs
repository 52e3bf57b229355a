/*
 * An in-memory DataSet with two tables: named permissions, and per-product assignments of those
 * permissions. The constructor creates both tables and adds them to Tables. Each table overrides
 * NewRowFromBuilder and GetRowType, so rows created through NewRow or by loading data come back as
 * the typed row classes. Their properties cast the column values. A permission can be looked up
 * only by name, through the primary key. No relation ties the two tables together, so assignments
 * refer to permissions by matching PermissionID value only.
 */
using System;
using System.Data;

namespace TORTATOR.Licensing.Management
{
    /// <summary>
    /// Typed DataSet holding the permissions and their assignments to products.
    /// </summary>
    class AppPermissionsData : DataSet
    {
        /// <summary>
        /// These fields hold the same instances that sit in Tables, so the properties return what
        /// Tables["AppPermissions"] and Tables["AppPermissionAssignments"] return.
        /// </summary>
        AppPermissionsDataTable tableAppPermissions;
        AppPermissionAssignmentsDataTable tableAppPermissionAssignments;

        public AppPermissionsData()
        {
            DataSetName = "AppPermissionsData";

            tableAppPermissions = new AppPermissionsDataTable();
            Tables.Add(tableAppPermissions);

            tableAppPermissionAssignments = new AppPermissionAssignmentsDataTable();
            Tables.Add(tableAppPermissionAssignments);
        }

        /// <summary>
        /// The AppPermissions table.
        /// </summary>
        public AppPermissionsDataTable AppPermissions
        {
            get { return tableAppPermissions; }
        }

        /// <summary>
        /// The AppPermissionAssignments table.
        /// </summary>
        public AppPermissionAssignmentsDataTable AppPermissionAssignments
        {
            get { return tableAppPermissionAssignments; }
        }

        /// <summary>
        /// Table of permissions: PermissionID, PermissionName (the key).
        /// </summary>
        public class AppPermissionsDataTable : DataTable
        {
            public AppPermissionsDataTable()
                : base("AppPermissions")
            {
                // PermissionID is not part of the key, so two permissions may share an ID.
                Columns.Add("PermissionID", typeof(int));
                DataColumn permissionName = Columns.Add("PermissionName", typeof(string));

                // With the name as the primary key, names must be unique and non-null, and adding
                // a duplicate name throws ConstraintException. The key also lets Rows.Find search
                // by name.
                PrimaryKey = new DataColumn[] { permissionName };
            }

            public AppPermissionsRow FindByPermissionName(string permissionName)
            {
                // Rows.Find returns null when no name matches, and the cast lets that null through
                // to the caller.
                return (AppPermissionsRow)Rows.Find(permissionName);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                // NewRow goes through this override, so every row in this table is an
                // AppPermissionsRow and the cast in FindByPermissionName holds.
                return new AppPermissionsRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(AppPermissionsRow);
            }
        }

        /// <summary>
        /// Table of permission assignments: ProductID, PermissionID, IsPermitted, ScalarValue.
        /// </summary>
        public class AppPermissionAssignmentsDataTable : DataTable
        {
            public AppPermissionAssignmentsDataTable()
                : base("AppPermissionAssignments")
            {
                // This table has no primary key, so the same product and permission pair may
                // appear more than once.
                Columns.Add("ProductID", typeof(string));
                Columns.Add("PermissionID", typeof(int));
                Columns.Add("IsPermitted", typeof(bool));
                Columns.Add("ScalarValue", typeof(int));
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new AppPermissionAssignmentsRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(AppPermissionAssignmentsRow);
            }
        }

        /// <summary>
        /// A row of the AppPermissions table.
        /// </summary>
        public class AppPermissionsRow : DataRow
        {
            internal AppPermissionsRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public int PermissionID
            {
                // The cast throws InvalidCastException when the cell holds DBNull, for example in
                // a row added without a PermissionID.
                get { return (int)this["PermissionID"]; }
            }
        }

        /// <summary>
        /// A row of the AppPermissionAssignments table.
        /// </summary>
        public class AppPermissionAssignmentsRow : DataRow
        {
            internal AppPermissionAssignmentsRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public bool IsPermitted
            {
                // Throws InvalidCastException when the cell holds DBNull.
                get { return (bool)this["IsPermitted"]; }
            }

            public int ScalarValue
            {
                // Throws InvalidCastException when the cell holds DBNull.
                get { return (int)this["ScalarValue"]; }
            }
        }
    }
}
