/*
 * Enums naming the tags and attributes of brochure XML. A brochure holds a table of contents and
 * pages, each typed as text, image or screenshot. Pages are made of sections containing images,
 * models, positioned and rotated annotations, and text tags such as headings, paragraphs and
 * lists.
 */
namespace Evvanor.VR.ViewModel.PrintOuts.BrochuresPrintOutModels.BrochureFromXmlProviders
{
    public enum BrochureAttributes { Name }

    public enum ModelAttributes { Name, Parameter }

    public enum AnnotationAttributes { X, Y, Rotation }

    public enum ImageAttributes { Name, Margin }

    public enum MainTags { Brochure, TOC, Page }

    public enum PageTags { TextSection, ImageSection, ScreenshotSection }

    public enum ImageSectionTags { Image, Annotation }

    public enum ScreenshotSectionTags { Model, Annotation }

    public enum TextSectionTags { br, h1, h2, h3, p, centered, ul, li, line }

    public enum TocAttributes { Level, Title }

    public enum TocLevels { First, Second, Third }

    public enum PageAttributes { Type }

    public enum PageTypes { Text, Image, Screenshot }
}
