using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// e-Documents (Nastavitve → e-Dokumenti, Blagajna → Knjiga I-RAČ export e-SLOG): an invoice stored
// on the service is written as a signed e-SLOG invoice to the settings' Panteon (e-SLOG) folder
// and, with its bank envelope, to the Halcom folder; without a folder or a certificate the export
// is refused.
[Collection("Main")]
public class DocBoxTests : MainTests
{
    const string SUBJECT = "CN=WellaRix e-SLOG test";

    public DocBoxTests(MainSession pMain) : base(pMain)
    {
    }

    // A self-signed signing certificate (openssl) in the current user's "My" store.
    static X509Certificate2 Certificate()
    {
        string sDir = StandIns.TempFolder("wrxcert");
        string sPfx = Path.Combine(sDir, "c.pfx");
        foreach (string sArgs in new[] {
            "req -x509 -newkey rsa:2048 -nodes -days 30 -subj \"/CN=WellaRix e-SLOG test\" -keyout " + sDir + "/k.pem -out " + sDir + "/c.pem",
            "pkcs12 -export -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -passout pass:t -inkey " + sDir + "/k.pem -in " + sDir + "/c.pem -out " + sPfx })
        {
            Process p = Process.Start(new ProcessStartInfo("openssl", sArgs) { UseShellExecute = false, RedirectStandardError = true });
            p.StandardError.ReadToEnd();
            p.WaitForExit();
        }
        X509Certificate2 pCertificate = new X509Certificate2(sPfx, "t", X509KeyStorageFlags.Exportable);
        // Mono's store keeps a certificate's key in the key container named by the hash of its
        // signed part (the way certmgr -importKey installs one).
        byte[] aRaw = pCertificate.RawData;
        int iStart = 2 + ((aRaw[1] & 0x80) != 0 ? aRaw[1] & 0x7f : 0);
        int iLength = aRaw[iStart + 1] & 0x7f, iHeader = 2;
        if ((aRaw[iStart + 1] & 0x80) != 0)
        {
            iHeader += iLength;
            iLength = 0;
            for (int i = 0; i < (aRaw[iStart + 1] & 0x7f); i++)
                iLength = iLength * 256 + aRaw[iStart + 2 + i];
        }
        byte[] aHash = SHA256.Create().ComputeHash(aRaw, iStart, iHeader + iLength);
        RSACryptoServiceProvider pKey = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = BitConverter.ToString(aHash).Replace("-", "") });
        pKey.ImportParameters(((RSA)pCertificate.PrivateKey).ExportParameters(true));
        pKey.PersistKeyInCsp = true;
        X509Store pStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        pStore.Open(OpenFlags.ReadWrite);
        pStore.RemoveRange(pStore.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, SUBJECT, false));
        pStore.Add(pCertificate);
        pStore.Close();
        return pCertificate;
    }

    // Sets the page's fields as the user would (each change saves Options/DocBox).
    CPageDocBoxSettings Settings(string sCertificate, string sESlogFolder, string sHalcomFolder)
    {
        CPageDocBoxSettings pPage = Assert.IsType<CPageDocBoxSettings>(m_pMain.OpenMenu("Settings", "e-Dokumenti"));
        MainSession.On(pPage, () =>
        {
            pPage.m_pEnabled.Checked = true;
            pPage.m_pCertificate.m_pValue = sCertificate;
            pPage.m_pPanteonFileFolder.m_pValue = sESlogFolder;
            pPage.m_pHalcomFileFolder.m_pValue = sHalcomFolder;
            return true;
        });
        return pPage;
    }

    // A company (issuer) with bank data, a buyer and a booked invoice of one line: 2 x 6.10 at 22 %.
    string Invoice(string sDocument)
    {
        m_pMain.Send("<AddCountry sCountry=\"SI\" sTitle=\"Slovenija\"/>");
        string sRegion = m_pMain.Send("<AddRegion sTitle=\"Regija e\" sCurrency=\"EUR\"/>")["Region"].GetAttribute("iRegion");
        string sCompany = m_pMain.Send("<AddCompany sTitle=\"Izdajatelj d.o.o.\" sAddress=\"Glavna 1\" sPost=\"1000\" sCity=\"Ljubljana\" sCountry=\"SI\" sId=\"SI12345679\" iStatus=\"1\" sRegisterNumber=\"1234567000\" sBankAccount=\"SI74029000000001234\" sBankBic=\"LJBASI2X\"/>")["Company"].GetAttribute("iCompany");
        string sOffice = m_pMain.Send("<AddOffice sTitle=\"Izdajatelj PE\" iCompany=\"" + sCompany + "\" iRegion=\"" + sRegion + "\"/>")["Office"].GetAttribute("iOffice");
        string sCashier = m_pMain.Send("<AddCashier sTitle=\"Izdajatelj BL\" sId=\"BL8\" iCompany=\"" + sCompany + "\" iOffice=\"" + sOffice + "\"/>")["Cashier"].GetAttribute("iCashier");
        string sPartner = m_pMain.Send("<AddPartner sCipher=\"K1\" sTitle=\"Kupec d.d.\" sAddress=\"Stranska 2\" sPost=\"2000\" sCity=\"Maribor\" sCountry=\"SI\" sId=\"SI76543218\" iStatus=\"1\" sBankAccount=\"SI40061000000005678\" sBankBic=\"BAKOSI2X\"/>")["Partner"].GetAttribute("iPartner");
        m_pMain.Send("<AddDocument iType=\"1\" iStatus=\"3\" bBooked=\"true\" iCompany=\"" + sCompany + "\" iOffice=\"" + sOffice + "\" iCashier=\"" + sCashier +
            "\" sDocument=\"" + sDocument + "\" pCreated=\"2026-04-07T09:30:00\" iTotal=\"12.20\" iTotalNett=\"10\" iPartner=\"" + sPartner + "\">" +
            "<Partner iPartner=\"" + sPartner + "\" sCipher=\"K1\" sTitle=\"Kupec d.d.\" sId=\"SI76543218\" iStatus=\"1\"/>" +
            "<Item iItem=\"1\" sCipher=\"ES1\" sTitle=\"Storitev ES\" sUnit=\"kos\" iAmount=\"2\" iValue=\"6.10\" iOriginalValue=\"6.10\" iOutputTaxPercent=\"22\" iOutputTaxTotal=\"2.20\" iTotalNett=\"10\" iTotal=\"12.20\" iDiscountTotal=\"0\"/>" +
            "<Payment iPayment=\"1\" iType=\"0\" sTitle=\"Gotovina\" iValue=\"12.20\"/></AddDocument>");
        return sCompany;
    }

    // Chooses the company and April 7, 2026 on Knjiga I-RAČ and starts the e-SLOG export.
    void Export(string sCompany)
    {
        CPageBookReceipts pPage = Assert.IsType<CPageBookReceipts>(m_pMain.OpenMenu("Cashier", "Knjiga I-RAČ"));
        MainSession.On(pPage, () =>
        {
            pPage.m_pCompany.m_pValue = int.Parse(sCompany);
            pPage.m_pFromDate.Value = pPage.m_pToDate.Value = new DateTime(2026, 4, 7);
            pPage.m_pExportType.m_pValue = CPageBookReceipts.PrintType.ExportESlog;
            return true;
        });
        m_pMain.Window.BeginInvoke((Action)(() => pPage.m_pExport.RaiseSubmit()));
        // The book page is shared with the other tests: no export type is chosen afterwards.
        m_pMain.Window.BeginInvoke((Action)(() => pPage.m_pExportType.m_pValue = null));
    }

    string ErrorBox()
    {
        Form pBox = null;
        MainSession.WaitFor(() => (pBox = m_pMain.On(() =>
        {
            foreach (Form p in Application.OpenForms)
                if (p.GetType().Name.Contains("MessageBox") && p.Visible)
                    return p;
            return (Form)null;
        })) != null, "error box");
        return m_pMain.On(() =>
        {
            FieldInfo pField = pBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            string s = pField == null ? pBox.Text : pField.GetValue(pBox) as string;
            pBox.Close();
            return s;
        });
    }

    static string Value(XmlDocument pXml, string sPath)
    {
        XmlNamespaceManager pNs = new XmlNamespaceManager(pXml.NameTable);
        pNs.AddNamespace("e", "http://www.gzs.si/shemas/eslog/racun/1.6");
        pNs.AddNamespace("v", "http://www.zbs-giz.si/eRacun/envelope");
        return pXml.SelectSingleNode(sPath, pNs).InnerText;
    }

    [Fact]
    public void InvoiceWrittenAsSignedESlogAndHalcomEnvelope()
    {
        X509Certificate2 pCertificate = Certificate();
        string sESlog = StandIns.TempFolder("wrxeslog"), sHalcom = StandIns.TempFolder("wrxhalcom");
        CPageDocBoxSettings pSettings = Settings(SUBJECT, sESlog, sHalcom);
        Assert.Contains(SUBJECT, MainSession.On(pSettings, () => { string s = ""; foreach (CComboBoxItem p in pSettings.m_pCertificate.Items) s += p.m_pValue + ";"; return s; }));
        string sCompany = Invoice("ES-2026-1");

        Export(sCompany);
        string sEnvelopeFile = Path.Combine(sHalcom, "ES-2026-1.env.xml");
        MainSession.WaitFor(() => File.Exists(sEnvelopeFile) && new FileInfo(sEnvelopeFile).Length > 0, "e-SLOG and envelope files");

        XmlDocument pESlog = new XmlDocument { PreserveWhitespace = true };
        pESlog.Load(Path.Combine(sESlog, "ES-2026-1.xml"));
        Assert.Equal("ES-2026-1", Value(pESlog, "//e:GlavaRacuna/e:StevilkaRacuna"));
        Assert.Equal("2026-04-07T09:30:00", Value(pESlog, "//e:DatumiRacuna[e:VrstaDatuma='137']/e:DatumRacuna"));
        Assert.Equal("EUR", Value(pESlog, "//e:Valuta/e:KodaValute"));
        Assert.Equal("SI12345679", Value(pESlog, "//e:PodatkiPodjetja[e:NazivNaslovPodjetja/e:VrstaPartnerja='II']/e:ReferencniPodatkiPodjetja[e:VrstaPodatkaPodjetja='VA']/e:PodatekPodjetja"));
        Assert.Equal("Kupec d.d.", Value(pESlog, "//e:PodatkiPodjetja[e:NazivNaslovPodjetja/e:VrstaPartnerja='BY']/e:NazivNaslovPodjetja/e:NazivPartnerja/e:NazivPartnerja1"));
        Assert.Equal("Storitev ES", Value(pESlog, "//e:PostavkeRacuna/e:OpisiArtiklov/e:OpisArtikla/e:OpisArtikla1"));
        Assert.Equal("2", Value(pESlog, "//e:PostavkeRacuna/e:KolicinaArtikla/e:Kolicina"));
        Assert.Equal("22", Value(pESlog, "//e:PovzetekDavkovRacuna/e:DavkiRacuna/e:OdstotekDavka"));
        Assert.Equal("2.20", Value(pESlog, "//e:PovzetekDavkovRacuna/e:ZneskiDavkov[e:VrstaZneskaDavka='124']/e:ZnesekDavka"));
        Assert.Equal("10.00", Value(pESlog, "//e:PovzetekZneskovRacuna/e:ZneskiRacuna[e:VrstaZneska='125']/e:ZnesekRacuna"));
        Assert.Equal("12.20", Value(pESlog, "//e:PovzetekZneskovRacuna/e:ZneskiRacuna[e:VrstaZneska='86']/e:ZnesekRacuna"));
        SignedXml pSigned = new SignedXml(pESlog);
        pSigned.LoadXml((XmlElement)pESlog.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
        Assert.True(pSigned.CheckSignature(pCertificate, true));
        Assert.Equal(File.ReadAllBytes(Path.Combine(sESlog, "ES-2026-1.xml")), File.ReadAllBytes(Path.Combine(sHalcom, "ES-2026-1.xml")));

        XmlDocument pEnvelope = new XmlDocument();
        pEnvelope.Load(sEnvelopeFile);
        Assert.Equal("ES-2026-1", Value(pEnvelope, "//v:doc_data/v:external_doc_id"));
        Assert.Equal("SI74029000000001234", Value(pEnvelope, "//v:payment_data/v:creditor/v:creditor_account"));
        Assert.Equal("BAKOSI2XXXX", Value(pEnvelope, "//v:payment_data/v:debtor/v:debtor_agent"));
        Assert.Equal("12.20", Value(pEnvelope, "//v:payment_data/v:amount"));
        Assert.Equal("EUR", Value(pEnvelope, "//v:payment_data/v:currency"));
        Assert.Equal("ES-2026-1.xml", Value(pEnvelope, "//v:attachments/v:attachment"));
    }

    [Fact]
    public void ExportNeedsFolderAndCertificate()
    {
        Certificate();
        string sCompany = Invoice("ES-2026-2");

        Settings(SUBJECT, "", "");
        Export(sCompany);
        Assert.Equal("Mapa za shranjevanje datotek ni nastavljena.", ErrorBox());

        string sESlog = StandIns.TempFolder("wrxeslog");
        Settings(null, sESlog, "");
        Export(sCompany);
        Assert.Equal("Certifikat za podpisovanje dokumentov ni izbran ali ga ni med digitalnimi potrdili.", ErrorBox());
        Assert.Empty(Directory.GetFiles(sESlog));
    }
}
