/*
 * Turns a brochure XML document into pages of the brochure model that was passed to the
 * constructor. FillPrintOutModelPages walks every element whose local name is a MainTags value, in
 * document order. Each element is dispatched to the handler for a title page, a table-of-contents
 * section or a page. Page handlers read child sections into IText lists, images, annotations or a
 * screenshot model, and pass them to BrochureModel. Any error raised while handling an element is
 * rethrown with that element's line number, so the first bad element stops the whole fill.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.VR.ViewModel.Helpers;

namespace Evvanor.VR.ViewModel.PrintOuts.BrochuresPrintOutModels.BrochureFromXmlProviders
{
    public class BrochureFromXmlCreator
    {
        /// <summary>
        /// Target of every insert and Add call; the XML is read from it once, in the constructor.
        /// </summary>
        protected BrochureFromXml BrochureModel { get; set; }

        protected XDocument XmlBrochure { get; set; }

        public BrochureFromXmlCreator(BrochureFromXml brochureModel)
        {
            BrochureModel = brochureModel;
            // Taken once here, so later changes to BrochureModel.XmlBrochure are not seen by this
            // instance.
            XmlBrochure = BrochureModel.XmlBrochure;
        }

        /// <summary>
        /// The entry point. Pages reach the model in the order their elements appear in the
        /// document.
        /// </summary>
        public void FillPrintOutModelPages()
        {
            foreach (var mainXElement in GetMainXElements())
            {
                try
                {
                    // Any exception from this call, including ArgumentException from the
                    // validators below, is caught and rewrapped once with the line number.
                    GetMainTagAction(mainXElement);
                }
                catch (Exception e)
                {
                    ThrowXmlException(mainXElement, e);
                }
            }
        }

        protected void GetMainTagAction(XElement xElement)
        {
            switch (xElement.Name.LocalName)
            {
                case nameof(MainTags.Brochure):
                    // A Brochure element without a Name attribute is skipped silently rather than
                    // rejected; TryInsertTitlePage repeats the check only for direct callers.
                    if (xElement.Attribute(nameof(BrochureAttributes.Name)) != null)
                    {
                        TryInsertTitlePage(xElement);
                    }
                    break;
                case nameof(MainTags.TOC):
                    AddTOCLevel(xElement);
                    break;
                case nameof(MainTags.Page):
                    AddPage(xElement);
                    break;

                default:
                    throw new ArgumentException($"Main tag {xElement.Name.LocalName} is not supported");
            }
        }

        /// <summary>
        /// The element value is a '+' separated list of ids, and each piece is resolved by
        /// ConvertIdToText. The results are joined with single spaces. For example, "12+Intro"
        /// gives the link description for page 12, a space, then the text looked up for "Intro".
        /// </summary>
        protected string GetBrochureText(XElement xText)
        {
            var textSplit = xText.Value.Split('+');
            string text = "";
            for (int i = 0; i < textSplit.Length; i++)
            {
                if (i > 0)
                {
                    text += " ";
                }
                text += ConvertIdToText(textSplit[i]);
            }
            return text;
        }

        /// <summary>
        /// The query is lazy and uses Descendants, so it matches at every depth. A Page nested
        /// inside a TOC is handled on its own after that TOC, and a matching element inside Archive
        /// is handled as well.
        /// </summary>
        protected IEnumerable<XElement> GetMainXElements()
        {
            var mainTags = Enum.GetNames(typeof(MainTags));
            return
                from x in XmlBrochure.Descendants()
                where mainTags.Contains(x.Name.LocalName)
                select x;
        }

        /// <summary>
        /// The release version comes from VRConsts rather than the XML.
        /// </summary>
        protected void TryInsertTitlePage(XElement brochure)
        {
            var nameAttr = brochure.Attribute(nameof(BrochureAttributes.Name));
            ThrowExceptionIfNullAttribute(nameAttr, MainTags.Brochure, BrochureAttributes.Name);
            BrochureModel.InsertTitlePage(nameAttr.Value, VRConsts.ReleaseVersion);
        }

        /// <summary>
        /// Both Title and Level are required; a missing one throws before the model is touched.
        /// </summary>
        protected void AddTOCLevel(XElement TOC)
        {
            var title = TOC.Attribute(nameof(TocAttributes.Title));
            ThrowExceptionIfNullAttribute(title, MainTags.TOC, TocAttributes.Title);
            var level = TryParseTOCLevel(TOC);
            var pages = TOC.Elements(nameof(MainTags.Page));
            // Only direct Page children are counted, with a minimum of one. A TOC holding three
            // Page elements gives 3; an empty TOC still gives 1.
            var pageCount = pages.Count() > 0 ? pages.Count() : 1;
            BrochureModel.AddSection(title.Value, level, pageCount, false);
        }

        /// <summary>
        /// The Type attribute chooses the handler, and the match is on the exact, case-sensitive
        /// name of a PageTypes value.
        /// </summary>
        protected void AddPage(XElement page)
        {
            var type = page.Attribute(nameof(PageAttributes.Type));
            ThrowExceptionIfNullAttribute(type, MainTags.Page, PageAttributes.Type);

            switch (type.Value)
            {
                case nameof(PageTypes.Text):
                    AddTextPage(page);
                    break;
                case nameof(PageTypes.Image):
                    AddImagePage(page);
                    break;
                case nameof(PageTypes.Screenshot):
                    AddScreenshotPage(page);
                    break;
                default:
                    throw new ArgumentException(
                        $"In tag {nameof(MainTags.Page)} attribute {nameof(PageAttributes.Type)}: '{type}' value is not supported");
            }
        }

        protected void AddTextPage(XElement page)
        {
            var textSection = TryGetRequiredPageElement(
                page,
                PageTypes.Text,
                PageTags.TextSection);

            var textList = TryGetTextSectionContent(textSection);

            // A text page carries only the section content; the model receives null for its other
            // two arguments.
            BrochureModel.AddTextPage(textList, null, null);
        }

        protected void AddImagePage(XElement page)
        {
            var imageSection = TryGetRequiredPageElement(
                page,
                PageTypes.Image,
                PageTags.ImageSection);

            var imageList = TryGetImages(imageSection);
            var annotations = TryGetAnnotations(imageSection);
            // Text above and below the image comes from TextSection elements that are direct
            // children of the page, not from the ImageSection.
            GetTopAndBottomTextSections(page, out var topSection, out var bottomSection);

            BrochureModel.AddImagePage(annotations, imageList, topSection, bottomSection);
        }

        protected void AddScreenshotPage(XElement page)
        {
            var screenshotSection = TryGetRequiredPageElement(
                page,
                PageTypes.Screenshot,
                PageTags.ScreenshotSection);
            var screenshotModel = TryGetModel(screenshotSection);
            var annotations = TryGetAnnotations(screenshotSection);
            GetTopAndBottomTextSections(page, out var topSection, out var bottomSection);
            
            // The fourth argument is always null for screenshot pages built from XML.
            BrochureModel.AddScreenShotPage(screenshotModel, annotations, topSection, null, bottomSection);
        }

        /// <summary>
        /// A piece that parses as an int, including one with surrounding whitespace or a sign, is
        /// treated as a page number for a link description. Anything else is used as a text key.
        /// </summary>
        private string ConvertIdToText(string id)
        {
            if (int.TryParse(id, out int idNum))
            {
                return BrochureModel.StandardLinkToPageDescription(idNum);
            }
            return BrochureModel.GetBrochureText(id);
        }

        private TOCLevels TryParseTOCLevel(XElement TOC)
        {
            var levelAttr = TOC.Attribute(nameof(TocAttributes.Level));
            ThrowExceptionIfNullAttribute(levelAttr, MainTags.TOC, TocAttributes.Level);
            try
            {
                // Enum.Parse is case-sensitive here. It accepts member names and also numeric
                // strings. Any parse failure is rewrapped so the message names the TOC tag.
                return (TOCLevels)Enum.Parse(typeof(TOCLevels), levelAttr.Value);
            }
            catch (Exception ex)
            {
                throw new ArgumentException(
                    $"{nameof(MainTags.TOC)}: {levelAttr} level is not supported", ex);
            }
        }

        /// <summary>
        /// For a ScreenshotSection with an id attribute, the section is rebuilt from the matching
        /// entry under Brochure/Archive. Page-level Parameter and Annotation data are layered onto
        /// that entry. The null check runs last, so a missing section and a failed lookup are both
        /// reported with the "Page of Screenshot type: " prefix.
        /// </summary>
        private XElement TryGetRequiredPageElement(XElement page, PageTypes pageType, PageTags section)
        {
            var pageSection = page.Element(section.ToString());
            if (section == PageTags.ScreenshotSection)
            {
                var attId = pageSection?.Attribute("id");
                if (attId != null)
                {
                    var archive = page.Document.Element(nameof(MainTags.Brochure)).Element("Archive");
                    if (archive != null)
                    {
                        // The first archive child with an equal id wins, whatever its element
                        // name. With no match, the original page section is used unchanged.
                        var page2 = archive.Elements().FirstOrDefault(e => (string)e.Attribute("id") == (string)attId);
                        if (page2 != null)
                        {
                            // Dodawanie dodatkowych elementów dla elementu Screenshot o wybranym atrybucie "id" z elementu "Archive"
                            var screenshotElement = XElement.Parse(page2.ToString());
                            // Dodawanie atrybutu "Parameter", jeśli istnieje w elemencie "Page"
                            var parameterAttr = pageSection.Attribute("Parameter");
                            if (parameterAttr != null)
                            {
                                // The page's Parameter overrides any Parameter already on the
                                // archived Model.
                                screenshotElement.Element("Model").SetAttributeValue("Parameter", (string)parameterAttr);
                            }
                            // Dodawanie elementu "Annotation" z elementu "Page" do elementu "Screenshot"
                            foreach (var annotation in pageSection.Elements("Annotation"))
                            {
                                // The page's annotations follow those already in the archived
                                // entry, so numbering in TryGetAnnotations continues after the
                                // archived ones.
                                screenshotElement.Add(annotation);
                            }
                            // Only the parsed copy is changed, so the Archive entry stays intact
                            // for other pages that reference the same id.
                            pageSection = screenshotElement;
                        }
                    }
                }
            }
            ThrowExceptionIfNullTag(pageSection, MainTags.Page, section, nameof(MainTags.Page) + " of " + pageType + " type: ");
            return pageSection;
        }

        /// <summary>
        /// Builds the content in the same order as the child elements. Only element children are
        /// read, so bare text directly inside the section is ignored. An unknown tag aborts the
        /// page.
        /// </summary>
        private List<IText> TryGetTextSectionContent(XElement textSection)
        {
            var textList = new List<IText>();
            foreach (var xtext in textSection.Elements())
            {
                switch (xtext.Name.LocalName)
                {
                    case nameof(TextSectionTags.br):
                        textList.Add(new TextBlankLine());
                        break;
                    case nameof(TextSectionTags.h1):
                        textList.Add(new TextH1(GetBrochureText(xtext)));
                        break;
                    case nameof(TextSectionTags.h2):
                        textList.Add(new TextH2(GetBrochureText(xtext)));
                        break;
                    case nameof(TextSectionTags.h3):
                        textList.Add(new TextH3(GetBrochureText(xtext)));
                        break;
                    case nameof(TextSectionTags.p):
                        textList.Add(new TextParagraph(GetBrochureText(xtext)));
                        break;
                    case nameof(TextSectionTags.centered):
                        textList.Add(new TextCentered(GetBrochureText(xtext)));
                        break;
                    case nameof(TextSectionTags.ul):
                        // A ul adds its items directly to the list, with no wrapper, so it yields
                        // the same TextLi entries as writing the li tags directly in the section.
                        textList.AddRange(TryCreateUlList(xtext));
                        break;
                    case nameof(TextSectionTags.li):
                        textList.Add(new TextLi(GetBrochureText(xtext)));
                        break;
                    case nameof(TextSectionTags.line):
                        textList.Add(new TextLine(GetBrochureText(xtext)));
                        break;
                    default:
                        throw new ArgumentException(
                        $"In {nameof(PageTags.TextSection)} tag {xtext.Name.LocalName} is not supported");
                }
            }
            return textList;
        }

        /// <summary>
        /// Every child must be li; nested lists or other tags are rejected.
        /// </summary>
        private List<IText> TryCreateUlList(XElement text)
        {
            var textList = new List<IText>();
            foreach (var li in text.Elements())
            {
                if (li.Name.LocalName != nameof(TextSectionTags.li))
                {
                    throw new ArgumentException(
                        $"In tag {nameof(TextSectionTags.ul)} tag {li.Name.LocalName} is not supported");
                }
                textList.Add(new TextLi(GetBrochureText(li)));
            }
            return textList;
        }

        /// <summary>
        /// Both outputs start as empty lists, never null. With one TextSection, it becomes the top
        /// and the bottom stays empty. With three or more, only the first and last are used and the
        /// middle ones are ignored.
        /// </summary>
        private void GetTopAndBottomTextSections(XElement page, out List<IText> topSection, out List<IText> bottomSection)
        {
            topSection = new List<IText>();
            bottomSection = new List<IText>();
            var textSections = page.Elements(nameof(PageTags.TextSection));
            if (textSections.Count() > 0)
            {
                topSection = TryGetTextSectionContent(textSections.FirstOrDefault());
                if (textSections.Count() > 1)
                {
                    bottomSection = TryGetTextSectionContent(textSections.LastOrDefault());
                }
            }
        }

        private List<IText> TryGetImages(XElement imageSection)
        {
            var imagesXElements = imageSection.Elements(nameof(ImageSectionTags.Image));
            // An ImageSection with no Image children is an error rather than an empty page.
            if (imagesXElements.Count() < 1)
            {
                throw new ArgumentException(
                    $"{nameof(PageTags.ImageSection)} should contain at least one {nameof(ImageSectionTags.Image)} tag");
            }
            var images = new List<IText>();
            foreach (var XImage in imagesXElements)
            {
                TryGetImage(XImage);
                // The images are kept in document order.
                images.Add(TryGetImage(XImage));
            }
            return images;
        }

        private IText TryGetImage(XElement XImage)
        {
            var nameAttr = XImage.Attribute(nameof(ImageAttributes.Name));
            if (nameAttr == null)
            {
                throw new ArgumentException(
                    $"In {nameof(PageTags.ImageSection)} {nameof(ImageSectionTags.Image)} tag" +
                    $" should contain {nameof(ImageAttributes.Name)} attribute");
            }

            // The Name value is passed unchanged to the model, which resolves the image.
            return BrochureModel.GetImageForBrochure(nameAttr.Value);
        }

        private Thickness CreateThickness(XAttribute margin)
        {
            // Values are split on commas without trimming, but int.TryParse tolerates surrounding
            // whitespace. "1, 2,3,4" becomes Thickness(1,2,3,4), which the Thickness constructor
            // reads as left, top, right, bottom.
            var numbers = margin.Value.Split(',');
            if (numbers.Length != 4)
            {
                throw new ArgumentException(
                    $"{nameof(ImageAttributes.Margin)} attribute should contain 4 components (eg. 0,0,0,0)");
            }
            int[] integers = new int[4];
            for (int i = 0; i < numbers.Length; i++)
            {
                // The message reports a 1-based position, so a bad third value reports place 3.
                if (!int.TryParse(numbers[i], out integers[i]))
                {
                    throw new ArgumentException(
                        $"{nameof(ImageAttributes.Margin)} attribute should contain numericals (eg. 0,0,0,0) at {i + 1} place");
                }
            }
            return new Thickness(integers[0], integers[1], integers[2], integers[3]);
        }
        
        private List<ScreenshotAnnotation> TryGetAnnotations(XElement section)
        {
            var annotations = new List<ScreenshotAnnotation>();
            var annotationsXElements = section.Elements(nameof(ImageSectionTags.Annotation));
            // The counter supplies each annotation's label and advances only after an annotation
            // with non-empty text. For annotations with text, no text and text, the labels are
            // "1", "2", "2".
            var counter = 1;
            foreach (var XAnnotation in annotationsXElements)
            {
                var xAttribute = XAnnotation.Attribute(nameof(AnnotationAttributes.X));
                var yAttribute = XAnnotation.Attribute(nameof(AnnotationAttributes.Y));
                var rotationAttribute = XAnnotation.Attribute(nameof(AnnotationAttributes.Rotation));
                // All three attributes are required and are checked before any of them is
                // converted.
                ThrowExceptionIfNullAttribute(xAttribute, ImageSectionTags.Annotation, AnnotationAttributes.X);
                ThrowExceptionIfNullAttribute(yAttribute, ImageSectionTags.Annotation, AnnotationAttributes.Y);
                ThrowExceptionIfNullAttribute(rotationAttribute, ImageSectionTags.Annotation, AnnotationAttributes.Rotation);
                try
                {
                    // The explicit XAttribute-to-int conversions raise FormatException for
                    // non-integer text, which is rewrapped below. Other exceptions, such as
                    // overflow or a failed text lookup, pass through to the per-element handler.
                    annotations.Add(new ScreenshotAnnotation(
                    (int)xAttribute,
                    (int)yAttribute,
                    (int)rotationAttribute,
                    counter.ToString(),
                    GetBrochureText(XAnnotation)
                    ));
                    if (!String.IsNullOrEmpty(XAnnotation.Value))
                    {
                        counter++;
                    }
                }
                catch (FormatException e)
                {
                    throw new ArgumentException(
                        $"In {nameof(ImageSectionTags.Annotation)} tag attributes must be numeric {e}");
                }
            }
            return annotations;
        }

        private ScreenShotPage TryGetModel(XElement screenshotSection)
        {
            var model = screenshotSection.Element(nameof(ScreenshotSectionTags.Model));
            ThrowExceptionIfNullTag(model, PageTags.ScreenshotSection, ScreenshotSectionTags.Model);
            var nameAttr = model.Attribute(nameof(ModelAttributes.Name));
            ThrowExceptionIfNullAttribute(nameAttr, ScreenshotSectionTags.Model, ModelAttributes.Name);
            // Parameter is optional and stays null when the Model has no such attribute.
            string parameter = model.Attribute(nameof(ModelAttributes.Parameter))?.Value;
            try
            {
                // Any failure while creating the page is rewrapped with the Name and Parameter
                // values, so the line-numbered message shows which model failed.
                return BrochureModel.TryInvokeCreatePageMethod(nameAttr.Value, parameter);
            }
            catch (Exception e)
            {
                throw new ArgumentException($"Error during creating screenshot model. Model attributes: " +
                    $"{nameof(ModelAttributes.Name)}: {nameAttr.Value}, {nameof(ModelAttributes.Parameter)}: {parameter}", e);
            }
        }

        /// <summary>
        /// The struct and IConvertible constraints let enum values be passed. Their names form
        /// messages such as "TOC tag should contain Level attribute".
        /// </summary>
        private void ThrowExceptionIfNullAttribute<T, U>(
            XAttribute element, T tag, U attribute)
            where T : struct, IConvertible
            where U : struct, IConvertible
        {
            if (element == null)
            {
                throw new ArgumentException(
                    tag + " tag should contain " + attribute + " attribute");
            }
        }

        /// <summary>
        /// The prefix is prepended as given, so callers supply their own separator.
        /// </summary>
        private void ThrowExceptionIfNullTag<T, U>(
            XElement element, T parentTag, U childTag, string prefix = "")
            where T : struct, IConvertible
            where U : struct, IConvertible
        {
            if (element == null)
            {
                throw new ArgumentException(
                    prefix + parentTag + " tag should contain " + childTag + " tag");
            }
        }

        private void ThrowXmlException(XObject xObject, Exception ex)
        {
            // This method always throws. Line info is present only when the document was loaded
            // with line info; otherwise the line shows as 0.
            throw new Exception($"at line {(xObject as IXmlLineInfo)?.LineNumber}: {ex.Message}", ex);
        }
    }
}
