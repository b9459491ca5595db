/*
 * Turns one block of localized formal text (intended use, then disclaimers) into fixed-size
 * brochure pages. PrepareFormalTextPagesContent reads a named child of the formal-text XML.
 * ConvertFormalTextToBrochureFormat and ConvertFormalTextTagsToIText turn its tags into a flat
 * list of IText items. The first item becomes the section title and is dropped from the list. The
 * rest is cut into pieces of set sizes, padded with blank lines and handed to AddTextPage. The
 * class also holds static sample names and logins for each role, shared by all derived printouts.
 */
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.WebServicesClient.Server;
using ClosedXML.Excel;
using Microsoft.Win32;
using Evvanor.VR.WebServicesClient;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using System.Windows.Xps.Serialization;
using System.Printing;
using System.Windows.Xps;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;
using PdfSharp.Pdf;
using Evvanor.VR.ViewModel.AppTherapist;

namespace Evvanor.VR.ViewModel
{
    public abstract class BrochurePanelUserPrintOutModel : BrochureFromXml
    {
        /// <summary>
        /// These fields are static, so every subclass shares one copy, and a value assigned through
        /// any derived printout is seen by all of them.
        /// </summary>
        protected static string _distributorName = "Dario";
        protected static string _distributorSurname = "Distribut";
        protected static string _distributorLogin = "dardist6546";

        protected static string _adminName = "Ada";
        protected static string _adminSurname = "Adminov";
        protected static string _adminLogin = "adaadm3254";

        protected static string _therapistName = "Mario";
        protected static string _therapistSurname = "Roberts";
        protected static string _therapistLogin = "marrob1653";

        protected static string _patientName = "John";
        protected static string _patientSurname = "Doe";
        protected static string _patientLogin = "johdoe5285";

        protected static string _institution = "Sample Institution";

        protected int _yButtons = 715;
        public BrochurePanelUserPrintOutModel(string language, IDialogService dialogService, ISharedService sharedService, XElement xBrochuresData = null, Brochure brochure = null) : base(language, dialogService, sharedService, brochure, xBrochuresData) { }

        protected void AddFormalTexts()
        {
            // Both sections read from this one element, and the intended-use pages are added
            // before the disclaimer pages, so swapping the two calls swaps their order in the
            // brochure.
            var formalTexts = FormalTextsUtility.FormalTexts;

            ///Intended Use Pages numbers 5-8
            AddIntendedUse(formalTexts);

            ///Disclaimers pages number 15-18
            AddDisclaimers(formalTexts);
        }

        protected void AddIntendedUse(XElement formalTexts)
        {
            var formalTextIntendedUse = PrepareFormalTextPagesContent(formalTexts, "IntendedUse");

            // The first two pages take fixed item counts and the third takes the rest: for
            // example, 30 items give pieces of 12, 11 and 7.
            const int intendedUseFirstPage = 12;
            const int intendedUseSecondPage = 11;
            var intendedUseThirdPage = formalTextIntendedUse.Count - intendedUseFirstPage - intendedUseSecondPage;

            var intendedUseParts = StaticHelpers.CutListToPieces<IText>(formalTextIntendedUse, new int[] { intendedUseFirstPage, intendedUseSecondPage, intendedUseThirdPage });

            AddTextPage(intendedUseParts[0]);

            ///Added 1 line to vertical align text
            intendedUseParts[1].Insert(9, new TextBlankLine());

            AddTextPage(intendedUseParts[1]);
            AddTextPage(intendedUseParts[2]);
        }

        protected void AddDisclaimers(XElement formalTexts)
        {
            var formalTextDisclaimers = PrepareFormalTextPagesContent(formalTexts, "Disclaimers");

            // Three fixed page sizes are used and the fourth page takes the remainder: for
            // example, 50 items give pieces of 3, 20, 17 and 10.
            const int disclaimersFirstPage = 3;
            const int disclaimersSecondPage = 20;
            const int disclaimersThirdPage = 17;
            var disclaimersFourthPage = formalTextDisclaimers.Count - disclaimersFirstPage - disclaimersSecondPage - disclaimersThirdPage;

            var disclaimerParts = StaticHelpers.CutListToPieces<IText>(formalTextDisclaimers, new int[] { disclaimersFirstPage, disclaimersSecondPage, disclaimersThirdPage, disclaimersFourthPage });

            AddTextPage(disclaimerParts[0]);

            ///Added 1 line to vertical align text
            disclaimerParts[1].Insert(14, new TextBlankLine());
            AddTextPage(disclaimerParts[1]);

            ///Added 1 line to vertical align text
            disclaimerParts[2].Insert(7, new TextBlankLine());
            AddTextPage(disclaimerParts[2]);

            AddTextPage(disclaimerParts[3]);
        }

        /// <summary>
        /// formalTexts must have a child named name, and its conversion must yield at least one
        /// item. Otherwise the element lookup returns null, or indexing item 0 fails.
        /// </summary>
        protected List<IText> PrepareFormalTextPagesContent(XElement formalTexts, string name)
        {
            var formalText = formalTexts.Element(name);

            var formalTextBrochureXml = ConvertFormalTextToBrochureFormat(formalText);
            // The text of the first converted item (the section heading) is registered as a
            // first-level table-of-contents title before that item is skipped.
            EnsurePageTitles(formalTextBrochureXml[0].Text, TOCLevels.First);

            ///Deleting first element because it relates to section title
            return formalTextBrochureXml.Skip(1).ToList();
        }

        /// <summary>
        /// Each top-level child of the section is converted in document order, and the results are
        /// concatenated into one flat list.
        /// </summary>
        protected List<IText> ConvertFormalTextToBrochureFormat(XElement formalText)
        {
            var xBrochureData = new List<IText>();

            foreach (var paragraph in formalText.Elements())
            {
                xBrochureData.AddRange(ConvertFormalTextTagsToIText(paragraph));
            }

            return xBrochureData;
        }

        protected IEnumerable<IText> ConvertFormalTextTagsToIText(XElement formalTextParagraph, int layer = 0)
        {
            // Only the first direct text node is used, trimmed, and passed through
            // GetApplicationText. Text inside child elements is not read here, and an element with
            // no text node passes null.
            var content = GetApplicationText(formalTextParagraph.Nodes().OfType<XText>().FirstOrDefault()?.Value.Trim());

            switch (formalTextParagraph.Name.LocalName)
            {
                case "h1":
                    return new List<IText> { new TextH1(content) };
                case "h2":
                    return new List<IText> { new TextH1(content) };
                case "p":
                    return new List<IText> { new TextParagraph(content) };
                case "ul":
                    // A list adds no item of its own; its children are converted at the same layer
                    // and flattened into the result.
                    var xBrochureData = new List<IText>();

                    foreach (var paragraph in formalTextParagraph.Elements())
                    {
                        xBrochureData.AddRange(ConvertFormalTextTagsToIText(paragraph, layer));
                    }

                    return xBrochureData;

                case "li":
                    var xResult = new List<IText>();
                    // Every li must carry a type attribute. The value "circle" gives a TextLine,
                    // and any other value gives a TextLi.
                    switch (formalTextParagraph.Attribute("type").Value)
                    {
                        case "circle":
                            xResult.Add(new TextLine(content));
                            break;
                        default:
                            xResult.Add(new TextLi(content));
                            break;
                    }

                    // Only the first child element of an li is converted, one layer deeper, and it
                    // is placed right after the li's own item. Any further children are ignored.
                    if (formalTextParagraph.HasElements)
                    {
                        xResult.AddRange(ConvertFormalTextTagsToIText(formalTextParagraph.Elements().First(), layer + 1));
                    }

                    return xResult;

                default:
                    // Unknown tags fall back to a plain paragraph built from their text.
                    return new List<IText> { new TextParagraph(content) };
            }
        }

    }
}
