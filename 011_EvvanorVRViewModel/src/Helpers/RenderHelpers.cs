/*
 * Turns view-model pages into printable WPF documents and keeps OxyPlot charts working inside
 * them. CreateFlowDocument wraps each page model in its own page-breaking section of a
 * FlowDocument. RenderPageContent instantiates the data-template view for one page, lays it out on
 * a FixedPage and returns it as PageContent for a FixedDocument. The plot helpers walk the visual
 * tree with FindVisualChildren. CopyPlotModels gives each PlotView a freshly built PlotModel,
 * while EnsurePlots replaces each PlotView control with a new one that carries the original model.
 * No state is kept between calls.
 */
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using UIElement = System.Windows.UIElement;

namespace Evvanor.VR.ViewModel.Helpers
{
    public static class RenderHelpers
    {
        public static FlowDocument CreateFlowDocument(List<BasePrintOutModel> pages)
        {
            FlowDocument document = new FlowDocument();

            // Portrait page size in device-independent units; for a landscape document the two
            // values are swapped further down.
            double width = 793.6;
            double heigth = 1122.4;

            document.PagePadding = new Thickness(0);
            document.PageWidth = width;
            document.PageHeight = heigth;
            document.ColumnWidth = width;
            document.Background = Brushes.Transparent;
            document.FontFamily = new FontFamily();
            
            // Null or empty input returns an empty document that already has the portrait size
            // set.
            if (pages == null || pages.Count == 0)
            {
                return document;
            }

            foreach (var page in pages)
            {
                // Each page model becomes the Content of a ContentControl, so WPF picks its view
                // through the implicit DataTemplate for the model's type. BreakPageBefore starts
                // every page on a new printed page.
                var fSection = new Section();
                var blockPage = new BlockUIContainer();
                var contentControl = new ContentControl();
                contentControl.Content = page;
                blockPage.Child = contentControl;

                fSection.Blocks.Add(blockPage);
                fSection.BreakPageBefore = true;
                fSection.Background = Brushes.White;
                fSection.Margin = new Thickness(0, 10, 0, 10);

                document.Blocks.Add(fSection);
            }

            // Orientation comes from the first page only and applies to the whole document. A
            // landscape first page swaps the sizes, so the width becomes 1122.4 and the height
            // 793.6.
            if (pages[0].IsPortraitOrientation)
            {
                document.PageWidth = width;
                document.PageHeight = heigth;
                document.ColumnWidth = width;
            }
            else
            {
                document.PageWidth = heigth;
                document.PageHeight = width;
                document.ColumnWidth = heigth; 
            }

            return document;
        }

        /// <summary>
        /// A temporary Page is used only for its FindResource lookup of the implicit DataTemplate
        /// keyed by the page's runtime type; FindResource throws when no such template is found.
        /// LoadContent is called only to learn the template root's type, and a new instance of that
        /// type is created and bound to page. The root must therefore be a UserControl with a
        /// parameterless constructor.
        /// </summary>
        public static PageContent RenderPageContent(object page, Size pageSize)
        {
            var key = new DataTemplateKey(page.GetType());
            var pageTemplate = new Page();

            var userControl = (UserControl)Activator.CreateInstance(((DataTemplate)pageTemplate.FindResource(key)).LoadContent().GetType());
            userControl.DataContext = page;

            // DownOnly lets the Viewbox shrink the view to fit the page but never enlarge it.
            var viewbox = new Viewbox { Width = pageSize.Width, Height = pageSize.Height, StretchDirection = StretchDirection.DownOnly, Child = userControl };
            var fixedPage = new FixedPage { Width = pageSize.Width, Height = pageSize.Height };
            fixedPage.Children.Add(viewbox);

            // need to measure and arrange the page before putting it in the fixed document,
            // because it only updates the bindings when rendering if it's been put into a visual tree
            fixedPage.Measure(pageSize);
            fixedPage.Arrange(new Rect(new Point(), pageSize));

            // force bindings in the page itself to update
            fixedPage.UpdateLayout();
            // force bindings in the user control to update
            fixedPage.ApplyTemplate();

            // PageContent takes its FixedPage through the IAddChild interface.
            PageContent pageContent = new PageContent();
            ((System.Windows.Markup.IAddChild)pageContent).AddChild(fixedPage);
            return pageContent;
        }

        /// <summary>
        /// Every PlotView found under visual gets a newly built copy of its model, and
        /// InvalidatePlot(true) redraws it with its data updated. Each PlotView must already have a
        /// model, because CopyPlotModel reads its Axes.
        /// </summary>
        public static void CopyPlotModels(Visual visual)
        {
            List<PlotView> plots = SearchForPlots(visual);

            for (int i = 0; i < plots.Count; i++)
            {
                PlotView plot = plots[i];
                PlotModel model = CopyPlotModel(plot);
                plot.Model = model;

                plot.InvalidatePlot(true);
            }
        }

        /// <summary>
        /// Axes, series and annotations are copied item by item through OxyPlotHelpers, then
        /// background, padding, plot-area, text and title styling are copied across. Legend layout
        /// and styling are copied only when the source legend is visible; otherwise the destination
        /// keeps the PlotModel defaults.
        /// </summary>
        private static PlotModel CopyPlotModel(PlotView plot)
        {
            PlotModel source = plot.Model;
            PlotModel destination = new PlotModel();

            foreach(Axis axis in source.Axes)
            {
                destination.Axes.Add(OxyPlotHelpers.CopyAxis(axis));
            }

            foreach(Series series in source.Series)
            {
                destination.Series.Add(OxyPlotHelpers.CopySeries(series));
            }

            foreach (Annotation annotation in source.Annotations)
            {
                destination.Annotations.Add(OxyPlotHelpers.CopyAnnotations(annotation));
            }

            destination.Background = source.Background;
            destination.Padding = source.Padding;
            destination.PlotAreaBorderColor = source.PlotAreaBorderColor;
            destination.PlotAreaBackground = source.PlotAreaBackground;
            destination.PlotAreaBorderThickness = source.PlotAreaBorderThickness;
            destination.TextColor = source.TextColor;
            destination.Title = source.Title;
            destination.TitleColor = source.TitleColor;
            destination.TitleFont = source.TitleFont;
            destination.TitleHorizontalAlignment = source.TitleHorizontalAlignment;
            destination.TitleFontWeight = source.TitleFontWeight;
            destination.TitlePadding = source.TitlePadding;

            destination.IsLegendVisible = source.IsLegendVisible;

            if(source.IsLegendVisible)
            {
                destination.LegendPlacement = source.LegendPlacement;
                destination.LegendPadding = source.LegendPadding;
                destination.LegendOrientation = source.LegendOrientation;
                destination.LegendSymbolLength = source.LegendSymbolLength;
                destination.LegendPosition = source.LegendPosition;
                destination.LegendTextColor = source.LegendTextColor;
                destination.LegendFontSize = source.LegendFontSize;
                destination.LegendBackground = source.LegendBackground;
                destination.IsLegendVisible = source.IsLegendVisible;
                destination.LegendBorderThickness = source.LegendBorderThickness;
                destination.LegendBorder = source.LegendBorder;
            }

            return destination;
        }

        /// <summary>
        /// For each PlotView, a replacement control is created and the model is moved to it before
        /// the swap. The model is detached from the original first because an OxyPlot PlotModel can
        /// be attached to only one view at a time.
        /// </summary>
        public static void EnsurePlots(Visual visual)
        {
            List<PlotView> plots = SearchForPlots(visual);

            for (int i = 0; i < plots.Count; i++)
            {
                PlotView plot = plots[i];
                PlotView copy = CopyPlot(plot);
                PlotModel model = plot.Model;
                plot.Model = null;
                copy.Model = model;

                SwapPlots(plot.Parent as UIElement, plot, copy);
                // A null Parent means SwapPlots did not insert the copy, because the parent was
                // neither a Panel containing the plot nor a Viewbox. In that case the model is
                // handed back to the original control.
                if (copy.Parent == null)
                {
                    copy.Model = null;
                    plot.Model = model;
                }
                plot = copy;
            }
        }

        /// <summary>
        /// Puts copy where plot was. In a Panel it goes at the same child index, and in a Grid it
        /// also gets the same row, column and spans; in a Viewbox it becomes the Child. parent must
        /// not be null, since UpdateLayout is called on it.
        /// </summary>
        public static void SwapPlots(UIElement parent, PlotView plot, PlotView copy)
        {
            // The Grid attached values are read before the plot is removed. When the plot is not
            // in a Grid they read as the defaults, 0 for row and column and 1 for the spans.
            int row = Grid.GetRow(plot);
            int column = Grid.GetColumn(plot);
            int columnSpan = Grid.GetColumnSpan(plot);
            int rowSpan = Grid.GetRowSpan(plot);

            if(parent is Panel)
            {
                UIElementCollection children = (parent as Panel).Children;
                if(children.Contains(plot))
                {
                    int index = children.IndexOf(plot);
                    children.Remove(plot);
                    children.Insert(index, copy);
                }

                if(parent is Grid)
                {
                    Grid.SetColumn(copy, column);
                    Grid.SetRow(copy, row);
                    Grid.SetColumnSpan(copy, columnSpan);
                    Grid.SetRowSpan(copy, rowSpan);
                }
            }

            if(parent is Viewbox)
            {
                (parent as Viewbox).Child = copy;
            }

            parent.UpdateLayout();
            copy.InvalidatePlot(true);
        }

        /// <summary>
        /// The copy gets no model, since EnsurePlots assigns one. Width and Height are fixed to the
        /// original's ActualWidth and ActualHeight, so the copy keeps the rendered size rather than
        /// sizing itself automatically.
        /// </summary>
        public static PlotView CopyPlot(PlotView plot)
        {
            var copy = new PlotView()
            {
                Width = plot.ActualWidth,
                Height = plot.ActualHeight,
                Name = plot.Name,
                Background = plot.Background,
                Margin = plot.Margin
            };

            copy.IsMouseWheelEnabled = plot.IsMouseWheelEnabled;
            copy.IsManipulationEnabled = plot.IsManipulationEnabled;
            copy.DefaultTrackerTemplate = plot.DefaultTrackerTemplate;
            copy.Visibility = plot.Visibility;

            return copy;
        }

        public static List<PlotView> SearchForPlots(Visual visual)
        {
            List<PlotView> plots = new List<PlotView>();

            plots.AddRange(FindVisualChildren<PlotView>(visual));

            return plots;
        }

        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            return FindVisualChildren<T>(depObj, null);
        }

        /// <summary>
        /// This is a lazy, depth-first, pre-order walk: each matching child is yielded before its
        /// descendants, and matches nested inside other matches are returned too. depObj itself is
        /// never yielded, and a null depObj yields nothing. A null or empty childName turns off the
        /// name filter; otherwise only FrameworkElements whose Name equals it are yielded.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj, string childName) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        if (!string.IsNullOrEmpty(childName))
                        {
                            FrameworkElement frameworkElement = child as FrameworkElement;
                            if (frameworkElement != null && frameworkElement.Name == childName)
                            {
                                yield return (T)child;
                            }
                        }
                        else
                        {
                            yield return (T)child;
                        }
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child, childName))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
    }
}
