/*
 * Exercises LicenseManager's key check, its named lock and its trial file. It also exercises
 * AppPermissions read from an XML string, both through an instance and through the static calls.
 * The permission XML grants one permission to the product under test, refuses one, and assigns the
 * third only to another product.
 */
using System;
using System.IO;
using TORTATOR.Licensing.Management;
using Xunit;

namespace TORTATOR.Tests
{
    public class LicensingTests
    {
        public class LicenseManagerTests
        {
            [Fact]
            public void MadeUpKeyIsNotAValidLicense()
            {
                // A made-up key fails both IsValidLicense and GetLicenseInfo(...).Valid.
                Assert.False(LicenseManager.IsValidLicense("LicTestKey", "user", "ABCDE-FGHIJ-KLMNO-PQRST"));
                Assert.False(LicenseManager.GetLicenseInfo("LicTestKey", "user", "ABCDE-FGHIJ-KLMNO-PQRST").Valid);
            }

            [Fact]
            public void LockLicenseIsRefusedWhileHeld()
            {
                // A second LockLicense on the same name is refused while the first is held. The
                // finally block unlocks, so later runs can lock again.
                Assert.True(LicenseManager.LockLicense("LicTestLock", "KEY", false));
                try
                {
                    Assert.False(LicenseManager.LockLicense("LicTestLock", "KEY", false));
                }
                finally
                {
                    LicenseManager.UnlockLicense();
                }
            }

            [Fact]
            public void StartTrialWritesAFileTheTrialChecksCannotRead()
            {
                string file = "c:\\recycler\\LicTestTrial.dat";
                try
                {
                    // StartTrial writes the trial file at once. Yet for the same name,
                    // GetTrialExpiration yields DateTime.MinValue and HasTrialExpired reports
                    // true, although the given end is five days away.
                    LicenseManager.StartTrial(DateTime.Now.AddDays(5), "LicTestTrial");
                    Assert.True(File.Exists(file));
                    Assert.Equal(DateTime.MinValue, LicenseManager.GetTrialExpiration("LicTestTrial"));
                    Assert.True(LicenseManager.HasTrialExpired("LicTestTrial"));
                }
                finally
                {
                    // The file is removed even when an assert fails, so a later run starts without
                    // it.
                    File.Delete(file);
                }
            }
        }

        public class AppPermissionsTests
        {
            static string Permission(int id, string name)
            {
                return "<AppPermissions><PermissionID>" + id + "</PermissionID><PermissionName>" + name + "</PermissionName></AppPermissions>";
            }

            static string Assignment(string productID, int id, bool permitted, int scalar)
            {
                return "<AppPermissionAssignments><ProductID>" + productID + "</ProductID><PermissionID>" + id
                    + "</PermissionID><IsPermitted>" + (permitted ? "true" : "false") + "</IsPermitted><ScalarValue>" + scalar
                    + "</ScalarValue></AppPermissionAssignments>";
            }

            // Record refused and Lines granted (scalar 4) to the product; Video refused only to another product.
            static string Xml(string productID)
            {
                return "<AppPermissionsData>" + Permission(1, "Record") + Permission(2, "Lines") + Permission(3, "Video")
                    + Assignment(productID, 1, false, 0) + Assignment(productID, 2, true, 4) + Assignment("Other", 3, false, 7)
                    + "</AppPermissionsData>";
            }

            [Fact]
            public void InstanceReadsPermissionsFromXml()
            {
                AppPermissions ap = new AppPermissions(Xml("LicTestPerm"), "LicTestPerm");

                Assert.False(ap.IsPermitted("Record"));
                Assert.True(ap.IsPermitted("Lines"));
                // Video is refused only to product Other, so for this product it counts as
                // permitted: a permission with no assignment for the product is allowed.
                Assert.True(ap.IsPermitted("Video"));
                // The scalar comes from the product's own assignment, which is 4 for Lines.
                Assert.Equal(4, ap.GetPermissionScalar("Lines"));
            }

            [Fact]
            public void StaticCallsReadPermissionsFromXml()
            {
                // LoadPermissionData sets the product and the XML that the Stat calls then read,
                // so it must be called first.
                AppPermissions.LoadPermissionData("LicTestStat", Xml("LicTestStat"));

                Assert.False(AppPermissions.StatIsPermitted("Record"));
                Assert.True(AppPermissions.StatIsPermitted("Lines"));
                Assert.True(AppPermissions.StatIsPermitted("Video"));
                Assert.Equal(4, AppPermissions.StatGetPermissionScalar("Lines"));
            }
        }
    }
}
