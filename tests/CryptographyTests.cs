/*
 * Tests the Hash, Symmetric and Asymmetric wrappers: a fixed MD5 digest, a round trip through one
 * Symmetric instance, and RSA encryption with a copied public key.
 */
using Allera.Cryptography;
using Xunit;

public class CryptographyTests
{
	[Fact]
	public void HashGivesKnownMd5Digest()
	{
		Assert.Equal("XUFAKrxLKna5cZ2REBfFkg==",new Hash(Hash.HashType.MD5).HashText("hello"));
	}

	[Fact]
	public void SymmetricDecryptsItsOwnCiphertextOnly()
	{
		Symmetric symm=new Symmetric(Symmetric.SymmetricType.Rijndael);
		Assert.Equal("secret text",symm.Decrypt(symm.Encrypt("secret text")));
		// Text the instance did not encrypt decrypts to an empty string rather than throwing.
		Assert.Equal("",symm.Decrypt("bm90IGl0cyBjaXBoZXJ0ZXh0"));
	}

	[Fact]
	public void AsymmetricDecryptsWhatItsPublicKeyEncrypted()
	{
		Asymmetric owner=new Asymmetric(Asymmetric.AsymmetricType.RSA);
		Asymmetric sender=new Asymmetric(Asymmetric.AsymmetricType.RSA);
		sender.PublicKeyXml=owner.PublicKeyXml;
		Assert.Equal("hello",owner.Decrypt(sender.Encrypt("hello",false),false));
	}
}
