/*
 * Keeps a rotating list of ads read from ads.xml, which sits in the parent of the per-user
 * application data folder, and caches each ad's image in an AdsImages folder there. The
 * constructor calls load. If loading fails for any reason, load falls back to one built-in ad and
 * calls Update. Update downloads a fresh ads.xml when the file is missing or more than three days
 * old, then runs load again. The shared index field is the cursor read by the GetCurrent methods
 * and advanced by MoveNext.
 */
using System;
using System.Net;
using System.Xml;
using System.IO;
using System.Windows.Forms;

namespace MailNotifier
{
    public class Ads
    {
        public class AdsInfo
        {
            public String Title;
            public String URL;
            public String Description;
            public String Image;
        }
        /// <summary>
        /// Filled by load. The cursor is reset to 0 on every load.
        /// </summary>
        AdsInfo[] ads;
        int index;

        void load()
        {
            string path = Application.UserAppDataPath;
            // Moves up one level from UserAppDataPath, so ads.xml and AdsImages live in its parent
            // folder.
            path = Path.GetDirectoryName(path);
            string ImagesPath = Path.Combine(path, "AdsImages");
            if (Directory.Exists(ImagesPath) == false)
            {
                Directory.CreateDirectory(ImagesPath);
            }
            string FilePath = Path.Combine(path, "ads.xml");

            XmlDocument doc = new XmlDocument();
            Boolean bSave = false;
            index = 0;
            
            try
            {
                doc.Load(FilePath);

                // Each child of the root Ads element is one ad and needs Title, URL, Description
                // and Image elements. A missing element leads to a null access, which ends in the
                // fallback catch.
                ads = new AdsInfo[doc["Ads"].ChildNodes.Count];
                for (Int32 i = 0; i < doc["Ads"].ChildNodes.Count; i++)
                {
                    ads[i] = new AdsInfo();
                    ads[i].Title = doc["Ads"].ChildNodes[i]["Title"].InnerText;
                    ads[i].URL = doc["Ads"].ChildNodes[i]["URL"].InnerText;
                    ads[i].Description = doc["Ads"].ChildNodes[i]["Description"].InnerText;
                    ads[i].Image = doc["Ads"].ChildNodes[i]["Image"].InnerText;

                    Boolean bDeleteFile = false;
                    try
                    {
                        // The Update attribute is optional. If it is absent or does not parse, the
                        // flag stays false.
                        bDeleteFile = Boolean.Parse(doc["Ads"].ChildNodes[i]["Image"].Attributes["Update"].Value);
                    }
                    catch { }

                    String FileName = Path.Combine(ImagesPath, ads[i].Image);
                    // Rejects image names that resolve outside the images folder, for example one
                    // starting with "..\". The throw reaches the outer catch, so the whole list is
                    // replaced by the fallback ad.
                    if (IsInsideFolder(ImagesPath, FileName) == false)
                    {
                        throw new InvalidDataException("Image path is outside the images folder");
                    }
                    String ImagesURL = "http://www.downloads.example/Images/Ads/" + ads[i].Image;
                    
                    try 
                    {
                        // A true flag forces a fresh download: the cached file is deleted and the
                        // attribute is reset to False. The document is then saved so the deletion
                        // happens only once.
                        if (bDeleteFile)
                        {
                            File.Delete(FileName);
                            doc["Ads"].ChildNodes[i]["Image"].Attributes["Update"].Value = false.ToString();
                            bSave = true;
                        }
                    }
                    catch { }

                    // Downloads the image only when it is not already cached.
                    if (File.Exists(FileName) == false)
                    {
                        DownloadFile(new Uri(ImagesURL), FileName);
                    }

                    // From here on, Image holds the full local path instead of the file name from
                    // the XML.
                    ads[i].Image = FileName;
                }

                if (bSave == true)
                {
                    doc.Save(FilePath);
                }
            }
            catch
            {
                ads = new AdsInfo[1];
                ads[0] = new AdsInfo();
                ads[0].Title = "Mail Notifier";
                ads[0].URL = "http://www.vendor.example";
                ads[0].Description = "Register this product";
                ads[0].Image = Path.Combine(ImagesPath, "MailNotifier.gif");

                // Tries to fetch and reload a newer ads.xml. The fallback ad stays in place if
                // that fails.
                Update();
            }
        }

        public Ads()
        {
            load();
        }

        public AdsInfo GetAds(int Index)
        {
            return ads[Index];
        }

        public AdsInfo GetCurrentAds()
        {
            return ads[index];
        }

        /// <summary>
        /// Wraps around to the start: with 3 ads, index 2 becomes 3 and then 0.
        /// </summary>
        public AdsInfo MoveNext()
        {
            index++;
            index %= ads.Length;
            return ads[index];
        }

        public string GetCurrentTitle()
        {
            return ads[index].Title;
        }

        public String GetCurrentURL()
        {
            return ads[index].URL;
        }

        public String GetCurrentDescription()
        {
            return ads[index].Description;
        }
        
        /// <summary>
        /// Returns false if anything throws. It returns true otherwise, including when no download
        /// was needed.
        /// </summary>
        public Boolean Update()
        {
            try
            {
                String path = Application.UserAppDataPath;
                path = Path.GetDirectoryName(path);
                path = Path.Combine(path, "ads.xml");

                FileInfo fi = new FileInfo(path);
                TimeSpan ts = DateTime.Now.Subtract(fi.LastWriteTime);

                // Refreshes when the file is older than three days or does not exist. For example,
                // a file written 4 days ago gives a TotalDays of about 4, so it is downloaded
                // again.
                if (ts.TotalDays > 3 || File.Exists(path) == false)
                {
                    Uri serverUri = new Uri("http://www.downloads.example");
                    Uri fileUri = new Uri(serverUri, "ads.xml", true);

                    DownloadFile(fileUri, path);
                    load();
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        private static Boolean IsInsideFolder(String folder, String file)
        {
            // Appends a trailing separator so that a sibling folder such as "AdsImagesOld" does
            // not count as inside "AdsImages".
            String baseFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(file).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        private void DownloadFile(Uri fileUri, String outputFile)
        {
            // Download the file
            WebClient webClient = new WebClient();
            webClient.UseDefaultCredentials = false;
            // Writes straight to outputFile, replacing any existing file there.
            webClient.DownloadFile(fileUri.AbsoluteUri, outputFile);
        }
    }
}
