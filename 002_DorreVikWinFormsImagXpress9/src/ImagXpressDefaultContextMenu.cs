/*
 * Builds a right-click menu for ImageXView controls with fixed zoom levels, three fit modes,
 * toggles for dithering, antialiasing and smoothing, and an image-info command. The menu tree is
 * built once in the constructor, and every handler finds its target view through the root menu's
 * SourceControl at the moment it runs, so the menu holds no reference to any view. Popup handlers
 * copy the view's current state into the check marks just before the menu shows, and the toggle
 * click handlers write back the inverse of those marks, so they depend on the popup having run
 * first. Each handler does nothing when the source control is not an ImageXView.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace DorreVik.WinForms.ImagXpress9
{
    /// <summary>
    /// Both attributes keep this menu out of the designer surface and the toolbox.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    [System.ComponentModel.ToolboxItem(false)]
    public class ImagXpressDefaultContextMenu : System.Windows.Forms.ContextMenu
    {

        
        /// <summary>
        /// Only builds the item tree; no view is bound until the menu is shown over a control.
        /// </summary>
        public ImagXpressDefaultContextMenu()
        {

            this.LoadContextMenu();

        }

        /// <summary>
        /// The zoom items are kept as fields so menuItemZoomMain_Popup can clear and set their
        /// check marks each time the submenu opens.
        /// </summary>
        MenuItem menuItemZoomMain;
        MenuItem menuItemZoom25;
        MenuItem menuItemZoom50;
        MenuItem menuItemZoom100;
        MenuItem menuItemZoom200;
        MenuItem menuItemZoom300;
        MenuItem menuItemZoom400;
        MenuItem menuItemZoom500;
        MenuItem menuItemZoomBestFit;
        MenuItem menuItemZoomFitToWidth;
        MenuItem menuItemZoomFitToHeight;

        /// <summary>
        /// Check marks on the three toggle items are set in default_Popup; Image Info is only
        /// enabled or disabled there.
        /// </summary>
        MenuItem menuItemDither;
        MenuItem menuItemAntialias;
        MenuItem menuItemSmooth;
        MenuItem menuItemImageInfo;

        /// <summary>
        /// Resulting order is the Zoom submenu, Dither, Antialias, Smooth, a separator, then Image
        /// Info. Inside Zoom, the seven fixed percentages come first, then a separator and the
        /// three fit modes. The separators are plain "-" items with no handler and are not stored.
        /// </summary>
        void LoadContextMenu()
        {

            menuItemZoomMain = new MenuItem("Zoom");
            menuItemZoom25 = new MenuItem("25%", new EventHandler(menuItemZoom25_Click));
            menuItemZoom50 = new MenuItem("50%", new EventHandler(menuItemZoom50_Click));
            menuItemZoom100 = new MenuItem("100%", new EventHandler(menuItemZoom100_Click));
            menuItemZoom200 = new MenuItem("200%", new EventHandler(menuItemZoom200_Click));
            menuItemZoom300 = new MenuItem("300%", new EventHandler(menuItemZoom300_Click));
            menuItemZoom400 = new MenuItem("400%", new EventHandler(menuItemZoom400_Click));
            menuItemZoom500 = new MenuItem("500%", new EventHandler(menuItemZoom500_Click));
            menuItemZoomBestFit = new MenuItem("Best Fit", new EventHandler(menuItemZoomBestFit_Click));
            menuItemZoomFitToWidth = new MenuItem("Fit To Width", new EventHandler(menuItemZoomFitToWidth_Click));
            menuItemZoomFitToHeight = new MenuItem("Fit To Height", new EventHandler(menuItemZoomFitToHeight_Click));


            menuItemDither = new MenuItem("Dither", new EventHandler(menuItemDither_Click));
            menuItemAntialias = new MenuItem("Antialias", new EventHandler(menuItemAntialias_Click));
            menuItemSmooth = new MenuItem("Smooth", new EventHandler(menuItemSmooth_Click));
            menuItemImageInfo = new MenuItem("Image Info", new EventHandler(menuItemImageInfo_Click));

            // The root Popup refreshes only the toggles and Image Info; the zoom check marks are
            // refreshed separately, and only when the Zoom submenu itself opens.
            this.Popup += new EventHandler(default_Popup);
            menuItemZoomMain.Popup += new EventHandler(menuItemZoomMain_Popup);

            menuItemZoomMain.MenuItems.Add(menuItemZoom25);
            menuItemZoomMain.MenuItems.Add(menuItemZoom50);
            menuItemZoomMain.MenuItems.Add(menuItemZoom100);
            menuItemZoomMain.MenuItems.Add(menuItemZoom200);
            menuItemZoomMain.MenuItems.Add(menuItemZoom300);
            menuItemZoomMain.MenuItems.Add(menuItemZoom400);
            menuItemZoomMain.MenuItems.Add(menuItemZoom500);
            menuItemZoomMain.MenuItems.Add(new MenuItem("-"));
            menuItemZoomMain.MenuItems.Add(menuItemZoomBestFit);
            menuItemZoomMain.MenuItems.Add(menuItemZoomFitToWidth);
            menuItemZoomMain.MenuItems.Add(menuItemZoomFitToHeight);


            this.MenuItems.Add(menuItemZoomMain);
            this.MenuItems.Add(menuItemDither);
            this.MenuItems.Add(menuItemAntialias);
            this.MenuItems.Add(menuItemSmooth);
            this.MenuItems.Add(new MenuItem("-"));
            this.MenuItems.Add(menuItemImageInfo);


        }

  
        /// <summary>
        /// Runs each time the whole menu opens, so the check marks reflect the view even if its
        /// settings were changed in code since the last showing.
        /// </summary>
        void default_Popup(object sender, System.EventArgs e)
        {
            ContextMenu menu = (ContextMenu)sender;
            ImageXView imageXViewChild = menu.SourceControl as ImageXView;
            if (imageXViewChild != null)
            {
                menuItemDither.Checked = imageXViewChild.Dithered;
                menuItemAntialias.Checked = imageXViewChild.Antialias;
                menuItemSmooth.Checked = imageXViewChild.Smoothing;
                // Image Info is disabled while the view has no image, which keeps
                // menuItemImageInfo_Click from being reached in that state.
                menuItemImageInfo.Enabled = !(imageXViewChild.Image == null);
            }
        }

        /// <summary>
        /// GetContextMenu walks up from the clicked item to the root menu, whose SourceControl is
        /// the view the menu was opened on.
        /// </summary>
        void menuItemDither_Click(object sender, System.EventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            ContextMenu menu = menuItem.GetContextMenu();
            ImageXView imageXViewChild = menu.SourceControl as ImageXView;
            if (imageXViewChild != null)
            {
                // Writes the inverse of the check mark rather than reading Dithered again; if the
                // view changed while the menu was open, the mark set at popup time decides the new
                // value.
                imageXViewChild.Dithered = !menuItem.Checked;
            }
        }

        void menuItemAntialias_Click(object sender, System.EventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            ContextMenu menu = menuItem.GetContextMenu();
            ImageXView imageXViewChild = menu.SourceControl as ImageXView;
            if (imageXViewChild != null)
            {
                imageXViewChild.Antialias = !menuItem.Checked;
            }
        }

        void menuItemSmooth_Click(object sender, System.EventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            ContextMenu menu = menuItem.GetContextMenu();
            ImageXView imageXViewChild = menu.SourceControl as ImageXView;
            if (imageXViewChild != null)
            {
                imageXViewChild.Smoothing = !menuItem.Checked;
            }
        }

        /// <summary>
        /// Reachable only when default_Popup found an image, because the item is disabled
        /// otherwise.
        /// </summary>
        void menuItemImageInfo_Click(object sender, System.EventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            ContextMenu menu = menuItem.GetContextMenu();
            ImageXView imageXViewChild = menu.SourceControl as ImageXView;
            if (imageXViewChild != null)
            {
                imageXViewChild.ShowImageInfo();
            }
        }

        /// <summary>
        /// Clears all ten zoom-related marks, then sets at most one, so a stale mark from a
        /// previous showing never survives.
        /// </summary>
        void menuItemZoomMain_Popup(object sender, System.EventArgs e)
        {

            MenuItem menuItem = (MenuItem)sender;
            ContextMenu menu = menuItem.GetContextMenu();
            ImageXView imageXViewChild = menu.SourceControl as ImageXView;
            if (imageXViewChild != null)
            {
                // set zoom menu items for parent
                AutoResizeType autoResize = imageXViewChild.AutoResize;
                // The factor is scaled and truncated, not rounded: 0.5 gives 50 and checks 50%,
                // while 1.999 gives 199 and 0.333 gives 33, so no percentage is checked.
                double zoomAsDouble = imageXViewChild.ZoomFactor * 100;
                int zoomPercent = (int)zoomAsDouble;
                menuItemZoom25.Checked = false;
                menuItemZoom50.Checked = false;
                menuItemZoom100.Checked = false;
                menuItemZoom200.Checked = false;
                menuItemZoom300.Checked = false;
                menuItemZoom400.Checked = false;
                menuItemZoom500.Checked = false;
                menuItemZoomBestFit.Checked = false;
                menuItemZoomFitToWidth.Checked = false;
                menuItemZoomFitToHeight.Checked = false;

                // A fit mode takes priority; a percentage is only considered when AutoResize is
                // none of the three fit modes.
                switch (autoResize)
                {
                    case AutoResizeType.BestFit:
                        menuItemZoomBestFit.Checked = true;
                        break;
                    case AutoResizeType.FitWidth:
                        menuItemZoomFitToWidth.Checked = true;
                        break;
                    case AutoResizeType.FitHeight:
                        menuItemZoomFitToHeight.Checked = true;
                        break;
                    default:
                        // Any percentage outside the seven listed leaves every item unchecked.
                        switch (zoomPercent)
                        {
                            case 25:
                                menuItemZoom25.Checked = true;
                                break;
                            case 50:
                                menuItemZoom50.Checked = true;
                                break;
                            case 100:
                                menuItemZoom100.Checked = true;
                                break;
                            case 200:
                                menuItemZoom200.Checked = true;
                                break;
                            case 300:
                                menuItemZoom300.Checked = true;
                                break;
                            case 400:
                                menuItemZoom400.Checked = true;
                                break;
                            case 500:
                                menuItemZoom500.Checked = true;
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Each fixed-percentage item passes its percentage to the shared Zoom method.
        /// </summary>
        private void menuItemZoom25_Click(object sender, System.EventArgs e)
        {
            Zoom(sender, e, 25);
        }

        private void menuItemZoom50_Click(object sender, System.EventArgs e)
        {
            Zoom(sender, e, 50);
        }
        private void menuItemZoom100_Click(object sender, System.EventArgs e)
        {
            Zoom(sender, e, 100);
        }

        private void menuItemZoom200_Click(object sender, System.EventArgs e)
        {
            Zoom(sender, e, 200);
        }
        private void menuItemZoom300_Click(object sender, System.EventArgs e)
        {
            Zoom(sender, e, 300);
        }
        private void menuItemZoom400_Click(object sender, System.EventArgs e)
        {
            Zoom(sender, e, 400);
        }
        private void menuItemZoom500_Click(object sender, System.EventArgs e)
        {
            Zoom(sender, e, 500);
        }

        /// <summary>
        /// Clears any fit mode first and then sets the factor, so the next opening of the Zoom
        /// submenu checks the chosen percentage instead of a fit item.
        /// </summary>
        private void Zoom(object sender, System.EventArgs e, int percent)
        {

            MenuItem menuItem = (MenuItem)sender;
            ContextMenu menu = menuItem.GetContextMenu();
            ImageXView imageXViewChild = menu.SourceControl as ImageXView;
            if (imageXViewChild != null)
            {
                // BestFit, FitWidth, FitHeight and ResizeImage are all replaced with CropImage;
                // any other AutoResize value is left unchanged.
                switch (imageXViewChild.AutoResize)
                {
                    case AutoResizeType.BestFit:
                    case AutoResizeType.FitWidth:
                    case AutoResizeType.FitHeight:
                    case AutoResizeType.ResizeImage:
                        imageXViewChild.AutoResize = AutoResizeType.CropImage;
                        break;
                }

                // Maps the fixed menu percentages to exact factors, for example 25 becomes 0.25
                // and 300 becomes 3.
                switch (percent)
                {
                    case 25:
                        imageXViewChild.ZoomFactor = .25;
                        break;
                    case 50:
                        imageXViewChild.ZoomFactor = .50;
                        break;
                    case 100:
                        imageXViewChild.ZoomFactor = 1;
                        break;
                    case 200:
                        imageXViewChild.ZoomFactor = 2;
                        break;
                    case 300:
                        imageXViewChild.ZoomFactor = 3;
                        break;
                    case 400:
                        imageXViewChild.ZoomFactor = 4;
                        break;
                    case 500:
                        imageXViewChild.ZoomFactor = 5;
                        break;
                    default:
                        // The 100d divisor keeps the division in floating point: 150 gives 1.5,
                        // where integer division would give 1. None of the menu items reach this
                        // branch.
                        imageXViewChild.ZoomFactor = percent / 100d;
                        break;
                }


            }

        }

        /// <summary>
        /// The three fit items pass their mode to AutoSize.
        /// </summary>
        private void menuItemZoomBestFit_Click(object sender, System.EventArgs e)
        {
            AutoSize(sender, e, AutoResizeType.BestFit);
        }

        private void menuItemZoomFitToWidth_Click(object sender, System.EventArgs e)
        {
            AutoSize(sender, e, AutoResizeType.FitWidth);
        }

        private void menuItemZoomFitToHeight_Click(object sender, System.EventArgs e)
        {
            AutoSize(sender, e, AutoResizeType.FitHeight);
        }

        /// <summary>
        /// Changes only AutoResize and leaves ZoomFactor as it is; the Zoom submenu's popup then
        /// checks the fit item because fit modes take priority there.
        /// </summary>
        private void AutoSize(object sender, System.EventArgs e, AutoResizeType autoSize)
        {

            MenuItem menuItem = (MenuItem)sender;
            ContextMenu menu = menuItem.GetContextMenu();
            ImageXView imageXViewChild = menu.SourceControl as ImageXView;
            if (imageXViewChild != null)
            {
                imageXViewChild.AutoResize = autoSize;
            }

        }

    }
}
