using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Common.Utility;
using Evvanor.Tests.Business;
using Evvanor.VR.Business.Shared;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel;
using Evvanor.VR.ViewModel.AppProducer;
using Evvanor.VR.WebServicesClient.Server;
using Xunit;

namespace Evvanor.Tests.ViewModel
{
    /// <summary>
    /// A user-guide brochure built from its XML description, as BrochuresViewModel builds the patient guide.
    /// </summary>
    public class BrochureTests : IDisposable
    {
        private readonly string path = PathProvider.GetXmlBrochurePath("BrochurePatient.xml");

        public void Dispose()
        {
            File.Delete(path);
        }

        [Fact]
        public void PatientGuideHasTitleContentsAndTextPages()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            new XElement("Brochure", new XAttribute("Name", "#Patient guide"),
                new XElement("TOC", new XAttribute("Level", "First"), new XAttribute("Title", "#Logging in"),
                    new XElement("Page", new XAttribute("Type", "Text"),
                        new XElement("TextSection", new XElement("h1", "#Your login"), new XElement("p", "#Type your login+#and password."))))).Save(path);

            var brochure = new BrochurePatientPrintOutModel("en", new TestDialogService(), new SharedService());

            Assert.IsType<BrochureTitlePrintOutModel>(brochure.Pages[0]);
            Assert.Equal("Patient guide", ((BrochureTitlePrintOutModel)brochure.Pages[0]).Title);
            Assert.IsType<BrochureTOCPrintOutModel>(brochure.Pages[1]);
            var page = Assert.IsType<BrochureScreenWithAnnotationsModel>(brochure.Pages.Last());
            Assert.Equal("Logging in", page.Title);
            Assert.Equal(new[] { "Your login", "Type your login and password." }, page.TopSection.Select(t => t.Text));
            Assert.Equal("Logging in", brochure.TableOfContent.Elements.Single().Name);
        }

        [Fact]
        public void MissingBrochureDescriptionIsReported()
        {
            Assert.ThrowsAny<IOException>(() => new BrochurePatientPrintOutModel("en", new TestDialogService(), new SharedService()));
        }
    }
}
