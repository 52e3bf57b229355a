/*
 * A DataSet with a single table of trial records keyed by product, with typed access to them.
 * AddTrialLicenseRow gets a typed row from NewRow, which goes through NewRowFromBuilder, and fills
 * all three columns before adding it. Count and the indexer give positional access to the rows in
 * the order they were added. Only LastUse can be written through the typed row.
 */
using System;
using System.Data;

namespace TORTATOR.Licensing.Management
{
    /// <summary>
    /// Typed DataSet holding the trial licence record of a product.
    /// </summary>
    class TrialLicenseData : DataSet
    {
        /// <summary>
        /// This field is the same instance that the constructor adds to Tables.
        /// </summary>
        TrialLicenseDataTable tableTrialLicense;

        public TrialLicenseData()
        {
            DataSetName = "TrialLicenseData";

            tableTrialLicense = new TrialLicenseDataTable();
            Tables.Add(tableTrialLicense);
        }

        /// <summary>
        /// The TrialLicense table.
        /// </summary>
        public TrialLicenseDataTable TrialLicense
        {
            get { return tableTrialLicense; }
        }

        /// <summary>
        /// Table of trial licence rows: ProductID, ExpirationDate, LastUse.
        /// </summary>
        public class TrialLicenseDataTable : DataTable
        {
            public TrialLicenseDataTable()
                : base("TrialLicense")
            {
                // No primary key is set, so one product can have several rows, and reading by
                // index returns them in the order they were added.
                Columns.Add("ProductID", typeof(string));
                Columns.Add("ExpirationDate", typeof(DateTime));
                Columns.Add("LastUse", typeof(DateTime));
            }

            public int Count
            {
                get { return Rows.Count; }
            }

            public TrialLicenseRow this[int index]
            {
                // DataRowCollection throws IndexOutOfRangeException for an index outside 0 to
                // Count - 1.
                get { return (TrialLicenseRow)Rows[index]; }
            }

            public TrialLicenseRow AddTrialLicenseRow(string productID, DateTime expirationDate, DateTime lastUse)
            {
                TrialLicenseRow row = (TrialLicenseRow)NewRow();
                // ItemArray assigns values in column order, so this array must follow the column
                // order set in the constructor. The row is filled before Rows.Add, so it enters
                // the table complete.
                row.ItemArray = new object[] { productID, expirationDate, lastUse };
                Rows.Add(row);

                return row;
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new TrialLicenseRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(TrialLicenseRow);
            }
        }

        /// <summary>
        /// A row of the TrialLicense table.
        /// </summary>
        public class TrialLicenseRow : DataRow
        {
            internal TrialLicenseRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public string ProductID
            {
                get { return (string)this["ProductID"]; }
            }

            public DateTime ExpirationDate
            {
                // The casts throw InvalidCastException when a cell holds DBNull.
                get { return (DateTime)this["ExpirationDate"]; }
            }

            public DateTime LastUse
            {
                get { return (DateTime)this["LastUse"]; }
                // Writing to a row that is already in the table marks the row Modified until
                // AcceptChanges is called.
                set { this["LastUse"] = value; }
            }
        }
    }
}
