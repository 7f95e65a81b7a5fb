/*
 * Tests Ads against an ads.xml written into the parent folder of the user application data path:
 * ads cycle in file order and wrap, and an entry whose image path leaves the AdsImages folder
 * gives the built-in default ad instead.
 */
using System.IO;
using System.Windows.Forms;
using MailNotifier;
using Xunit;

public class AdsTests
{
	static string folder=Path.GetDirectoryName(Application.UserAppDataPath);

	/// <summary>
	/// Writes a fresh ads.xml, so that Ads fetches none
	/// </summary>
	static void writeAds(params string[] images)
	{
		string xml="<Ads>";
		for (int i=0;i<images.Length;i++)
		{
			xml+="<Ad><Title>Ad "+i+"</Title><URL>http://ad"+i+".example</URL><Description>About ad "+i+"</Description><Image>"+images[i]+"</Image></Ad>";
		}
		File.WriteAllText(Path.Combine(folder,"ads.xml"),xml+"</Ads>");
	}

	[Fact]
	public void AdsTurnThroughTheListAndWrap()
	{
		Directory.CreateDirectory(Path.Combine(folder,"AdsImages"));
		// The image files are empty, because the test only needs them to exist inside AdsImages.
		File.WriteAllText(Path.Combine(folder,"AdsImages","a.gif"),"");
		File.WriteAllText(Path.Combine(folder,"AdsImages","b.gif"),"");
		writeAds("a.gif","b.gif");
		Ads ads=new Ads();
		Assert.Equal("Ad 0",ads.GetCurrentTitle());
		Assert.Equal("http://ad0.example",ads.GetCurrentURL());
		Assert.Equal("About ad 0",ads.GetCurrentDescription());
		Assert.Equal("Ad 1",ads.MoveNext().Title);
		// With two ads, the second MoveNext wraps back to the first.
		Assert.Equal("Ad 0",ads.MoveNext().Title);
	}

	[Fact]
	public void ImageOutsideTheFolderGivesTheDefaultAd()
	{
		writeAds("../x.gif");
		Ads ads=new Ads();
		Assert.Equal("Mail Notifier",ads.GetCurrentTitle());
		Assert.Equal("Register this product",ads.GetCurrentDescription());
		Assert.Equal("Mail Notifier",ads.MoveNext().Title);
	}
}
