/*
 * Builds a brochure page by page through the base print-out model and, when generateToXml is set,
 * mirrors every added title, section and page into an XDocument tree. The document is created
 * empty in generating mode or loaded from XmlBrochurePath otherwise, and SaveXml writes it back to
 * that path. In generating mode the title call must come first, because it adds the Brochure
 * element that becomes the root. First-level TOC elements then hang off the root, deeper levels
 * hang off the last child at each level, and pages go under LastAddedXmlSection. A page-creating
 * method can also be run by name through reflection in TryInvokeCreatePageMethod.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.PrintOuts.BrochuresPrintOutModels.BrochureFromXmlProviders;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel
{
    public abstract class BrochureFromXml : BrochureScreenShotPrintOutModel
    {
        #region Fields

        /// <summary>
        /// Backing field for XmlBrochure; stays null until first read, then holds either a new
        /// empty document or the one loaded from XmlBrochurePath.
        /// </summary>
        protected XDocument _brochureXml;
        /// <summary>
        /// When true, the overrides below skip translation and image-file lookup and also append
        /// matching XML elements; when false they behave exactly as the base class does.
        /// </summary>
        protected bool generateToXml;
        /// <summary>
        /// Element that new pages are appended to; it is set to each newly added TOC element and
        /// lazily defaults to the document root.
        /// </summary>
        protected XElement _lastAddedXmlSection;

        #endregion

        #region Properties
        /// <summary>
        /// File the brochure XML is loaded from when not generating, and the file SaveXml writes
        /// to.
        /// </summary>
        protected abstract string XmlBrochurePath { get; }

        #endregion

        public BrochureFromXml(string language, IDialogService dialogService, ISharedService sharedService, Brochure brochure = null, XElement xBrochuresData = null) : base(language, dialogService, sharedService, brochure, xBrochuresData)
        {
        }

        public XDocument XmlBrochure
        {
            get
            {
                // Created only once; later reads return the same instance until the setter
                // replaces it.
                if (_brochureXml == null)
                {
                    if(generateToXml)
                    {
                        // A fresh XDocument has no root element, so Root stays null until
                        // AddXmlTitle adds the Brochure element.
                        _brochureXml = new XDocument();
                    }
                    else
                    {
                        // SetLineInfo keeps line and column positions on the loaded nodes,
                        // readable through IXmlLineInfo.
                        _brochureXml = XDocument.Load(XmlBrochurePath, LoadOptions.SetLineInfo);
                    }
                }
                return _brochureXml;
            }
            set
            {
                _brochureXml = value;
            }
        }

        #region Methods
        /// <summary>
        /// Runs a page-creating method by name and wraps any failure in an ArgumentException that
        /// names the method and parameter, with the original exception as inner. Failures include a
        /// missing method, a wrong parameter count, an exception thrown inside the method, or a
        /// result that is not a ScreenShotPage.
        /// </summary>
        public ScreenShotPage TryInvokeCreatePageMethod(string functionName, string parameter)
        {
            try
            {
                return InvokeCreatePageMethod(functionName, parameter);
            }
            catch (Exception ex)
            {
                throw new ArgumentException(string.Format("Incorrect parameters during creating method: {0}, parameter: {1}",
                    functionName, parameter), ex);
            }
        }

        protected virtual ScreenShotPage InvokeCreatePageMethod(string methodName, string parameter)
        {
            // The lookup is on the runtime type, so the target must be a non-public instance
            // method visible there that takes one string. GetMethod returns null when nothing
            // matches, which makes Invoke throw. Overloads with the same name make GetMethod throw
            // AmbiguousMatchException.
            return (ScreenShotPage)GetType().GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this, new object[] { parameter });
        }

        protected XElement LastAddedXmlSection
        {
            get
            {
                // Checked again on every read while null: a read before the root exists returns
                // null and caches nothing, and once the title has been added the root is cached.
                if(_lastAddedXmlSection == null)
                {
                    _lastAddedXmlSection = XmlBrochure.Root;
                }
                return _lastAddedXmlSection;
            }
            set
            {
                _lastAddedXmlSection = value;
            }
        }

        /// <summary>
        /// In generating mode the bare image name is returned with no language prefix and no
        /// file-existence check.
        /// </summary>
        protected override string PathToImageByLanguage(string imageName)
        {
            if(generateToXml)
            {
                return imageName;
            }
            return base.PathToImageByLanguage(imageName);
        }

        public override TextImage GetImageForBrochure(string imageNames)
        {
            if (generateToXml)
            {
                // The bare name takes the place of the full path that the base would resolve
                // through PathToImageByLanguage.
                return new TextImage("", imageNames);
            }
            return base.GetImageForBrochure(imageNames);
        }

        public override string GetBrochureText(string text)
        {
            if (generateToXml)
            {
                // Text is kept as given, including a leading '#' and untranslated keys; for
                // example "#Intro" stays "#Intro" here, while the base returns "Intro".
                return text;
            }
            return base.GetBrochureText(text);
        }

        public override string StandardLinkToPageDescription(int pageNumber)
        {
            if(generateToXml)
            {
                // For example, page 5 yields "5" instead of the translated link sentence.
                return pageNumber.ToString();
            }
            return base.StandardLinkToPageDescription(pageNumber);
        }

        public override void AddSection(string sectionName, TOCLevels level, int noPage = 1, bool skipTranslation = false)
        {
            // The base call must run first, because it sets the _current...SectionTitle fields
            // that AddXmlSection(TOCLevels) reads.
            base.AddSection(sectionName, level, noPage, skipTranslation);
            if (generateToXml)
            {
                AddXmlSection(level);
            }
        }

        public override void InsertTitlePage(string brochureName, string softwareVersion)
        {
            base.InsertTitlePage(brochureName, softwareVersion);
            if (generateToXml)
            {
                // In generating mode this creates the document root, so it must come before any
                // section or page.
                AddXmlTitle(brochureName);
            }
        }

        public override void AddTextPage(List<IText> topSection = null, List<IText> mediaSection = null, List<IText> bottomSection = null)
        {
            base.AddTextPage(topSection, mediaSection, bottomSection);
            if (generateToXml)
            {
                // Only topSection is mirrored; mediaSection and bottomSection appear on the
                // printed page but not in the XML.
                AddXmlTextPage(topSection);
            }
        }

        public override void AddImagePage(List<ScreenshotAnnotation> annotations = null, List<IText> imageSection = null, List<IText> topSection = null, List<IText> bottomSection = null)
        {
            base.AddImagePage(annotations, imageSection, topSection, bottomSection);
            if (generateToXml)
            {
                AddXmlImagePage(annotations, imageSection, topSection, bottomSection);
            }
        }

        /// <summary>
        /// Unlike the base overload, this stores the model name and parameter on the page before
        /// building it, and adds the page directly through AddPage.
        /// </summary>
        public void AddScreenShotPage(ScreenShotPage screenShotPage, string modelName, string modelParameter,
            List<ScreenshotAnnotation> annotations = null, List<IText> topSection = null,
            List<IText> mediaSection = null, List<IText> bottomSection = null)
        {
            screenShotPage.ModelName = modelName;
            screenShotPage.ModelParameter = modelParameter;
            var page = CreateScreenShotPage(screenShotPage, annotations, topSection, mediaSection, bottomSection);
            AddPage(page);
            if(generateToXml)
            {
                // The XML keeps the model name and parameter instead of the rendered view, and
                // leaves out mediaSection.
                AddXmlScreenshotPage(modelName, modelParameter, annotations, topSection, bottomSection);
            }
        }

        #region XML
        /// <summary>
        /// Maps the outer TOCLevels to TocLevels and uses the title just stored by the base
        /// AddSection; a level beyond Third throws.
        /// </summary>
        protected void AddXmlSection(TOCLevels level)
        {
            switch(level)
            {
                case TOCLevels.First:
                    AddXmlSection(TocLevels.First, _currentFirstSectionTitle);
                    break;
                case TOCLevels.Second:
                    AddXmlSection(TocLevels.Second, _currentSecondSectionTitle);
                    break;
                case TOCLevels.Third:
                    AddXmlSection(TocLevels.Third, _currentThirdSectionTitle);
                    break;
                default:
                    throw new Exception("more levels in TOC not supported");
            }
        }

        protected void AddXmlSection(TocLevels level, string name)
        {
            // The TOC element carries the level and the title as attributes.
            XElement newSection = new XElement(
                MainTags.TOC.ToString(),
                new XAttribute(TocAttributes.Level.ToString(), level.ToString()),
                new XAttribute(TocAttributes.Title.ToString(), name));

            XElement parentSection;
            // The parent is chosen by level: first level goes under the root, second under the
            // root's last child, third under that child's last child. For example, after First "A"
            // and Second "B", adding Third "C" nests C inside B inside A.
            switch(level)
            {
                case TocLevels.First:
                    parentSection = GetLastFirstSection();
                    break;
                case TocLevels.Second:
                    parentSection = GetLastSecondSection();
                    break;
                case TocLevels.Third:
                    parentSection = GetLastThirdSection();
                    break;
                default:
                    throw new Exception("more levels in TOC not supported");
            }
            // Pages land inside section elements rather than beside them, so the root's last child
            // stays the latest first-level section once any section exists.
            parentSection.Add(newSection);
            // Later pages attach to this new section until another section is added.
            LastAddedXmlSection = newSection;
        }

        protected XElement GetLastFirstSection()
        {
            return XmlBrochure.Root;
        }

        protected XElement GetLastSecondSection()
        {
            // Returns null when the root has no children, and GetLastThirdSection then fails on
            // that null, so a first-level section must come before a second-level one.
            return GetLastFirstSection().Elements().LastOrDefault();
        }        

        protected XElement GetLastThirdSection()
        {
            return GetLastSecondSection().Elements().LastOrDefault();
        }

        protected void AddXmlTitle(string name)
        {
            var newBrochure = new XElement(MainTags.Brochure.ToString(), new XAttribute(BrochureAttributes.Name.ToString(), name));
            // Adding to the document itself makes this element the root; an XDocument allows only
            // one root, so a second call throws InvalidOperationException.
            XmlBrochure.Add(newBrochure);
        }

        protected void AddXmlTextPage(List<IText> texts)
        {
            var newPage = new XElement(MainTags.Page.ToString(), 
                new XAttribute(PageAttributes.Type.ToString(), PageTypes.Text.ToString())
                );

            // texts must not be null, because CreateXmlTextSection enumerates it.
            newPage.Add(CreateXmlTextSection(texts));

            LastAddedXmlSection.Add(newPage);
        }

        protected void AddXmlImagePage(List<ScreenshotAnnotation> annotations = null, List<IText> imageSection = null, 
            List<IText> topSection = null, List<IText> bottomSection = null)
        {
            // Sections are written in the order top, image, bottom, each only when supplied.
            // Annotations are written only inside the image section, so they are dropped when
            // imageSection is null.
            var newPage = new XElement(MainTags.Page.ToString(), 
                new XAttribute(PageAttributes.Type.ToString(), PageTypes.Image.ToString()));
            if(topSection != null)
            {
                newPage.Add(CreateXmlTextSection(topSection));
            }
            if(imageSection != null)
            {
                newPage.Add(CreateXmlImageSection(imageSection, annotations));
            }
            if(bottomSection != null)
            {
                newPage.Add(CreateXmlTextSection(bottomSection));
            }
            LastAddedXmlSection.Add(newPage);
        }

        protected void AddXmlScreenshotPage(string modelName, string modelParameter, List<ScreenshotAnnotation> annotations,
            List<IText> topSection, List<IText> bottomSection)
        {
            var newPage = new XElement(MainTags.Page.ToString(),
                new XAttribute(PageAttributes.Type.ToString(), PageTypes.Screenshot.ToString()));

            if(topSection != null)
            {
                newPage.Add(CreateXmlTextSection(topSection));
            }
            // The screenshot section is always written, even when both text sections are null.
            newPage.Add(CreateXmlScreenshotSection(modelName, modelParameter, annotations));
            if(bottomSection != null)
            {
                newPage.Add(CreateXmlTextSection(bottomSection));
            }
            LastAddedXmlSection.Add(newPage);
        }

        /// <summary>
        /// Each text becomes one child element; an entry that CreateXmlText rejects, or that throws
        /// while being converted, is skipped and the remaining entries are still written.
        /// </summary>
        protected XElement CreateXmlTextSection(List<IText> texts)
        {
            var textSection = new XElement(PageTags.TextSection.ToString());
            foreach(var text in texts)
            {
                try
                {
                    var newTextToXml = CreateXmlText(text);
                    textSection.Add(newTextToXml);
                }
                catch
                {
                    // ignore
                }
            }
            return textSection;
        }

        /// <summary>
        /// Blank lines become an empty br element, and line, h1, li and paragraph become elements
        /// holding the text. Any other IText type, including TextImage, throws.
        /// </summary>
        protected XElement CreateXmlText(IText text)
        {
            if(text is TextBlankLine)
            {
                return new XElement(TextSectionTags.br.ToString());
            }
            if(text is TextLine)
            {
                return new XElement(TextSectionTags.line.ToString(), text.Text);
            }
            if(text is TextH1)
            {
                return new XElement(TextSectionTags.h1.ToString(), text.Text);
            }
            if(text is TextLi)
            {
                return new XElement(TextSectionTags.li.ToString(), text.Text);
            }
            if(text is TextParagraph)
            {
                return new XElement(TextSectionTags.p.ToString(), text.Text);
            }
            throw new Exception("more text types in text page not supported");
        }

        protected XElement CreateXmlImageSection(List<IText> imageSection, List<ScreenshotAnnotation> annotations = null)
        {
            var xmlImageSection = new XElement(PageTags.ImageSection.ToString());
            AddImagesToSection(xmlImageSection, imageSection);
            if(annotations != null)
            {
                AddAnnotationToSection(xmlImageSection, annotations);
            }
            return xmlImageSection;
        }

        protected void AddImagesToSection(XElement section, List<IText> images)
        {
            // Only TextImage entries are written; other text types in the list are ignored.
            foreach(var image in images)
            {
                if(image is TextImage)
                {
                    var imageText = image as TextImage;
                    var xImage = new XElement(ImageSectionTags.Image.ToString(),
                        new XAttribute(ImageAttributes.Name.ToString(), imageText.ImgPath));
                    section.Add(xImage);
                }
            }
        }

        /// <summary>
        /// Writes the model element first, then one annotation element per entry.
        /// </summary>
        protected object CreateXmlScreenshotSection(string modelName, string modelParameter, List<ScreenshotAnnotation> annotations)
        {
            var xmlScreenshotSection = new XElement(PageTags.ScreenshotSection.ToString());
            AddScreenshotModelToSection(xmlScreenshotSection, modelName, modelParameter);
            if(annotations != null)
            {
                AddAnnotationToSection(xmlScreenshotSection, annotations);
            }
            return xmlScreenshotSection;
        }

        protected void AddScreenshotModelToSection(XElement section, string modelName, string modelParameter)
        {
            var xModel = new XElement(ScreenshotSectionTags.Model.ToString(), 
                new XAttribute(ModelAttributes.Name.ToString(), modelName));
            // The Parameter attribute is left out for a null, empty or whitespace-only parameter.
            if(!string.IsNullOrWhiteSpace(modelParameter))
            {
                xModel.Add(new XAttribute(ModelAttributes.Parameter.ToString(), modelParameter));
            }
            section.Add(xModel);
        }

        protected void AddAnnotationToSection(XElement section, List<ScreenshotAnnotation> annotations)
        {
            foreach(var annotation in annotations)
            {
                // Position comes from RealX and RealY, together with Rotation, and the description
                // becomes the element text. The same Annotation tag is used in image and
                // screenshot sections.
                var xAnnotation = new XElement(ImageSectionTags.Annotation.ToString(),
                    new XAttribute(AnnotationAttributes.X.ToString(), annotation.RealX),
                    new XAttribute(AnnotationAttributes.Y.ToString(), annotation.RealY),
                    new XAttribute(AnnotationAttributes.Rotation.ToString(), annotation.Rotation),
                    annotation.Description);
                section.Add(xAnnotation);
            }
        }

        protected void SaveXml()
        {
            // Overwrites the file at XmlBrochurePath, which in non-generating mode is the file the
            // document was loaded from.
            XmlBrochure.Save(XmlBrochurePath);
        }
        #endregion
        #endregion
    }
}
