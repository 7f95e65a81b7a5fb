/*
 * Tests registration storage and checks: RegFile writes the name and code to reg.key under the
 * common application data folder, ProductActivation must still refuse a code not issued for this
 * machine, and the hardware code must be non-blank and stable.
 */
using System.IO;
using System.Windows.Forms;
using MailNotifier;
using Xunit;

public class RegistrationTests
{
	[Fact]
	public void RegFileKeepsTheInfoAndTheCheckRefusesAMadeUpCode()
	{
		string regKey=Path.Combine(Path.GetDirectoryName(Application.CommonAppDataPath),"reg.key");
		File.Delete(regKey);
		Assert.False(new ProductActivation().IsRegistered());
		Assert.True(RegFile.setRegisterInfo("Jane Doe","AAAAAAAAAAAAAAAAAAAAAA=="));
		Assert.Equal("Jane Doe",RegFile.getCustomerName());
		Assert.Equal("AAAAAAAAAAAAAAAAAAAAAA==",RegFile.getActivationCode());
		Assert.False(new ProductActivation().IsRegistered());
		File.Delete(regKey);
	}

	[Fact]
	public void HardwareCodeIsReadAndStaysTheSame()
	{
		string code=new ProductActivation().getHardwareCode();
		Assert.NotEqual("",code.Trim());
		Assert.Equal(code,new ProductActivation().getHardwareCode());
	}
}
