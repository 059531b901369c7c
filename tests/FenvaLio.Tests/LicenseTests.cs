// Tests of the licence file rules: demo fallback, MD5 check, and the default licence mode.
using System;
using System.IO;
using FenvaLio.VelroRen;
using Xunit;

namespace FenvaLio.Tests
{
	/// <summary>
	/// These tests use no service fixture. They cover only how VelroRenLicenseReader and
	/// VelroRenLicense behave on a file that does not exist, on bytes that fail the MD5 check, and
	/// in a new licence's default state.
	/// </summary>
	public class LicenseTests
	{
		[Fact]
		public void MissingFileFallsBackToDemo()
		{
			// A fresh Guid under the temp directory gives a path where no file exists. The reader
			// is expected to return a licence that holds the error rather than throw.
			string sFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".lic");

			VelroRenLicense lic = new VelroRenLicenseReader().ReadLicenseFile(sFile);

			Assert.NotNull(lic.LicenseException);
			Assert.True(lic.InitialDemoPeriod > TimeSpan.Zero);
		}

		[Fact]
		public void DataWithWrongMD5IsRejected()
		{
			byte[] baData = new byte[64];
			// The fixed seed gives the same 64 bytes on every run, so the outcome can be repeated.
			new Random(1).NextBytes(baData);

			Assert.Throws<LicenseFileMD5ValidationException>(() => new VelroRenLicenseReader().CreateLicenseFromData(baData));
		}

		[Fact]
		public void FileWithWrongMD5FallsBackToDemo()
		{
			string sFile = Path.GetTempFileName();
			try
			{
				byte[] baData = new byte[64];
				new Random(2).NextBytes(baData);
				File.WriteAllBytes(sFile, baData);

				// Unlike CreateLicenseFromData, ReadLicenseFile is expected to catch the MD5
				// exception and keep it on the licence it returns.
				VelroRenLicense lic = new VelroRenLicenseReader().ReadLicenseFile(sFile);

				Assert.IsType<LicenseFileMD5ValidationException>(lic.LicenseException);
				Assert.True(lic.InitialDemoPeriod > TimeSpan.Zero);
			}
			finally
			{
				File.Delete(sFile);
			}
		}

		[Fact]
		public void NewLicenseHasModeThatLoadLicenseRejects()
		{
			// ServiceFixture sets Mode to Demo itself before it passes a licence to Svc.Init.
			Assert.Equal(VelroRenLicenseMode.Error, new VelroRenLicense().Mode);
		}
	}
}
