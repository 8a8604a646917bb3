using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;

namespace DorreVik.WinForms.ImagXpress9
{
    /// <summary>
    /// Clients must use the <see cref="ImagXpress"/> component to create <see cref="ImageX"/> instances. ImageX is the foundation of <see cref="ImagXpress"/>. It provides 
    /// for exchange of image data to and from most standard image formats. You may even exchange data with individual pages of some formats. Support exists for 
    /// GIF, TIF and BMP as well as RAS and other formats. Image data may be exchanged from file, memory buffer or memory stream as well as other mechanisms. There are overloaded 
    /// versions of most methods to support variances among the current data set.
    /// </summary>
    /// <remarks>
    /// <block subset="none">
    /// Some format characteristics that may not be familiar:
    /// <para>Windows BMP format consists of a single page</para>
    /// </block>
    /// </remarks>
	public class ImageX : MarshalByRefObject, IDisposable
	{
        #region Private fields

        private bool disposed;
        private ImagXpress _workspace;
        private ImageXTagCollection _tags;
        private ImageXIptcCollection _iptcCol;
        private ImageCalsCollection _calsCol;
        private LoadOptions _loadOptions;
        internal int _imageId;
        internal int _unmanagedMemorySize;
        private ImageXData _imageXData;
        private bool _dirtyTags;
        private bool _dirtyIptcDataSet;
        private bool _dirtyCalsTag;
        private bool _undoEnabled;
        private bool _isCadFastOpen;
        private ImageXView _currentView;
        private Graphics _currentGraphics;
        private Bitmap _currentGraphicsBitmap;
        private Resolution _currentGraphicsResolution;
        private ImageXEventsDelegate _eventsDelegate;
        private ImageChangedDelegate _imageChangedDelegate;
        private string _fileName = String.Empty;
        private int _page = 1;
        internal IntPtr _imagePointer = IntPtr.Zero;
        private bool _autoInvalidate = true;

        #endregion Private fields

        #region Managed properties and methods

        /// <summary>
        /// Constructs a new instance of a <see cref="ImageX"/> component for the passed <see cref="ImagXpress"/> component.
        /// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        public ImageX(ImagXpress imagXpress)
        {
            Initialize(imagXpress);
        }

        /// <summary>
        /// Constructs a new instance of a <see cref="ImageX"/> component for the special case create with specified image buffer values.
        /// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="width">Width of created image.</param>
        /// <param name="height">Height of created image.</param>
        /// <param name="bitsPerPixel">Bits per pixel of created image.</param>
        /// <param name="backColor">Background <see cref="Color"/> of created image.</param>
        public ImageX(ImagXpress imagXpress, int width, int height, int bitsPerPixel, Color backColor)
        {
            Result result = Result.Ok;

            Initialize(imagXpress);
            // ToOle yields an OLE color value, which carries no alpha.
            int backColorOle = ColorTranslator.ToOle(backColor);
            // This constructor fixes the resolution at 100 by 100 per inch.
            Resolution tempResolution = new Resolution(100, 100, GraphicsUnit.Inch);

            // Create a derived image from the workspace image buffer
            if ((result = WorkerImports.IX_CreateImage(this._imagePointer, width, height, bitsPerPixel, backColorOle, ref tempResolution._data, false)) != Result.Ok)
            {
                ErrorHandler.HandleError(this, result);
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Constructs a new instance of a <see cref="ImageX"/> component for the special case create with specified image buffer values.
        /// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="width">Width of created image.</param>
        /// <param name="height">Height of created image.</param>
        /// <param name="bitsPerPixel">Bits per pixel of created image.</param>
        /// <param name="backColor">Background <see cref="Color"/> of created image.</param>
        /// <param name="resolution">Resolution of created image.</param>
        /// <param name="virtualImage">Indicates whether or not to create an internal virtual image.</param>
        public ImageX(ImagXpress imagXpress, int width, int height, int bitsPerPixel, Color backColor, Resolution resolution, bool virtualImage)
        {
            Result result = Result.Ok;

            Initialize(imagXpress);
            int backColorOle = ColorTranslator.ToOle(backColor);

            // Create a derived image from the workspace image buffer
            if ((result = WorkerImports.IX_CreateImage(this._imagePointer, width, height, bitsPerPixel, backColorOle, ref resolution._data, virtualImage)) != Result.Ok)
            {
                ErrorHandler.HandleError(this, result);
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// ValidateWorkspace tests to see if passed reference is an empty reference.
        /// </summary>
        /// <param name="workspace">The reference will be tested to see if it points to a valid object.</param>
        private static void ValidateWorkspace(ImagXpress workspace)
        {
            bool validated = false;

            // Only a null reference is rejected, before any native call uses the workspace's
            // Worker.
            if (workspace != null)
            {
                validated = (workspace != null);
            }

            if (!validated)
            {
                throw new ImageXException("A valid ImagXpress component must be passed in.");
            }
        }

        /// <summary> The Initialize method handles the construction workload for <see cref="ImageX"/> objects, Public properties are set to 
        /// their defaults, Private members are constructed and initilized as well. 
        /// </summary>
        /// <param name="workspace">The image workspace for attaching images. This parameter must be valid.</param>
        private void Initialize(ImagXpress workspace)
        {
            // Protected against rentrancy
            lock (typeof(ImageX))
            {
                // Dispose takes the same type-wide lock. Creating and releasing native buffers is
                // therefore serialized across every instance, including a release that runs on the
                // finalizer thread.
                Result result = Result.Ok;

                ValidateWorkspace(workspace);

                _workspace = workspace;

                // Create the image buffer, single thread only
                if ((result = WorkerImports.IX_CreateImageBuffer(this._workspace.Worker, out this._imageId, out this._imagePointer)) != Result.Ok)
                {
                    ErrorHandler.HandleError(this, result);
                }

                // The data object shares the buffer id and pointer, so Resolution and ImageXData
                // refer to this same buffer.
                this._imageXData = new ImageXData(this._imageId, this._imagePointer);

                // Register the event delegates
                if (this._imagePointer != IntPtr.Zero)
                {
                    // The delegate is kept in a field because the engine holds only a native
                    // function pointer to it. Without this reference the garbage collector could
                    // reclaim the delegate while the buffer can still raise events, and the engine
                    // would call into freed code.
                    this._eventsDelegate = new ImageXEventsDelegate(this.OnImageXWorkerEvent);
                    if ((result = WorkerImports.IX_RegisterImageBufferEventDelegate(_imagePointer, _eventsDelegate)) != Result.Ok)
                    {
                        ErrorHandler.HandleError(this, result);
                    }

                    // Held in a field for the same reason as the events delegate. The engine calls
                    // it whenever the image or undo data change size.
                    this._imageChangedDelegate = new ImageChangedDelegate(this.OnImageChanged);
                    if ((result = WorkerImports.IX_RegisterImageBufferChangedDelegate(_imagePointer, _imageChangedDelegate)) != Result.Ok)
                    {
                        ErrorHandler.HandleError(this, result);
                    }
                }
            }

            // Keeps this object reachable until the native calls above have returned. Without it,
            // the finalizer could run while a call still holds only the raw pointer and free the
            // buffer under it. The same call ends most members below for the same reason.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// ~ImageX
        /// </summary>
        ~ImageX()
        {
            Dispose(false);
        }

        /// <summary>
        /// Clean up.
        /// </summary>
        public void Dispose()
        {
            // Done before the release so the finalizer is skipped even if releasing throws.
            GC.SuppressFinalize(this);

            // Do not change this code. Put cleanup code in the Dispose(bool disposing) method
            Dispose(true);
        }

        /// <summary>
        /// Dispose of this reference.
        /// </summary>
        /// <param name="disposing">True when called from <see cref="Dispose()"/>, false when called from the finalizer.</param>
        private void Dispose(bool disposing)
        {
            // Protected against rentrancy
            lock (typeof(ImageX))
            {
                // The guard makes repeated Dispose calls, and a finalizer run after them, do
                // nothing.
                if (!disposed)
                {
                    try
                    {
                        // Managed members are touched only on an explicit Dispose; from the
                        // finalizer they may already have been finalized.
                        if (disposing)
                        {
                            ReleaseManagedResources();
                        }
                        
                        ReleaseUnmanagedResources();
                    }
                    finally
                    {
                        // Set in finally so a release that throws is not attempted again on the
                        // next call.
                        this.disposed = true;
                    }
                }
            }
        }

        /// <summary>
        /// Release resources that are managed only.
        /// </summary>
        private void ReleaseManagedResources()
        {
            // Present only if GetGraphics was called without a matching ReleaseGraphics; unsaved
            // drawing is discarded.
            if (this._currentGraphicsBitmap != null)
            {
                this._currentGraphicsBitmap.Dispose();
                this._currentGraphicsBitmap = null;
            }
            if (this._currentGraphics != null)
            {
                this._currentGraphics.Dispose();
                this._currentGraphics = null;
            }

            if (this._tags != null)
            {
                this._tags.Clear();
                this._tags = null;
            }

            // Clearing the workspace also stops OnImageXWorkerEvent from forwarding events after
            // disposal.
            if (this._workspace != null)
            {
                this._workspace = null;
            }
        }

        /// <summary>
        /// Release unmanaged resources.
        /// </summary>
        private void ReleaseUnmanagedResources()
        {
            // If the worker dll has already been unloaded, we need to avoid accessing worker functions.
            if (WorkerImports.IsWorkerDllLoaded())
            {
                // The steps below run in a fixed order. First the memory pressure is returned to
                // the GC. Then an open CAD file is closed while the buffer still exists, and the
                // callbacks are unregistered so the engine can no longer call into this object.
                // Only then is the buffer disposed.
                if (IsAttached)
                {
                    // By setting the image memory size to 0 now, we guarantee that 
                    // the RemoveMemoryPressure function will be called before we release the image
                    // buffer. This is important because the garbage collector runs at a different
                    // priority than this code.
                    this.SetUnmanagedMemorySize(0);

                    // Close the CAD file, if needed
                    CadFileClose();

                    // Release the image buffer delegates first
                    WorkerImports.IX_ReleaseImageBufferDelegates(_imagePointer);

                    // Dispose of the image buffer
                    WorkerImports.IX_DisposeImageBuffer(_imagePointer);
                }

                // Deletion by id is separate from disposing the pointer and runs even when the
                // pointer is already zero.
                if (_imageId != 0)
                {
                    // Delete this image buffer
                    WorkerImports.IX_DeleteImageBuffer(_imageId);
                }
            }

            // Zeroing both makes IsAttached false and keeps a second pass from touching the
            // engine.
            this._imagePointer = IntPtr.Zero;
            this._imageId = 0;
        }

        /// <summary>
        /// Indicates if there is a valid image imbedded.
        /// </summary>
        internal bool IsAttached
        {
            get
            {
                // False once the unmanaged release has run, or if the engine returned no pointer.
                return (_imagePointer != IntPtr.Zero);
            }
        }

        /// <summary>
        /// Delegate type for image-changed event
        /// </summary>
        /// <param name="newImageSize">The new size of the image buffer.</param>
        /// <param name="newUndoImageSize">The new size of the undo image buffer.</param>
        internal delegate void ImageChangedDelegate(int newImageSize, int newUndoImageSize);

        /// <summary>
        /// Invoked when the image size changes
        /// </summary>
        /// <param name="newImageSize">The new size of the image buffer.</param>
        /// <param name="newUndoImageSize">The new size of the undo image buffer.</param>
        private void OnImageChanged(int newImageSize, int newUndoImageSize)
        {
            // Keep track of the image buffer's size so the
            // GC has information about the managed memory footprint
            SetUnmanagedMemorySize(newImageSize + newUndoImageSize);

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Assign a value to the unmanaged memory
        /// </summary>
        /// <param name="newSize">The new size of the managed memory. Ignored if zero.</param>
        private void SetUnmanagedMemorySize(int newSize)
        {
            // Pressure given to the GC is always removed in exactly the amount added earlier, so
            // the two calls stay balanced. Example: going from 4,000,000 to 6,000,000 bytes
            // removes 4,000,000 and adds 6,000,000. Going to 0 removes 4,000,000 and adds nothing,
            // and an unchanged size makes no calls. OnImageChanged passes image plus undo bytes,
            // so 3,000,000 + 3,000,000 is reported as 6,000,000.
            if (_unmanagedMemorySize != newSize)
            {
                if (_unmanagedMemorySize != 0)
                {
                    GC.RemoveMemoryPressure(_unmanagedMemorySize);
                }

                _unmanagedMemorySize = newSize;

                // Only call AddMemoryPressure when !0
                if (_unmanagedMemorySize != 0)
                {
                    // GC.AddMemoryPressure does not accept zero, so a size of zero only records
                    // that nothing is reported.
                    GC.AddMemoryPressure(_unmanagedMemorySize);
                }
            }
        }

        /// <summary>
        /// Delegate type for events raised by the image buffer worker.
        /// </summary>
        internal delegate void ImageXEventsDelegate(ref EventData eventData);

        /// <summary>
        /// Delegate that can receive event info from the image buffer on the worker thread.
        /// </summary>
        /// <param name="eventData">Unmanaged pointer to struct containing event information</param>
        private void OnImageXWorkerEvent(ref EventData eventData)
        {
            // Only progress and image status events are forwarded; any other id is ignored. The
            // workspace check matters once Dispose has cleared it.
            switch (eventData.Id)
            {
                case(IxEventId.ProgressEvent):
                {
                    // Call parent Progress event
                    if (this._workspace != null)
                    {
                        this._workspace.FireProgressEvent(eventData.progress);
                    }

                    break;
                }
                case (IxEventId.ImageStatusEvent):
                {
                    if (this._workspace != null)
                    {
                        this._workspace.FireImageStatusEvent(eventData.imageStatus);
                    }

                    break;
                }
            }
                
            GC.KeepAlive(this);
        }
        #endregion Managed properties and methods

		#region Public Properties


        /// <summary>
        /// Read by Save(string) to pass the view with the annotation options.
        /// </summary>
        internal ImageXView CurrentView
        {
            get
            {
                return this._currentView;
            }

            set
            {
                this._currentView = value;
            }
        }

        /// <summary>
	    /// Sets or returns the palette table of the image. 
        /// This property is used for image formats that utilize color palettes.
	    /// The palette colors are copied and inserted into a <see cref="ColorPalette"/> object that is returned.
	    /// Similarly, when setting, the <see cref="ColorPalette"/> values are copied into the palette table of the image.
	    /// the Palette will throw an exception if the image is not a palettized type.
	    /// </summary>
        /// <seealso cref="CreateColorPalette(int)"/>
        /// <seealso cref="CreateColorPalette(PixelFormat)"/>
        /// <seealso cref="ImagXpress.LicensingDetailsStructured"/>
	    public ColorPalette Palette
	    {
	        get
	        {
                Result result = Result.Ok;
                Color palColor = Color.Empty;
                int colorValue = 0;
                int bpp = this.ImageXData.BitsPerPixel;
                // The returned palette is a new object built here. Changing its entries does not
                // alter the image until it is assigned back through the setter.
                ColorPalette palette = ImageX.CreateColorPalette(bpp);

	            int paletteEntries = 0;

                if ((result = WorkerImports.IX_GetNumberPaletteEntries(_imagePointer, out paletteEntries)) == Result.Ok)
                {
                    
                    if (paletteEntries > 0)
                    {
                        // At most as many entries as both the engine and the GDI+ palette hold are
                        // copied. An 8-bit image with 256 engine entries fills all 256 slots,
                        // while 16 engine entries leave slots 16 to 255 as created. The loop stops
                        // at the first failed read, and that result is reported after the loop.
                        int actualEntries = Math.Min(paletteEntries, palette.Entries.Length);
                        bool done = false;
                        int current = 0;

                        while (!done)
                        {
                            result = WorkerImports.IX_GetPaletteColor(_imagePointer, current, out colorValue);
                            // Engine colors are Win32 color values, read with FromWin32 and
                            // written back with ToWin32, so alpha is not kept.
                            palColor = ColorTranslator.FromWin32(colorValue);
                            palette.Entries[current] = palColor;
                            current++;

                            done = ((result != Result.Ok) || (current >= actualEntries));
                        }

                        if (result != Result.Ok)
                        {
                            ErrorHandler.HandleError(this, result);
                        }
                    }
                }
                else
                {
                    ErrorHandler.HandleError(this, result);
                }

                GC.KeepAlive(this);
                return (palette);
            }

            set
	        {
                ColorPalette palette = value;

                // A null palette is ignored.
                if (palette != null)
                {
                    int paletteEntries = 0;
                    Result result = Result.Ok;

                    if ((result = WorkerImports.IX_GetNumberPaletteEntries(_imagePointer, out paletteEntries)) == Result.Ok)
                    {
                        if (paletteEntries > 0)
                        {
                            int colorValue = 0;
                            Color palColor = Color.Empty;
                            bool done = false;
                            int current = 0;

		                    while (!done)
		                    {
			                    // Only as many entries as both sides hold are written. Extra
			                    // palette entries are not sent, and engine entries beyond the
			                    // palette keep their colors.
			                    int actualEntries = Math.Min(paletteEntries, palette.Entries.Length);
			                    palColor = palette.Entries[current];
			                    colorValue = ColorTranslator.ToWin32(palColor);
			                    result = WorkerImports.IX_SetPaletteColor(_imagePointer, current, colorValue);
			                    current ++;
			                    done = ((result != Result.Ok) || (current >= actualEntries));
		                    }

                            if (result != Result.Ok)
                            {
                                ErrorHandler.HandleError(this, result);
                            }

                            // Since we have changed the image data, we need to invalidate the image here
                            WorkerImports.IX_InvalidateImageBuffer(_imagePointer);
                        }
                    }
                    else
                    {
                        ErrorHandler.HandleError(this, result);
                    }
                }

                GC.KeepAlive(this);
            }
	    }

		#endregion Public Properties

        #region Public Methods
        /// <summary>
        /// This method returns a <see cref="ColorPalette"/> for image of the passed color depth. Commonly used to set or get a color palette.
        /// </summary>
        /// <param name="bitsPerPixel">Int value of the color depth, needs to be 1, 4 or 8 bits per pixel.</param>
        /// <returns><see cref="ColorPalette"/>
        /// <seealso cref="Palette"/>
        /// <seealso cref="CreateColorPalette(PixelFormat)"/>
        /// <seealso cref="ImagXpress.LicensingDetailsStructured"/></returns>
        public static ColorPalette CreateColorPalette(int bitsPerPixel)
        {
            ColorPalette colorPalette;
            PixelFormat pixFormat;

            // Any depth other than 1, 4 or 8 maps to 24bpp, whose GDI+ palette has no entries.
            switch (bitsPerPixel)
            {
                case 1:
                    pixFormat = PixelFormat.Format1bppIndexed;
                    break;
            
                case 4:
                    pixFormat = PixelFormat.Format4bppIndexed;
                    break;
            
                case 8:
                    pixFormat = PixelFormat.Format8bppIndexed;
                    break;
            
                default:
                    pixFormat = PixelFormat.Format24bppRgb;
                    break;
            }

            colorPalette = ImageX.CreateColorPalette(pixFormat);

            return (colorPalette);
        }

        /// <summary>
        /// This method returns a <see cref="ColorPalette"/> for image of the passed color image format. Commonly used to set or get a color palette.
        /// </summary>
        /// <param name="pixelFormat">
        /// Must be one of:<para />
        /// <block subset="none">
        /// <list type="table">
        ///     <item><term>**Format1bppIndexed**</term><description>The pixel format is 1 bit per pixel indexed.</description></item>
        ///     <item><term>**Format4bppIndexed**</term><description>The pixel format is 4 bit per pixel indexed.</description></item>
        ///     <item><term>**Format8bppIndexed**</term><description>The pixel format is 8-bits-per-pixel, color indexed.</description></item>
        /// </list>
        /// </block>
        /// </param> 
        /// <returns><see cref="ColorPalette"/><seealso cref="Palette"/>
        /// <seealso cref="CreateColorPalette(int)"/>
        /// <seealso cref="ImagXpress.LicensingDetailsStructured"/></returns>
        public static ColorPalette CreateColorPalette(PixelFormat pixelFormat)
        {
            ColorPalette colorPalette;

            // A 1x1 bitmap is created only to obtain a palette of the right size; the palette
            // stays usable after the bitmap is disposed.
            Bitmap bmp = new Bitmap(1, 1, pixelFormat);
            colorPalette = bmp.Palette;
            bmp.Dispose();

            return (colorPalette);
        }

        /// <summary>
        /// Method loads an image buffer from <paramref name="filename"/> <br />
        /// Always loads first page in a multi-page image.
        /// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="filename">Fully-qualified name of the file to be loaded.</param>
        /// <returns><see cref="ImageX"/>
        public static ImageX FromFile(ImagXpress imagXpress, string filename)
        {
            // Just call noload ctor, then call overloaded Load with defaults for the remaining parameters.
            ImageX imgX = null;
            imgX = new ImageX(imagXpress);
            // Page 0 is the first page.
            imgX.LoadFile(filename, 0);
            return (imgX);
        }

        /// <summary>
        /// Method loads an image buffer from <paramref name="filename"/> and <paramref name="pageNumber"/>
        /// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="filename">Fully-qualified name of the file to be loaded.</param>
        /// <param name="pageNumber">Specifies the particular page of a multi-page image, pages are zero relative.</param>
        /// <returns><see cref="ImageX"/>
        public static ImageX FromFile(ImagXpress imagXpress, string filename, int pageNumber)
        {
            // Just call noload ctor, then call overloaded Load with defaults for the remaining parameters.
            ImageX imgX = null;
            imgX = new ImageX(imagXpress);
            imgX.LoadFile(filename, pageNumber);
            return (imgX);
        }

        private void LoadFile(string filename, int pageNumber)
        {
            Result result = Result.Ok;

            // Cached tag, IPTC and CALS collections belong to the previous image. They are dropped
            // and their dirty flags cleared so a later save does not write them into the newly
            // loaded one.
            if (this._tags != null)
            {
                this._tags.Clear();
                this._tags = null;
                this._dirtyTags = false;
            }

            if (this._iptcCol != null)
            {
                this._iptcCol.Clear();
                this._iptcCol = null;
                this._dirtyIptcDataSet = false;
            }

            if (this._calsCol != null)
            {
                this._calsCol.Clear();
                this._calsCol = null;
                this._dirtyCalsTag = false;
            }

            // Store values for re-load operations
            this._fileName = filename;
            // File name and page are kept so the Page setter can reload. Null options make that
            // reload take the plain path.
            this._page = pageNumber;
            this._loadOptions = null;

            // Load this image buffer with the desired image file
            if ((result = WorkerImports.IX_LoadFile(this._imagePointer, filename, pageNumber)) != Result.Ok)
            {
                ErrorHandler.HandleError(this, result);
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Method loads an image buffer from <paramref name="filename"/> using the passed <see cref="LoadOptions"/>.
        /// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="filename">Fully-qualified name of the file to be loaded.</param>
        /// <param name="loadOptions"><see cref="LoadOptions"/> defines a set of load options to consider when loading an image.</param>
        /// <returns><see cref="ImageX"/>
        public static ImageX FromFile(ImagXpress imagXpress, string filename, LoadOptions loadOptions)
        {
            // Just call noload ctor, then call overloaded Load with the defaults for the remaining parameters.
            ImageX imgX = null;
            imgX = new ImageX(imagXpress);
            imgX.LoadFile(filename, 0, loadOptions);
            return(imgX);
        }

        /// <summary>
        /// Method loads an image buffer from <paramref name="filename"/> and <paramref name="pageNumber"/> using the passed <see cref="LoadOptions"/>.
        /// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="filename">Fully-qualified name of the file to be loaded.</param>
        /// <param name="pageNumber">Specifies the particular page of a multi-page image, pages are zero relative.</param>
        /// <param name="loadOptions"><see cref="LoadOptions"/> defines a set of load options to consider when loading an image.</param>
        /// <returns><see cref="ImageX"/>
        public static ImageX FromFile(ImagXpress imagXpress, string filename, int pageNumber, LoadOptions loadOptions)
        {
            // Just call noload ctor, then call overloaded Load with the remaining parameters.
            ImageX imgX = null;
            imgX = new ImageX(imagXpress);
            imgX.LoadFile(filename, pageNumber, loadOptions);
            return(imgX);
        }

        private void LoadFile(string filename, int pageNumber, LoadOptions loadOptions)
        {
            Result result = Result.Ok;

            if (this._tags != null)
            {
                this._tags.Clear();
                this._tags = null;
                this._dirtyTags = false;
            }

            if (this._iptcCol != null)
            {
                this._iptcCol.Clear();
                this._iptcCol = null;
                this._dirtyIptcDataSet = false;
            }

            if (this._calsCol != null)
            {
                this._calsCol.Clear();
                this._calsCol = null;
                this._dirtyCalsTag = false;
            }

            // Store values for manual reload operations
            this._fileName = filename;
            this._page = pageNumber;
            // Stored so the Page setter reloads with the same options. It must not be null, since
            // its members are dereferenced below.
            this._loadOptions = loadOptions;

            // Calls internal to cache options.
            this._loadOptions.Update();

            // Load this image buffer with the desired image file
            if ((result = WorkerImports.IX_LoadFileWithOptions(this._imagePointer, filename, pageNumber, ref loadOptions.Internet._data, ref loadOptions._data, ref loadOptions.Jpeg._data, ref loadOptions.Metafile._data, ref loadOptions.Pdf._data, ref loadOptions.Pic._data, ref loadOptions.Raw._data, ref loadOptions.Tiff._data, ref loadOptions.Jbig2._data, ref this.LoadOptions.Cad._data, ref this.LoadOptions.HdPhoto._data)) != Result.Ok)
            {
                ErrorHandler.HandleError(this, result);
            }

            this.LoadOptions.Cad.CloseCadDataHandle();

            GC.KeepAlive(this);
        }

        /// <summary>
        /// The method loads an image buffer from <paramref name="stream"/>. 
        /// Loads the first page of a multi-page image.
        /// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="stream"><see cref="Stream"/> to be loaded.</param>
        /// <returns><see cref="ImageX"/>
        public static ImageX FromStream(ImagXpress imagXpress, Stream stream)
        {
            // Just call noload ctor, then call overloaded Load with defaults for the remaining parameters.
            ImageX imgX = null;
            imgX = new ImageX(imagXpress);
            imgX.LoadFromStream(stream, 0);

            return (imgX);
        }

        /// <summary>
        /// The method loads an image buffer from <paramref name="stream"/> <paramref name="pageNumber"/>.
        /// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="stream"><see cref="Stream"/> to be loaded.</param>
        /// <param name="pageNumber">Specifies the particular page of a multi-page image, pages are zero relative.</param>
        /// <returns><see cref="ImageX"/>
        public static ImageX FromStream(ImagXpress imagXpress, Stream stream, int pageNumber)
        {
            // Just call noload ctor, then call overloaded Load with defaults for the remaining parameters.
            ImageX imgX = new ImageX(imagXpress);
            imgX.LoadFromStream(stream, pageNumber);

            return (imgX);
        }

        /// <summary>
        /// Method loads image data from <paramref name="stream"/><br /> using the passed <see cref="LoadOptions"/>.
        /// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="stream"><see cref="Stream"/> to be loaded.</param>
        /// <param name="loadOptions"><see cref="LoadOptions"/> defines a set of load options to consider when loading an image.</param>
        /// <returns><see cref="ImageX"/>
        public static ImageX FromStream(ImagXpress imagXpress, Stream stream, LoadOptions loadOptions)
        {
            // Just call noload ctor, then call overloaded Load with defaults for the remaining parameters.
            ImageX imgX = null;
            imgX = new ImageX(imagXpress);
            imgX.LoadFromStream(stream, 0, loadOptions);

            return (imgX);
        }

        /// <summary>
        /// The method loads an image from <paramref name="stream"/> and <paramref name="pageNumber"/> using the passed <see cref="LoadOptions"/>.
        /// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="stream"><see cref="Stream"/> to be loaded.</param>
        /// <param name="pageNumber">Specifies the particular page of a multi-page image, pages are zero relative.</param>
        /// <param name="loadOptions"><see cref="LoadOptions"/> defines a set of load options to consider when loading an image.</param>
        /// /// <returns><see cref="ImageX"/><seealso cref="ImageX.FromStream(ImagXpress, Stream)"/><seealso cref="ImageX.FromStream(ImagXpress, Stream, LoadOptions)"/>
        public static ImageX FromStream(ImagXpress imagXpress, Stream stream, int pageNumber, LoadOptions loadOptions)
        {
            // Just call noload ctor, then call overloaded Load with the remaining parameters.
            ImageX imgX = null;
            imgX = new ImageX(imagXpress);
            imgX.LoadFromStream(stream, pageNumber, loadOptions);

            return (imgX);
        }

        /// <summary>
        /// Reads the whole stream from its current position into memory before loading; the stream
        /// is neither rewound nor closed.
        /// </summary>
        private void LoadFromStream(Stream stream, int pageNumber)
        {
            Result result = Result.Ok;
            byte[] buffer = null;

            if (this._tags != null)
            {
                this._tags.Clear();
                this._tags = null;

                this._dirtyTags = false;
            }

            if (this._iptcCol != null)
            {
                this._iptcCol.Clear();
                this._iptcCol = null;
                this._dirtyIptcDataSet = false;
            }

            if (this._calsCol != null)
            {
                this._calsCol.Clear();
                this._calsCol = null;
                this._dirtyCalsTag = false;
            }

            // Copy the contents of the stream to a temporary buffer
            ReadStream(stream, ref buffer);

            // Store the page, as the other loads do
            this._page = pageNumber;

            // Load this image buffer with image data copied from the buffer
            if ((result = WorkerImports.IX_LoadBuffer(this._imagePointer, buffer, buffer.Length, pageNumber)) != Result.Ok)
            {
                ErrorHandler.HandleError(this, result);
            }

            GC.KeepAlive(this);
        }

        private void LoadFromStream(Stream stream, int pageNumber, LoadOptions loadOptions)
        {
            Result result = Result.Ok;
            byte[] buffer = null;

            if (this._tags != null)
            {
                this._tags.Clear();
                this._tags = null;
            }

            // Copy the contents of the stream to a temporary buffer
            ReadStream(stream, ref buffer);

            // Store values for re-load operations
            this._page = pageNumber;
            this._loadOptions = loadOptions;

            // Calls internal to cache options.
            this._loadOptions.Update();

            // Load this image buffer with image data copied from the buffer
            if ((result = WorkerImports.IX_LoadBufferWithOptions(this._imagePointer, buffer, buffer.Length, pageNumber, ref loadOptions._data, ref loadOptions.Jpeg._data, ref loadOptions.Metafile._data, ref loadOptions.Pdf._data, ref loadOptions.Pic._data, ref loadOptions.Raw._data, ref loadOptions.Tiff._data, ref loadOptions.Jbig2._data, ref loadOptions.Cad._data, ref loadOptions.HdPhoto._data)) != Result.Ok)
            {
                ErrorHandler.HandleError(this, result);
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Utility method to read a stream into a byte buffer for various uses internally.
        /// </summary>
        /// <param name="stream">Stream to read.</param>
        /// <param name="buffer">Buffer used to copy into.</param>
        private static void ReadStream(Stream stream, ref byte[] buffer)
        {
            // At every Read call, totalBytesRead plus sizeToRead equals buffer.Length, so a read
            // never runs past the end of the buffer. A short read only shrinks the request for the
            // rest of the current 64000-byte block; a full read grows the buffer by another block.
            // Example with a 100,000-byte stream: the first read returns 64000 and the buffer
            // grows to 128,000. The second returns 36,000 and the request drops to 28,000. The
            // third returns 0 and the buffer is trimmed to 100,000. An empty stream yields a
            // zero-length buffer.
            int bytesRead = 0;
            int totalBytesRead = 0;
            const int InitialGrowSize = 64000;
            int sizeToRead = InitialGrowSize; // just to start off with

            buffer = new byte[InitialGrowSize];

            while ((bytesRead = stream.Read(buffer, totalBytesRead, sizeToRead)) != 0)
            {
                if (bytesRead != sizeToRead)
                {
                    sizeToRead = (sizeToRead - bytesRead);
                }
                else
                {
                    sizeToRead = InitialGrowSize;

                    // resize buffer
                    buffer = (byte[])Redim(buffer, buffer.Length + sizeToRead);
                }

                totalBytesRead = totalBytesRead + bytesRead;
            }

            // Trimmed so buffer.Length is the exact byte count passed to the engine.
            buffer = (byte[])Redim(buffer, totalBytesRead);
        }

        /// <summary>
        /// Creates a copy of the array with the desired size, keeping as many elements as fit.
        /// </summary>
        /// <param name="origArray">Original array to be resized.</param>
        /// <param name="desiredSize">Desired size of resized origarray</param>
        /// <returns><see cref="Array"/></returns>
        internal static Array Redim(Array origArray, int desiredSize)
        {
            // Works for any element type. Growing pads with default values, and shrinking drops
            // the tail. Example: a 5-element int array redimmed to 3 keeps elements 0 to 2;
            // redimmed to 8 it keeps all 5, followed by 3 zeros.
            Type elementType = origArray.GetType().GetElementType();
            Array newArray = Array.CreateInstance(elementType, desiredSize);
            Array.Copy(origArray, 0, newArray, 0, Math.Min(origArray.Length, desiredSize));
            return(newArray);
        }

        /// <summary> 
        /// The method loads an ImageX off the passed <see cref="Bitmap"/>
        /// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="bitmap"><see cref="Bitmap"/> from which to create <see cref="ImageX"/>.</param>
        /// <returns><see cref="ImageX"/>
        public static ImageX FromBitmap(ImagXpress imagXpress, Bitmap bitmap)
        {
            ImageX imgX = null;
            Result result = Result.Ok;

            // Get the bitmap information
            int bitsPerPixel = 24;
            bool paletted = false;
            bool valid = false;

            // Only these five formats are copied from the locked bits. Any other format goes
            // through an HBITMAP below.
            switch (bitmap.PixelFormat)
            {
                case PixelFormat.Format1bppIndexed:
                    bitsPerPixel = 1;
                    paletted = true;
                    valid = true;
                    break;
                    
                case PixelFormat.Format4bppIndexed:
                    bitsPerPixel = 4;
                    paletted = true;
                    valid = true;
                    break;
                    
                case PixelFormat.Format8bppIndexed:
                    bitsPerPixel = 8;
                    paletted = true;
                    valid = true;
                    break;
                    
                case PixelFormat.Format24bppRgb:
                    bitsPerPixel = 24;
                    paletted = false;
                    valid = true;
                    break;
                    
                case PixelFormat.Format32bppArgb:
                    bitsPerPixel = 32;
                    paletted = false;
                    valid = true;
                    break;
                    
                default:
                    valid = false;
                    break;
            }

            if (valid) 
            {
                // Commonly, our bitmap has the same structure of the destination
                // worker image so we can directly copy from one to the other
                imgX = new ImageX(imagXpress);

                int numColors = 0;
                int[] colors = null;

                if (paletted)
                {
                    numColors = bitmap.Palette.Entries.Length;
                    colors = new int [numColors];
                    for (int n=0; n<numColors; n++)
                    {
                        // Palette entries are passed as ARGB integers, unlike the Win32 color
                        // values used by the Palette property.
                        colors[n] = bitmap.Palette.Entries[n].ToArgb();
                    }
                }
                else
                {
                    // Create a dummy array to fill the colors parameter
                    colors = new int[1];
                    // A one-element array with numColors 0 gives the native call a non-null array
                    // even when there is no palette.
                    colors[0] = 0;
                }

                Rectangle pixelRegion = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
                
                // Lock so we can copy the source data
                BitmapData bitmapData = bitmap.LockBits(pixelRegion, ImageLockMode.ReadOnly, bitmap.PixelFormat);

                // The bits are locked read-only in the bitmap's own format, so Scan0 and Stride
                // describe the unconverted pixels. Stride is the byte length of one row including
                // padding, which is why it is passed alongside the width.
                result = WorkerImports.IX_LoadBitmap(imgX._imagePointer, bitmapData.Scan0, bitmapData.Height, bitmapData.Width, bitmapData.Stride, bitsPerPixel, colors, numColors);

                // Unlock
                bitmap.UnlockBits(bitmapData);

                // UnlockBits has already run at this point, so the bitmap is never left locked
                // when an error is reported.
                if (result != Result.Ok)
                {
                    ErrorHandler.HandleError(typeof(ImageX), result);
                }
            }
            else
            {
                // We don't handle this pixel format natively, so
                // we'll need to fall back to loading from an hbitmap
                IntPtr Hbitmap =  bitmap.GetHbitmap();
                // GetHbitmap creates a GDI handle that this code owns; it is freed right after the
                // engine has copied it, also when the engine fails.
                try
                {
                    imgX = FromHbitmap(imagXpress, Hbitmap, IntPtr.Zero);
                }
                finally
                {
                    DisposeHbitmap(Hbitmap);
                }
            }

            // Both paths take their DPI from the bitmap, whose resolution GDI+ reports per inch.
            imgX.Resolution.Units = GraphicsUnit.Inch;
            imgX.Resolution.Dimensions = new SizeF(bitmap.HorizontalResolution, bitmap.VerticalResolution);

            return (imgX);
        }

        /// <summary>
        /// Copies the specified HBITMAP into the ImageX image buffer.
        /// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="Hbitmap">The HBITMAP from which to load the ImageX image.</param>
        /// <returns><see cref="ImageX"/>
        public static ImageX FromHbitmap(ImagXpress imagXpress, IntPtr Hbitmap)
        {
            return FromHbitmap(imagXpress, Hbitmap, IntPtr.Zero);
        }

        /// <summary>
        /// Copies the specified HBITMAP into the ImageX image buffer.
        /// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="Hbitmap">The HBITMAP from which to load the ImageX image.</param>
        /// <param name="Hpalette">The HPALETTE, if not IntPtr.Zero, that will be used if the image actually is a packed DIB with a real palette. Otherwise, pass IntPtr.Zero.</param>
        /// <returns><see cref="ImageX"/>
        public static ImageX FromHbitmap(ImagXpress imagXpress, IntPtr Hbitmap, IntPtr Hpalette)
        {
            ImageX imgX = null;
            Result result = Result.Ok;

            imgX = new ImageX(imagXpress);

            if ((result = WorkerImports.IX_LoadHBitmap(imgX._imagePointer, Hbitmap, Hpalette)) != Result.Ok)
            {
                ErrorHandler.HandleError(typeof(ImageX), result);
            }

            return(imgX);
        }

        /// <summary>
        /// Copies a device independent bitmap (DIB) into the <see cref="ImageX"/> image buffer.
        /// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="hdib">The HDIB from which to load the <see cref="ImageX"/> image.</param>
        /// <returns><see cref="ImageX"/>
        public static ImageX FromHdib(ImagXpress imagXpress, IntPtr hdib)
        {
            return FromHdib(imagXpress, hdib, false);
        }

        /// <summary>
        /// Copies a device independent bitmap (DIB) into the ImageX image buffer.
        /// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="hdib">The HDIB from which to load the <see cref="ImageX"/> image.</param>
        /// <param name="ownDib">Boolean value indicates whether or not to release the hdib.</param>
        /// <returns><see cref="ImageX"/>
        public static ImageX FromHdib(ImagXpress imagXpress, IntPtr hdib, bool ownDib)
        {
            Result result = Result.Ok;
            ImageX imgX = null;

            imgX = new ImageX(imagXpress);

            // With ownDib true the engine is asked to release hdib; with false the caller keeps
            // it.
            if ((result = WorkerImports.IX_LoadHDib(imgX._imagePointer, hdib, ownDib)) != Result.Ok)
            {
                ErrorHandler.HandleError(typeof(ImageX), result);
            }

            return (imgX);
        }

        /// <summary>
        ///  This method returns a copy of the image.
        /// </summary>
        /// <returns>Returns a new <see cref="ImageX"/> object initialized with the exact same data of the object on which the copy is called.</returns>
        public ImageX Copy()
        {
            Result result = Result.Ok;
            ImageX imgXResult = null;

            // The copy is created on the same workspace, so its events are forwarded there as
            // well.
            imgXResult = new ImageX(this._workspace);

            // On failure the new instance is disposed at once, so its native buffer is not left
            // waiting for the finalizer.
            if ((result = WorkerImports.IX_CopyImage(imgXResult._imagePointer, this._imagePointer)) != Result.Ok)
            {
                imgXResult.Dispose();
                imgXResult = null;

                ErrorHandler.HandleError(this, result);
            }

            GC.KeepAlive(this);
            return(imgXResult);
        }

        /// <summary>
        /// The method returns <see cref="ImageXData"/> that contains image information <br />
        /// for the passed <paramref name="filename"/>.
        /// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="filename">Fully-qualified file name.</param>
        /// <returns><see cref="ImageXData"/>
        public static ImageXData QueryFile(ImagXpress imagXpress, string filename)
        {
            return(QueryFile(imagXpress, filename, 0));
        }

        /// <summary>
        /// The method returns <see cref="ImageXData"/> that contains image information <br />
        /// for the passed <paramref name="filename"/> and <paramref name="pageNumber"/>.
        /// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="filename">Fully-qualified name of the file to be queried.</param>
        /// <param name="pageNumber">Specifies the particular page of a multi-page image, pages are zero relative.</param>
        /// <returns><see cref="ImageXData"/>
        /// <exception cref="ImageXException"></exception>
        public static ImageXData QueryFile(ImagXpress imagXpress, string filename, int pageNumber)
        {
            Result result;
            LoadOptions loadOptions = new LoadOptions();
            ValidateWorkspace(imagXpress);

            ImageXData imageXData = new ImageXData();

            // No image buffer is created. The workspace worker reads the file details into
            // imageXData, and UpdateFromQuery then fills its managed properties from that raw
            // data.
            if ((result = WorkerImports.IX_QueryFile(imagXpress.Worker, filename, pageNumber, ref imageXData._data, ref loadOptions._data, ref imageXData._handle)) != Result.Ok)
            {
                ErrorHandler.HandleError(typeof(ImageX), result);
            }

            imageXData.UpdateFromQuery();
            return (imageXData);
        }

        /// <summary>
        /// The method returns <see cref="ImageXData"/> that contains image information <br />
        /// for the passed <paramref name="filename"/> and <paramref name="pageNumber"/> with the passed <see cref="LoadOptions"/>.
        /// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="filename">Fully-qualified file name to be queried.</param>
        /// <param name="pageNumber">Specifies the particular page of a multi-page image, pages are zero relative.</param>
        /// <param name="loadOptions"><see cref="LoadOptions"/> defines a set of load options to consider when loading an image.</param>
        /// <returns><see cref="ImageXData"/><seealso cref="ImageX.QueryFile(ImagXpress, string, int)"/>
        /// <exception cref="ImageXException"></exception>
        public static ImageXData QueryFile(ImagXpress imagXpress, string filename, int pageNumber, LoadOptions loadOptions)
        {
            ValidateWorkspace(imagXpress);
            Result result;

            ImageXData imageXData = new ImageXData();

            if ((result = WorkerImports.IX_QueryFile(imagXpress.Worker, filename, pageNumber, ref imageXData._data, ref loadOptions._data, ref imageXData._handle)) != Result.Ok)
            {
                ErrorHandler.HandleError(typeof(ImageX), result);
            }

            imageXData.UpdateFromQuery();
            return (imageXData);
        }

        /// <summary>
        /// The method returns <see cref="ImageXData"/> that contains image information <br />
        /// for the passed <paramref name="stream"/> and <paramref name="pageNumber"/>.
        /// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="stream"><see cref="Stream"/> to be queried.</param>
        /// <param name="pageNumber">Specifies the particular page of a multi-page image, pages are zero relative.</param>
        /// <returns><see cref="ImageXData"/>
        /// <exception cref="ImageXException"></exception>
        public static ImageXData QueryFromStream(ImagXpress imagXpress, Stream stream, int pageNumber)
        {
            // Default options are used for the query.
            LoadOptions loadOptions = new LoadOptions();
            return QueryFromStream(imagXpress, stream, pageNumber, loadOptions);
        }

        /// <summary>
        /// The method returns <see cref="ImageXData"/> that contains image information <br />
        /// for the passed <paramref name="stream"/> and <paramref name="pageNumber"/> using the passed <see cref="LoadOptions"/>.
        /// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="stream"><see cref="Stream"/> to be queried.</param>
        /// <param name="pageNumber">pageNumber	Specifies the particular page of a multi-page image, pages are zero relative.</param>
        /// <param name="loadOptions"><see cref="LoadOptions"/> defines a set of load options to consider when loading an image.</param>
        /// <returns><see cref="ImageXData"/>
        /// <example>
        /// <block subset="none">
        /// <para>
        /// The following code snippet illustrates the use of QueryFromStream method.
        /// </para>
        /// <code language="C#">
        ///  Stream stream = new MemoryStream(buffer);
        ///  ImageXData queryInfo = ImageX.QueryFromStream(imageXP2, stream, 0, loadoptions);
        ///  MessageBox.Show(queryInfo.Width.ToString());
        ///  stream.Position = 0;
        ///  ImageX img = ImageX.FromStream(imageXP2, stream);
        ///  stream.Close();
        /// </code>
        /// </block>
        /// </example>
        /// <exception cref="ImageXException"></exception>
        public static ImageXData QueryFromStream(ImagXpress imagXpress, Stream stream, int pageNumber, LoadOptions loadOptions)
        {
            Result result = Result.Ok;

            byte[] buffer = null;
            ValidateWorkspace(imagXpress);

            ImageXData imageXData = new ImageXData();

            // Copy the contents of the stream to a temporary buffer
            ReadStream(stream, ref buffer);

            // The stream has been read to its end here. Callers that load from the same stream
            // afterwards must reset Position first.
            if ((result = WorkerImports.IX_QueryBufferPtr(imagXpress.Worker, buffer, buffer.Length, pageNumber, ref imageXData._data, ref loadOptions._data, ref imageXData._handle)) != Result.Ok)
            {
                ErrorHandler.HandleError(typeof(ImageX), result);
            }

            imageXData.UpdateFromQuery();

            return(imageXData);
        }

        /// <summary>
        /// The method returns <see cref="ImageXData"/> that contains image information <br />
        /// for the passed <paramref name="buffer"/> and <paramref name="pageNumber"/> with the passed <see cref="LoadOptions"/>.
        /// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="buffer">Byte array containing the image to be queried.</param>
        /// <param name="pageNumber">Specifies the particular page of a multi-page image, pages are zero relative.</param>
        /// <param name="loadOptions"><see cref="LoadOptions"/> defines a set of load options to consider when loading an image.</param>
        /// <returns><see cref="ImageXData"/>
        /// <exception cref="ImageXException"></exception>
        public static ImageXData QueryBuffer(ImagXpress imagXpress, byte[] buffer, int pageNumber, LoadOptions loadOptions)
        {
            Result result = Result.Ok;

            ValidateWorkspace(imagXpress);

            ImageXData imageXData = new ImageXData();

            if ((result = WorkerImports.IX_QueryBufferPtr(imagXpress.Worker, buffer, buffer.Length, pageNumber, ref imageXData._data, ref loadOptions._data, ref imageXData._handle)) != Result.Ok)
            {
                ErrorHandler.HandleError(typeof(ImageX), result);
            }

            imageXData.UpdateFromQuery();
            return(imageXData);
        }

        /// <summary>
        /// The method returns <see cref="ImageXData"/> that contains image information <br />
        /// for the passed <paramref name="buffer"/> and <paramref name="pageNumber"/>.
        /// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="buffer">Byte array containing the image to be queried.</param>
        /// <param name="pageNumber">Specifies the particular page of a multi-page image, pages are zero relative.</param>
        /// <returns><see cref="ImageXData"/>
        /// <exception cref="ImageXException"></exception>
        public static ImageXData QueryBuffer(ImagXpress imagXpress, byte[] buffer, int pageNumber)
        {
            LoadOptions loadOptions = new LoadOptions();
            return QueryBuffer(imagXpress, buffer, pageNumber, loadOptions);
        }

        /// <summary>
        /// The method returns a windows Hdib that contains image buffer bits <br />
        /// and should be freed with the Windows general memory function <b>HFree</b>.
        /// </summary>
        /// <param name="release">Indicates whether or not to release the imge data off the <see cref="ImageX"/> image buffer.</param>
        /// <returns><see cref="IntPtr"/>
        /// <seealso cref="ToHbitmap(bool)"/>
        /// <seealso cref="ToBitmap(bool)"/>
        public IntPtr ToHdib(bool release)
        {
            Result result;
            IntPtr hdib = IntPtr.Zero;

            // The returned handle belongs to the caller, who must free it.
            if ((result = WorkerImports.IX_GetDib(this._imagePointer, out hdib, release)) != Result.Ok)
            {
                ErrorHandler.HandleError(this, result);
            }

            GC.KeepAlive(this);
            return (hdib);
        }

        /// <summary>
        /// The method returns a bitmap handle (hbitmap) for use in GDI functions.
        /// </summary>
        /// <param name="release">Indicates whether or not to release the image data off the <see cref="ImageX"/> image buffer.</param>
        /// <returns><see cref="IntPtr"/><seealso cref="ToHdib(bool)"/><seealso cref="ImageX.ToBitmap(bool)"/>
        /// <exception cref="ImageXException"></exception>
        public IntPtr ToHbitmap(bool release)
        {
            Result result;
            IntPtr hbitmap = IntPtr.Zero;

            if ((result = WorkerImports.IX_GetHBitmap(this._imagePointer, out hbitmap, release)) != Result.Ok)
            {
                ErrorHandler.HandleError(this, result);
            }

            GC.KeepAlive(this);
            return (hbitmap);
        }

        /// <summary>
        /// The method disposes of bitmap handle (hbitmap).
        /// </summary>
        /// <param name="hbitmap">Bitmap to be disposed.</param>
        /// <exception cref="ImageXException"> </exception>
        public static void DisposeHbitmap(IntPtr hbitmap)
        {
            Result result;

            if ((result = WorkerImports.IX_DisposeGDIResource(hbitmap)) != Result.Ok)
            {
                ErrorHandler.HandleError(typeof(ImageX), result);
            }
        }

        /// <summary>
        /// The pBitmap member returns a reference to a System.Drawing.Bitmap class.
        /// </summary>
        /// <param name="release">Indicates whether or not to release the image data off the <see cref="ImageX"/> image buffer.</param>
        /// <returns>The pBitmap member returns a reference to a System.Drawing.Bitmap class .<seealso cref="ToHdib(bool)"/></returns>
        ///<example>
        /// The following code snippet illustrates the use of the ToBitmap method. An Image object is loaded, copied and then displayed in a PictureBox control. 
        /// Also, the image is saved to disk as a .bmp using the System.Drawing name space.
        /// <para>
        /// Sub Test2
        ///      Dim x1 As ImageX = ImageX.FromFile(ImagXpress1, "Waterlily.jpg")
        ///      Dim y As System.Drawing.Image
        ///      y = x1.ToBitmap(False)
        ///      PictureBox1.Image = y 
        ///      y.Save("output.bmp", System.Drawing.Imaging.ImageFormat.Bmp)
        /// End Sub
        /// </para>
        /// </example>
        /// <exception cref="ImageXException"></exception>
        /// <seealso cref="ToHbitmap(bool)"/><seealso cref="ToHdib(bool)"/>
        public Bitmap ToBitmap(bool release)
        {
            Bitmap bitmap;
            
            IntPtr hbitmap = ToHbitmap(release);
            // Image.FromHbitmap copies the pixels into a new Bitmap, so the handle can be freed
            // once the Bitmap exists.
            bitmap = System.Drawing.Image.FromHbitmap(hbitmap);
            
            // With no resolution on either axis, the bitmap keeps its GDI+ default DPI.
            if (this.Resolution.Dimensions.Width == 0 && this.Resolution.Dimensions.Height == 0)
            {
                DisposeHbitmap(hbitmap);
                return bitmap;
            }

            // A resolution on only one axis, or two different values, becomes square. 0 by 200
            // becomes 200 by 200, and 300 by 600 becomes 300 by 300. The result is written back to
            // this image's own Resolution, not only to the bitmap.
            if (this.Resolution.Dimensions.Width == 0)
            {
                this.Resolution.Dimensions = new SizeF(this.Resolution.Dimensions.Height, this.Resolution.Dimensions.Height);
            }
            else
            {
                this.Resolution.Dimensions = new SizeF(this.Resolution.Dimensions.Width, this.Resolution.Dimensions.Width);
            }

            // The change of units to inches is made on a copy so the image keeps its own units.
            Resolution res = new Resolution(this.Resolution.Dimensions, this.Resolution.Units);
            
            // SetResolution expects inches not any other units
            res.Units = GraphicsUnit.Inch;

            bitmap.SetResolution(res.Dimensions.Width, res.Dimensions.Height);

            DisposeHbitmap(hbitmap);

            GC.KeepAlive(this);
            return bitmap;
        }

        /// <summary>
        ///  Returns a Graphics object for drawing on a copy of the image. Only one Graphics object may exist at a time.
        /// </summary>
        /// <returns>A <see cref="Graphics"/> object; release it with <see cref="ReleaseGraphics()"/>.</returns>
        public Graphics GetGraphics()
        {
            // Only one drawing surface may be out at a time. The resolution is saved before
            // ToBitmap, which can rewrite it to a square value, so that ReleaseGraphics can
            // restore it. Drawing goes to a GDI+ copy, and the image buffer is unchanged until
            // ReleaseGraphics(true).
            if (this._currentGraphics == null)
            {
                // Save current resolution
                _currentGraphicsResolution = new Resolution(this.Resolution.Dimensions, this.Resolution.Units);

                Bitmap bitmap = this.ToBitmap(false);

                bool mustConvert = false;

                // Graphics.FromImage cannot draw on indexed formats. Those formats, and the 16-bit
                // formats listed here, are redrawn onto a new 24bpp bitmap of the same size.
                switch (bitmap.PixelFormat)
                {
                    case PixelFormat.Format16bppRgb555:
                    case PixelFormat.Format1bppIndexed:
                    case PixelFormat.Format4bppIndexed:
                    case PixelFormat.Format8bppIndexed:
                    case PixelFormat.Format16bppGrayScale:
                        mustConvert = true;
                        break;
                }

                if (mustConvert)
                {
                    _currentGraphicsBitmap = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format24bppRgb);
                    Resolution tempRes = new Resolution(this.Resolution.Dimensions, this.Resolution.Units);
                    // SetResolution expects inches not any other units
                    tempRes.Units = GraphicsUnit.Inch;
                    // With the same DPI on both bitmaps, DrawImage at a point copies pixels one to
                    // one, since it scales by the ratio of the two resolutions.
                    _currentGraphicsBitmap.SetResolution(tempRes.Dimensions.Width, tempRes.Dimensions.Height);
                }
                else
                {
                    // No conversion is needed. The bitmap itself becomes the drawing surface and
                    // is disposed in ReleaseGraphics.
                    _currentGraphicsBitmap = bitmap;
                }

                _currentGraphics = System.Drawing.Graphics.FromImage(_currentGraphicsBitmap);

                if (mustConvert)
                {
                    _currentGraphics.DrawImage(bitmap, new Point(0, 0));
                    // The converted source is no longer needed once it has been drawn.
                    bitmap.Dispose();
                    bitmap = null;
                }
            }
            else
            {
                throw new ImageXException("Only one Graphics object at a time.");
            }

            GC.KeepAlive(this);
            return _currentGraphics;
        }

        /// <summary>
        ///  Releases an image unmanaged Graphics data
        /// </summary>
        public void ReleaseGraphics()
        {
            ReleaseGraphics(true);
            GC.KeepAlive(this);
        }

        /// <summary>
        ///  To update the <see cref="ImageX"/> image buffer with current Graphics data. 
        /// </summary>
        /// <param name="update">Indicates whether to copy the drawn Graphics content back into the image buffer.</param>
        public void ReleaseGraphics(bool update)
        {
            // Throws an ImageXException if no drawing surface is out, so a second call without
            // GetGraphics fails.
            if (_currentGraphics != null && _currentGraphicsBitmap != null)
            {
                Result result = Result.Ok;

                if (update)
                {
                    // The drawn bitmap goes back through an HBITMAP, which is freed after the
                    // engine has taken its content.
                    IntPtr hbitmap = _currentGraphicsBitmap.GetHbitmap();
                    IntPtr Hpalette = IntPtr.Zero;

                    if ((result = WorkerImports.IX_SetHBitmap(_imagePointer, hbitmap, Hpalette)) != Result.Ok)
                    {
                        ErrorHandler.HandleError(this, result);
                    }

                    DisposeHbitmap(hbitmap);
                }

                // The resolution saved by GetGraphics is restored whether or not the drawing was
                // copied back.
                this.Resolution.Units = _currentGraphicsResolution.Units;
                this.Resolution.Dimensions = new SizeF(_currentGraphicsResolution.Dimensions);
                _currentGraphicsResolution = null;

                // Bitmap and Graphics are disposed whether or not the drawing was copied back, so
                // update false simply discards it.
                _currentGraphicsBitmap.Dispose();
                _currentGraphicsBitmap = null;
                _currentGraphics.Dispose();
                _currentGraphics = null;
            }
            else
            {
                throw new ImageXException("No current Graphics object.");
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// The method saves the current image data to the passed <paramref name="filename"/>.
        /// </summary>
        /// <param name="filename">File name to be saved.</param>
        /// <example>
        /// <block subset="none">
        /// <para>
        /// The following code example demonstrates the use of the Save method. An ImageX object is loaded and then saved with 
        /// the default save properties which will be BMP.<see cref="ImageX.UndoEnabled"/> property is used to enable or diable the undo feature.
        /// </para>
        /// <para>
        ///   <code language="VB">
        ///     Private Sub Test2()
        ///     	Dim x1 As ImageX = ImageX.FromFile(ImagXpress1, "Waterlily.jpg")
        ///         x1.UndoEnabled = True
        ///         x1.Save("output.bmp")
        ///     End Sub
        ///   </code>
        /// </para>
        /// </block>
        /// </example>
        /// <seealso cref="Save(string, SaveOptions)"/>
        /// <exception cref="ImageXException"></exception>
        public void Save(string filename)
        {
            Result result = Result.Ok;

            // the following is a work around to an AppVerifier issue
            SaveOptionsAnnotations saveOptions = new SaveOptionsAnnotations();
            // The current view is passed along with the annotation options for this save.
            saveOptions.View = CurrentView;

            // Set the managed Tags
            SetWorkerTags();

            // Pending managed tag, IPTC and CALS edits were pushed into the buffer just before, so
            // they are written with the file.
            if ((result = WorkerImports.IX_SaveFile(this._imagePointer, filename, ref saveOptions._data)) != Result.Ok)
            {
                ErrorHandler.HandleError(this, result);
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// This method saves the current image data to the passed <paramref name="filename"/> with the indicated <paramref name="saveOptions"/>.
        /// An ImageX image may be saved in different image formats with their properties defined by an appropriate SaveOptions class.<br />
        /// For example, a property Dcx working with the SaveOptions class decides the property of DCX file format;
        /// a property of Gif works with the SaveOptions class and allows the user to set the Gif properties. The default image format is BMP.
        /// </summary>
        /// <param name="filename">Name of the file to be saved.</param>
        /// <param name="saveOptions"><see cref="SaveOptions"/> is the SaveOptions class that decides the properties of an ImageX image, such as JPEG or BMP.</param>
        /// <example>
        /// <block subset="none">
        /// <para>
        /// the following code example demonstrates the use of the Save method.  An ImageX object is loaded and then saved in two different image formats.
        /// </para>
        /// <para>
        /// <code language="VB">
        /// Private Sub ImageX_Save()
        ///     Dim x1 As DorreVik.WinForms.ImagXpress9.ImageX = DorreVik.WinForms.ImagXpress9.ImageX.FromFile(ImagXpress1, "Waterlily.jpg")
        ///     Dim saveoptions As DorreVik.WinForms.ImagXpress9.SaveOptions = New DorreVik.WinForms.ImagXpress9.SaveOptions()
        ///     saveoptions.Format = DorreVik.WinForms.ImagXpress9.ImageXFormat.Jpeg
        ///     saveoptions.Jpeg.Subsampling = DorreVik.WinForms.ImagXpress9.JpegSubsampling.Subsample411
        ///     x1.Save("output.jpg", saveoptions)
        ///     Dim saveoptions2 As DorreVik.WinForms.ImagXpress9.SaveOptions = New DorreVik.WinForms.ImagXpress9.SaveOptions()
        ///     saveoptions2.Format = DorreVik.WinForms.ImagXpress9.ImageXFormat.Tif
        ///     ' Please see the TiffSaveOptions class in the Object Browser for more properties
        ///     saveoptions2.Tiff.NumBits = 1
        ///     saveoptions2.Tiff.NumPlanes = 1
        ///     saveoptions2.Tiff.RowsPerStrip = 32
        ///     saveoptions2.Tiff.Photometric = DorreVik.WinForms.ImagXpress9.TiffPhotometrics.RGB
        ///     x1.Save("output.tif", saveoptions2)
        /// End Sub
        /// </code>
        /// </para>
        /// </block>
        /// </example>
        /// <exception cref="ImageXException"></exception>
        /// <seealso cref="Save(string)"/>
        /// <seealso cref="ImagXpress.LicensingDetails"/>
        public void Save(string filename, SaveOptions saveOptions)
        {
            // Special case handling of dirty managed tags
            this.SetWorkerTags();

            // Update copies the managed option values into the structs passed by ref below. It
            // must follow any change to the options and precede the engine call.
            saveOptions.Update();

            Result result;
            if ((result = WorkerImports.IX_SaveFileWithOptions(this._imagePointer, filename, ref saveOptions.Internet._data, ref saveOptions._data, ref saveOptions.Annotations._data, ref saveOptions.Exif._data, ref saveOptions.Gif._data, ref saveOptions.Jls._data, ref saveOptions.Jp2._data, ref saveOptions.Jpeg._data, ref saveOptions.Ljp._data, ref saveOptions.Pdf._data, ref saveOptions.Png._data, ref saveOptions.Portable._data, ref saveOptions.Tiff._data, ref saveOptions.Wsq._data, ref saveOptions.Jbig2._data, ref saveOptions.Pic._data, ref saveOptions.Dcx._data, ref saveOptions.Icon._data, ref saveOptions.Hdp._data)) != Result.Ok)
            {
                ErrorHandler.HandleError(this, result);
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Stream image with a defined image format to a <see cref="Stream"/> object.
        /// </summary>
        /// <param name="stream"><see cref="Stream"/> to be saved to.</param>
        /// <param name="format">Image format to write to the <see cref="Stream"/>.</param>
        public void SaveStream(Stream stream, ImageXFormat format)
        {
            SaveOptions options = new SaveOptions();
            options.Format = format;
            options.Update();

            SaveStream(stream, options);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Stream image off of this <see cref="ImageX"/> image buffer using the passed <paramref name="saveOptions"/>.
        /// </summary>
        /// <param name="stream"><see cref="Stream"/> to save to.</param>
        /// <param name="saveOptions">See corresponding defaults in the iximaging namespace.</param>
        /// <exception cref="ImageXException"></exception>
        /// <example>
        /// <block subset="none">
        /// <code language="VB">
        /// Public Sub ImageSaveStream(ByVal filename As String, ByVal saveoptions As SaveOptions)
        /// Dim img As ImageX
        /// img = ImageX.FromFile(ImagXpress1, filename)
        /// img.SaveStream(New FileStream("c:/images/newcopy.tif", FileMode.Create), saveoptions)
        /// End Sub
        /// </code>
        /// </block>
        /// </example>
        public void SaveStream(Stream stream, SaveOptions saveOptions)
        {
            // Special case handling of dirty managed tags
            this.SetWorkerTags();

            // Set flag to save to GlobalAlloc'ed buffer
            saveOptions._data.saveToBuffer = true;

            // Calls internal to cache options.
            saveOptions.Update();

            Result result;
            // With saveToBuffer set, the engine writes to a global memory block returned in
            // bufferHandle instead of to a file, so the name is left empty.
            string filename = String.Empty;

            if ((result = WorkerImports.IX_SaveFileWithOptions(this._imagePointer, filename, ref saveOptions.Internet._data, ref saveOptions._data, ref saveOptions.Annotations._data, ref saveOptions.Exif._data, ref saveOptions.Gif._data, ref saveOptions.Jls._data, ref saveOptions.Jp2._data, ref saveOptions.Jpeg._data, ref saveOptions.Ljp._data, ref saveOptions.Pdf._data, ref saveOptions.Png._data, ref saveOptions.Portable._data, ref saveOptions.Tiff._data, ref saveOptions.Wsq._data, ref saveOptions.Jbig2._data, ref saveOptions.Pic._data, ref saveOptions.Dcx._data, ref saveOptions.Icon._data, ref saveOptions.Hdp._data)) != Result.Ok)
            {
                ErrorHandler.HandleError(this, result);
            }

            if (saveOptions._data.bufferHandle != IntPtr.Zero)
            {
                // WriteStream copies the block into the stream and frees it. The stream is left at
                // its end and is not flushed or closed.
                WriteStream(stream, saveOptions._data.bufferHandle);
            }

            // Reset so the same SaveOptions can later save to a file and the handle just freed is
            // not used again.
            saveOptions._data.bufferHandle = IntPtr.Zero;
            saveOptions._data.saveToBuffer = false;
            GC.KeepAlive(this);
        }

        private static void WriteStream(Stream stream, IntPtr hGlobal)
        {
            int totalCount = 0;
            const int ChunkSize = 64000;
            int count = ChunkSize;
            IntPtr buffer = IntPtr.Zero;
            int destSize = 0;
            int leftToWrite = 0;
            // Copies the locked block in 64000-byte chunks. Example: 150,000 bytes are written as
            // 64000, 64000 and 22000, and the loop ends when the remaining count reaches 0. A
            // zero-size block writes nothing.
            try
            {
                if (WorkerImports.IX_LockBuffer(hGlobal, out buffer, out destSize) == Result.Ok)
                {
                    byte[] outBuffer = new byte[ChunkSize];
                
                    if (ChunkSize < destSize)
                    {
                        count = ChunkSize;
                    }
                    else
                    {
                        count = destSize;
                    }

                    leftToWrite = destSize;
                    while (count != 0)
                    {
                        Marshal.Copy(buffer, outBuffer, 0, count);
                        stream.Write(outBuffer, 0, count);

                        totalCount = (totalCount + count);

                        // The pointer is advanced through a 64-bit value so the arithmetic holds in
                        // both 32-bit and 64-bit processes.
                        buffer = new IntPtr(buffer.ToInt64() + count);
                        leftToWrite = destSize - totalCount;
                    
                        if (leftToWrite < ChunkSize)
                        {
                            count = leftToWrite;
                        }
                        else
                        {
                            count = ChunkSize;
                        }
                    }
                }
            }
            finally
            {
                // Unlock and free runs even when the lock failed or the stream threw, so the
                // handle from the save is released here in every case.
                WorkerImports.IX_UnlockAndFreeBuffer(hGlobal);
            }
        }

		/// <summary>
		/// The HorizontalResolution method returns the horizontal resolution value from the ImageXData class. 
		/// </summary>
		/// <returns>Horizontal resolution in the current resolution units.</returns>
		public float HorizontalResolution()
		{
			return(this._imageXData.Resolution.Dimensions.Width);
		}

		/// <summary>
		/// The VerticalResolution method returns the vertical resolution value from the ImageXData class. 
		/// </summary>
		/// <returns>Vertical resolution in the current resolution units.</returns>
        public float VerticalResolution() 
		{
			return(this._imageXData.Resolution.Dimensions.Height);
		}

		/// <summary>
		/// The ResolutionUnits method returns the resolution units value from the ImageXData class. 
		/// </summary>
		/// <returns>A GraphicsUnit enumerated member.</returns>
        public GraphicsUnit ResolutionUnits() 
		{
			return(this._imageXData.Resolution.Units);
		}

		/// <summary>
		/// When called, the method Cancel requests a cancellation of the current operation (save or load) <br />
		/// for the <see cref="ImageX"/> object on which this method is called.
		/// </summary>
        public void Cancel()
        {
            Result result;

            if ((result = WorkerImports.IX_Cancel(this._imagePointer)) != Result.Ok)
            {
                ErrorHandler.HandleError(this, result);
            }

            GC.KeepAlive(this);
        }
		#endregion Public Methods

		#region Public Properties

		/// <summary>
		/// The Page member sets and gets the page to process when performing <br />
		/// multi-page image operations, such as the <see cref="ImageX.DeletePage(ImagXpress, string, int)"/> method. <br />
		/// Indicates the page number that is (or was) loaded with a call to the Load method.
		/// </summary>
		/// <remarks>
		/// Pages are 0 relative. Setting the page reloads the image from the file it was last loaded from.
		/// </remarks>
		public int Page
        {
            get
            {
                return(this._page);
            }
            set
            {
                // Setting Page reloads the stored file at that page, with the stored options if
                // there are any. This replaces the buffer content and drops the cached metadata
                // collections.
                this._page = value;

                if (this._loadOptions == null)
                {
                    this.LoadFile(this._fileName, this._page);
                }
                else
                {
                    this.LoadFile(this._fileName, this._page, this._loadOptions);
                }

                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// The method PageCount returns the number of pages in the current image <br />
        /// that was loaded with the call to the Load method.
        /// </summary>
        /// <returns>Returns the number of pages in the current image that was loaded with the call to the Load method.</returns>
        public int PageCount
        {
            get
            {
                Result result;
                int pages = -1;

                if ((result = WorkerImports.IX_GetPages(this._imagePointer, out pages)) != Result.Ok)
                {
                    ErrorHandler.HandleError(this, result);
                }

                GC.KeepAlive(this);
                return(pages);
            }
        }

        /// <summary>
        /// The property Resolution returns the resolution for the current image.
        /// </summary>
        /// <returns>The property Resolution returns the resolution for the current image.</returns>
        public Resolution Resolution
        {
            get
            {
                return(this._imageXData.Resolution);
            }
        }

		/// <summary>
		/// The ImageXData member is a reference to an ImageXData class <br />
		/// that contains information about this object and the image data it currently holds.
		/// </summary>
		public ImageXData ImageXData 
		{
			get 
			{
				return(this._imageXData);
			}
		}

		/// <summary>
		/// The LoadOptions member returns a reference to a LoadOptions class <br />
		/// that contains information about options used during image load.
		/// </summary>
		public LoadOptions LoadOptions 
		{
			get 
			{
				return(this._loadOptions);
			}
		}

		/// <summary>
        /// Determines whether this image must manually invalidate the image area on image data changes, or invalidate automatically.
		/// </summary>
		public bool AutoInvalidate 
		{
            get
            {
                Result result;
                bool autoInvalidate;

                // The engine holds the real setting; the field is only refreshed from it.
                if ((result = WorkerImports.IX_GetImageAutoInvalidate(this._imagePointer, out autoInvalidate)) != Result.Ok)
                {
                    ErrorHandler.HandleError(this, result);
                }

                this._autoInvalidate = autoInvalidate;
                GC.KeepAlive(this);
                return(this._autoInvalidate);
            }

            set
            {
                this._autoInvalidate = value;

                Result result;

                if ((result = WorkerImports.IX_SetImageAutoInvalidate(this._imagePointer, this._autoInvalidate)) != Result.Ok)
                {
                    ErrorHandler.HandleError(this, result);
                }

                GC.KeepAlive(this);
            }
		}


		/// <summary>
        /// Gets or sets whether or not this image will support undo data.
		/// </summary>
		public bool UndoEnabled 
		{
            get
            {
                Result result;
                bool undoEnabled;

                if ((result = WorkerImports.IX_GetUndoEnabled(this._imagePointer, out undoEnabled)) != Result.Ok)
                {
                    ErrorHandler.HandleError(this, result);
                }

                this._undoEnabled = undoEnabled;
                GC.KeepAlive(this);
                return(this._undoEnabled);
            }

            set
            {
                this._undoEnabled = value;

                Result result;
                if ((result = WorkerImports.IX_SetUndoEnabled(this._imagePointer, this._undoEnabled)) != Result.Ok)
                {
                    ErrorHandler.HandleError(this, result);
                }

                GC.KeepAlive(this);
            }
		}


		/// <summary>
		/// The Undo method will restore the image buffer to its state prior to the <br/>
		/// last changes. Some operations while set for undo will be more efficiently <br/>
		/// restored from auxilliary sources. These operations currently include <br/>
		/// Crop and Resize.
		/// </summary>
		/// <remarks>
		/// <para>This method cannot be used unless <b>UndoEnabled</b> is true.</para>
		/// <para>If you call <see cref="ImageX.FromFile(ImagXpress, string)">Load</see> or ResizeCanvas after <b>UndoEnabled</b> is set to true, you may NEED to set  
		/// <b>UndoEnabled</b> to TRUE once again.</para>
		/// <para>Some operations, such as Crop or Load, will cause existing Undo data to be released.</para>
		/// </remarks>
		public void Undo() 
		{
            Result result;

            if ((result = WorkerImports.IX_Undo(this._imagePointer)) != Result.Ok)
            {
                ErrorHandler.HandleError(this, result);
            }

            GC.KeepAlive(this);
		}

		#endregion Public Properties

        #region ImageX static methods

        /// <summary>
        /// The method returns number of pages in given image file.
        /// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="fileName">Full path name line.</param>
        /// <returns>Returns number of pages in image.</returns>
        public static int NumPages(ImagXpress imagXpress, string fileName)
        {
            Result result;
            int pages = -1;

            if ((result = WorkerImports.IX_NumPages(imagXpress.Worker, fileName, out pages)) != Result.Ok)
            {
                ErrorHandler.HandleError(typeof(ImageX), result);
            }

            return(pages);
        }

        /// <summary>
        /// The method that deletes a page or multi-page TIFF file.<br/>
        /// <br />
        /// For a multi-page file, the specified <paramref name="pageNumber"/> page is removed and the file is saved. 
        /// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="filename"> path and file name of image</param>
        /// <param name="pageNumber">The page, if a multi-page image, in the file to use.  Pages are 0 relative. </param>
        public static void DeletePage(ImagXpress imagXpress, string filename, int pageNumber)
        {
            Result result;
            ImageX imgX = null;

            try
            {
                // A temporary image only supplies a buffer for the file operation. It is disposed
                // in finally, also when the operation fails.
                imgX = new ImageX(imagXpress);
                if ((result = WorkerImports.IX_DeletePage(imgX._imagePointer, filename, pageNumber)) != Result.Ok)
                {
                    ErrorHandler.HandleError(typeof(ImageX), result);
                }
            }
            catch
            {
                throw;
            }
            
            finally
            {
                if (imgX != null)
                {
                    imgX.Dispose();
                }
                GC.KeepAlive(imgX);
            }
        }

        /// <summary>
        /// @nodoc
        /// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="srcFileName">Name of the source file.</param>
        /// <param name="dstFileName">Name of the destination file.</param>
        public static void CompactFile(ImagXpress imagXpress, string srcFileName, string dstFileName)
        {
            Result result;
            ImageX imgX = null;

            try
            {
                imgX = new ImageX(imagXpress);
                if ((result = WorkerImports.IX_CompactFile(imgX._imagePointer, srcFileName, dstFileName)) != Result.Ok)
                {
                    ErrorHandler.HandleError(typeof(ImageX), result);
                }
            }
            catch
            {
                throw;
            }

            finally
            {
                if (imgX != null)
                {
                    imgX.Dispose();
                }
                GC.KeepAlive(imgX);
            }
        }

        /// <summary>
        /// The method that allows any single page or multi-page image to be inserted into another multi-page image; inserting the src at the dst page number.
        /// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="srcFileName">Name of the file to insert.</param>
        /// <param name="dstFileName">Name of the file to insert into.</param>
        /// <param name="pageNumber">Page of the destination file at which to insert. Pages are 0 relative.</param>
        public static void InsertPage(ImagXpress imagXpress, string srcFileName, string dstFileName, int pageNumber)
        {
            Result result;
            ImageX imgX = null;

            try
            {
                imgX = new ImageX(imagXpress);
                if ((result = WorkerImports.IX_InsertPage(imgX._imagePointer, srcFileName, dstFileName, pageNumber)) != Result.Ok)
                {
                    ErrorHandler.HandleError(typeof(ImageX), result);
                }
            }
            catch
            {
                throw;
            }

            finally
            {
                if (imgX != null)
                {
                    imgX.Dispose();
                }
                GC.KeepAlive(imgX);
            }
        }

		/// <summary>
		/// The method returns tags(metadata) automatically from image file.
		/// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="filename">File Name</param>
        /// <param name="pageNumber">pages are zero relative</param>
		/// <returns>The tag collection read from the file.</returns>
		[System.Obsolete("Please use ReadAllMetaData() instead")]
        public static ImageXTagCollection GetTags(ImagXpress imagXpress, string filename, int pageNumber)
        {
            ImageX imgX = null;

            try
            {
                imgX = new ImageX(imagXpress);
                Result result;

                if ((result = WorkerImports.IX_MetaGetPicList(imgX._imagePointer, filename, pageNumber)) != Result.Ok)
                {
                    ErrorHandler.HandleError(typeof(ImageX), result);
                }
            }
            catch
            {
                if (imgX != null)
                {
                    imgX.Dispose();
                }
                throw;
            }

            // Tags reads the metadata that MetaGetPicList loaded. Setting Tags to null afterwards
            // only clears this image's reference and dirty flag, so disposing the temporary image
            // leaves the returned collection intact.
            ImageXTagCollection tags = imgX.Tags;
            imgX.Tags = null;
            imgX.Dispose();

            return (tags);
        }

		/// <summary>
		/// The method saves tags(metadata) automatically to image file.
		/// </summary>
		/// <remarks>
		/// <block subset="none">
		/// <para>
        /// SetTags() supports the following image file types: JPEG, TIF, GIF, PNG, PIC.  This method can be used to add, modify or remove data in a tag collection.
		/// </para>
		/// <para>
        /// It is important to note that the type of the data within a tag can not be changed. Therefore, modifying a tag is as easy as changing data within the tag while
		/// maintaining the type of the tag data.
		/// </para>
		/// </block>
		/// </remarks>
		/// <param name="imagXpress">An instance of an <see cref="ImagXpress"/> object.</param>
		/// <param name="tagCollection">A collection of tag items.</param>
		/// <param name="filename">Full path name and extention of file.</param>
		/// <param name="pageNumber">Page to operate on. Pages are zero relative.</param>
        /// <example>
        /// <block subset="none">
        /// <code language="C#">
        /// //NOTE: Must have Exif support enabled to perform properly.
        /// private void fileopen_click(object sender, System.EventArgs e)
        /// {
        /// 	// Show the Open File dialog and return the filename and page
        /// 	if(opendialog1.ShowDialog() == DialogResult.OK)
        /// 	{
        /// 	int page = 0;
        /// 	// Call the GetFile dialog so that we can get the page selected
        /// 	// from the dropdown menu
        /// 	using(GetFilePage gp = new GetFilePage(this.ImagXpress1, opendialog1.FileName))
        /// 	{
        /// 		if(gp.ShowDialog() == DialogResult.OK)
        /// 		{
        /// 		page = gp.Page;
        ///      
        /// 		//Get the Tag Collection from this image and file/page
        /// 		ImageXTagCollection tagCollection = ImageX.GetTags(this.ImagXpress1, openDialog1.FileName, page);
        ///      
        /// 		//Make modifications to the Tag Collection if necessary
        /// 		    ImageXTag tag = tagCollection.GetTagByID(34665);
        /// 		
        /// 		    //Edit the Tag
        /// 		    if (tag != null)
        /// 		    {
        /// 		        uint [] tagData = (uint[])tag.Data;
        /// 		        tagData[0] = 878;
        /// 		    }
        ///      
        /// 		//Save the Tag Collection to a file
        /// 		    ImageX.SetTags(this.ImagXpress1, tagCollection, openDialog1.FileName, 0);
        ///      
        /// 		    //Cleanup Tag Collection
        /// 		    tagCollection.Clear();
        ///      
        /// 		//Load the Image and Display it in the ImageXView
        /// 		// 1st the File
        /// 		// 2nd the Page where SetTags() was executed
        /// 		this.ImageXView1.Image = ImagXpress9.ImageX.FromFile(this.ImagXpress1, openDialog1.FileName, page);
        /// 		    this.ImageXView1.Image.AutoInvalidate = true;
        /// 		    this.ImageXView1.Display();
        /// 		}		
        /// 	}
        /// 	}
        /// }
        /// </code>
        /// </block>
        /// </example>
        [System.Obsolete("Please use SaveAllMetaData() instead")]
        public static void SetTags(ImagXpress imagXpress, ImageXTagCollection tagCollection, string filename, int pageNumber)
        {
            ImageX imgX = null;

            try
            {
                imgX = new ImageX(imagXpress);
                // Assigning the collection marks it dirty, which is what makes SetWorkerTags write
                // it to the buffer.
                imgX.Tags = tagCollection;
                imgX.SetWorkerTags();
                Result result;

                if ((result = WorkerImports.IX_MetaSetPicList(imgX._imagePointer, filename, pageNumber)) != Result.Ok)
                {
                    ErrorHandler.HandleError(typeof(ImageX), result);
                }
            }
            catch
            {
                throw;
            }

            finally
            {
                if (imgX != null)
                {
                    imgX.Dispose();
                }
                GC.KeepAlive(imgX);
            }
        }

        #endregion ImageX static methods

        #region Tag stuff

        /// <summary>
        /// The method returns tag(metadata) collection defined in ImageXTagCollection class.
        /// </summary>
        /// <returns><see cref="ImageXTagCollection"/>
        /// <seealso cref="ImagXpress.LicensingDetailsStructured"/>
        public ImageXTagCollection Tags
        {
            get
            {
                // The collection is read from the buffer only on first access after a load or
                // save. A freshly read collection is not dirty, so edits made to it in place are
                // not written until the collection is assigned back to Tags.
                if (_tags == null)
                {
                    FetchTagsFromCurrentImage(this);
                    _dirtyTags = false;
                }

                GC.KeepAlive(this);

                return (this._tags);
            }

            set
            {
                this._tags = value;
                if (_tags != null)
                {
                    _dirtyTags = true;
                }
                else
                {
                    _dirtyTags = false;
                }

                GC.KeepAlive(this);
            }
        }

        internal void FetchTagsFromCurrentImage(ImageX image)
        {
            byte tagLevel = 0;
            int tagElementsCount;
            TagTypes tagType;
            Result result;
            ImageXTag tag;
            object t;
            bool firstTime = true;

            this._tags = new ImageXTagCollection();

            // Tags are read on levels 0 to 4. Each level is walked with FirstTag and NextTag until
            // the engine stops returning Ok.
            for (tagLevel = 0; tagLevel < 5; tagLevel++)
            {
                result = WorkerImports.IX_FirstTag(image._imagePointer, tagLevel);
                if (result != Result.Ok && firstTime)
                {
                    this._tags = null;
                    t = null;
                }

                firstTime = false;

                while (result == Result.Ok)
                {
                    tagElementsCount = WorkerImports.IX_GetTagNumber(image._imagePointer);
                    tagType = (TagTypes)WorkerImports.IX_GetTagType(image._imagePointer);
                    WorkerImports.IX_GetTagDataPtr(image._imagePointer, out t);
                    tag = new ImageXTag(tagElementsCount, tagLevel, t, tagType);
                    // Level 0 may be empty while a later level holds tags.
                    if (this._tags == null)
                    {
                        this._tags = new ImageXTagCollection();
                    }
                    this._tags.NewAdd(tag);

                    result = WorkerImports.IX_NextTag(image._imagePointer);

                }
            }

            GC.KeepAlive(this);
        }

        internal void SetWorkerTags()
        {
            // For each dirty collection, everything of that kind in the buffer is deleted first.
            // After the adds below, the buffer then holds exactly the managed collection.
            if (this._dirtyIptcDataSet)
            {
                WorkerImports.IX_IPTCDeleteAllDataSet(this._imagePointer);
            }

            if (this._dirtyTags)
            {
                WorkerImports.IX_DeleteAllTags(this._imagePointer);
            }

            // Set Iptc Tags
            if ((this._iptcCol != null) && (this._dirtyIptcDataSet))
            {
                foreach (ImageXIptcData iptcData in this._iptcCol)
                {
                    WorkerImports.IX_IPTCAddDataSet(this._imagePointer, iptcData.Record, iptcData.DataSet, (int)iptcData.DataSetType, iptcData.DataSetLength, iptcData.DataField);
                }

                // After writing, the collection is dropped, and the next IptcDataSet read rebuilds
                // it from the buffer.
                this._iptcCol.Clear();
                this._dirtyIptcDataSet = false;
                this._iptcCol = null;
            }

            if ((_calsCol != null) && (this._dirtyCalsTag == true))
            {
                foreach (ImageCalsTag calTag in this._calsCol)
                {
                    WorkerImports.IX_CALSAddTag(this._imagePointer, calTag.CalsId, calTag.CalsData);
                }

                this._calsCol.Clear();
                this._calsCol = null;
                this._dirtyCalsTag = false;
            }


            // Set managed tags
            if (this._tags == null)
                return;
            if ((this._tags != null) && (this._dirtyTags))
            {
                object objTag;

                foreach (ImageXTag tag in this._tags)
                {
                    objTag = null;
                    int count = tag.TagElementsCount;

                    // Each tag type is sent as an array of the matching CLR type. Rational types
                    // travel as 32-bit integer arrays, and ASCII and undefined data as raw bytes.
                    switch (tag.TagType)
                    {
                        case TagTypes.Sbyte:
                            // This might be a 1 byte type
                            objTag = tag.GetSBytesTag();
                            break;
                        case TagTypes.Byte:
                            objTag = tag.GetTagBytes();
                            break;
                        case TagTypes.Ascii:
                            objTag = tag.GetTagBytes();
                            break;
                        case TagTypes.Sshort:
                            objTag = tag.GetTagInt16();
                            break;
                        case TagTypes.Short:
                            objTag = tag.GetUInt16Tag();
                            break;
                        case TagTypes.Long:
                            objTag = tag.GetUint32Tag();
                            break;
                        case TagTypes.Slong:
                            objTag = tag.GetTagInt32();
                            break;
                        case TagTypes.Rational:
                            objTag = tag.GetUint32Tag();
                            break;
                        case TagTypes.Srational:
                            objTag = tag.GetTagInt32();
                            break;
                        case TagTypes.Undefine:
                            objTag = tag.GetTagBytes();
                            break;
                        case TagTypes.Float:
                            objTag = tag.GetTagFloat();
                            break;
                        case TagTypes.Double:
                            objTag = tag.GetTagDouble();
                            break;
                    }

                    WorkerImports.IX_AddTag(this._imagePointer, tag.TagNumber, tag.TagLevel, (short)tag.TagType, count, objTag);
                }

                // when we are done, clear the collection and set this image as
                // not dirty
                this._tags.Clear();
                // The written tags now live in the buffer, so the next Tags read fetches them from
                // there.
                this._dirtyTags = false;
                this._tags = null;
            }

            GC.KeepAlive(this);
        }
        #endregion Tag stuff

        #region Jpeg Comment stuff

		/// <summary>
        /// Gets the number of JPEG comment blocks embedded in a JPEG file.
		/// </summary>
		public int JpegCommentCount
        {
            get
            {
                int comments = 0;

                // Any failed call reads as zero comments rather than being reported.
                if (WorkerImports.IX_GetJpgCmtCount(this._imagePointer, out comments) == Result.Ok)
                {
                    return (comments);
                }
                else
                {
                    return (0);
                }
            }
        }

		/// <summary>
        /// Returns a comment from the JPEG file at the given <paramref name="Index"/>.
		/// </summary>
		/// <param name="Index">Index of desired JPEG comment.</param>
		/// <returns>The comment text.</returns>
		public string ReturnJpegComment(int Index)
        {
            string retString;

            Result result = Result.Ok;

            try
            {
                IntPtr jpegInfo = IntPtr.Zero;

                if ((result = WorkerImports.IX_GetJpegCmt(this._imagePointer, Index, out jpegInfo)) != Result.Ok)
                {
                    ErrorHandler.HandleError(this, result);
                }

                // The comment comes back as a BSTR pointer and is copied into a managed string.
                retString = Marshal.PtrToStringBSTR(jpegInfo);

                GC.KeepAlive(this);
                return (retString);
            }
            catch
            {
                throw;
            }
        }

		/// <summary>
        /// Deletes a comment from the JPEG file at the given <paramref name="Index"/>.
		/// </summary>
		/// <param name="Index">Index of the comment to be deleted.</param>
		public void DeleteJpegComment(int Index)
        {
            Result result = Result.Ok;

            try
            {
                if ((result = WorkerImports.IX_JpegCmtDelete(this._imagePointer, Index)) != Result.Ok)
                {
                    ErrorHandler.HandleError(this, result);
                }
            }
            catch
            {
                throw;
            }

            GC.KeepAlive(this);
        }

		/// <summary>
        /// Adds a comment to this image at the given <paramref name="Index"/>.
		/// </summary>
		/// <param name="Index">Index at which the comment is added.</param>
		/// <param name="comment">Comment string to be added.</param>
		public void AddJpegComment(int Index, string comment)
        {
            Result result = Result.Ok;

            try
            {
                if ((result = WorkerImports.IX_JpegCmtAdd(this._imagePointer, Index, comment)) != Result.Ok)
                {
                    ErrorHandler.HandleError(this, result);
                }
            }
            catch
            {
                throw;
            }

            GC.KeepAlive(this);
        }
        #endregion JpegComment

        #region Iptc stuff

		/// <summary>
		/// Returns/sets ImageXIptcCollection.
		/// </summary>
        public ImageXIptcCollection IptcDataSet
        {
            get
            {
                // Built from the buffer on first access. If the buffer has no first data set, the
                // property returns null rather than an empty collection, so callers must test for
                // null.
                if (this._iptcCol == null)
                {
                    this._dirtyIptcDataSet = false;

                    byte record;
                    byte dsNumber;
                    int dsLength;
                    int dataOffset;
                    object pointer;

                    Result result = WorkerImports.IX_IPTCFirstDataSet(this._imagePointer);
                    if (result == Result.Ok)
                    {
                        this._iptcCol = new ImageXIptcCollection();
                    }

                    while (result == Result.Ok)
                    {
                        result = WorkerImports.IX_IPTCGetDataSet(this._imagePointer, out record, out dsNumber, out dsLength, out dataOffset, out pointer);

                        if (result == Result.Ok)
                        {
                            this._iptcCol.Add(new ImageXIptcData(record, dsNumber, dsLength, dataOffset, pointer));
                            result = WorkerImports.IX_IPTCNextDataSet(this._imagePointer);
                        }
                    }
                }

                GC.KeepAlive(this);
                return(this._iptcCol);
            }
            set 
            {
                // Assigning the collection already held does not clear it. Reading, editing and
                // assigning back therefore keeps the edits and marks them dirty.
                if (this._iptcCol != null && this._iptcCol != value)
                {
                    this._iptcCol.Clear();
                }
                this._iptcCol = value;
                if (this._iptcCol != null)
                {
                    this._dirtyIptcDataSet = true;
                }
                else
                {
                    this._dirtyIptcDataSet = false;
                }

                GC.KeepAlive(this);
            }
		}
        #endregion Iptc stuff

        #region cals tag stuff

        /// <summary>
        /// Reads the tag(metadata) using the specific file, at the passed <paramref name="filename"/> and <paramref name="pageNumber"/>, into an ImageX. <br />
        /// Which is then loaded from any supported format such as Exif, Cat Scale, TIFF, JPEG, etc <br />
        /// The ImageX is then used to store all of the tag data
        /// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="filename">File to load into ImageData</param>
        /// <param name="pageNumber">Page of image, if multi-page, to load</param>
        /// <returns><see cref="ImageX"/>
		/// <exception cref="ImageXException"></exception>
        public static ImageX ReadAllMetaData(ImagXpress imagXpress, string filename, int pageNumber)
        {
            ImageX imgX = null;

            try
            {
                // The returned image holds the file's metadata and belongs to the caller, who
                // disposes it.
                imgX = new ImageX(imagXpress);
                Result result;

                if ((result = WorkerImports.IX_MetaGetPicList(imgX._imagePointer, filename, pageNumber)) != Result.Ok)
                {
                    ErrorHandler.HandleError(typeof(ImageX), result);
                }
            }
            catch
            {
                throw;
            }

            return (imgX);
        }

        /// <summary>
        /// The method saves tags to the image file at the passed <paramref name="filename"/> and <paramref name="pageNumber"/>.<br />
        /// Using the data from the ImageX passed into <paramref name="dataCollection"/> and using the Meta data save methods in the ICS <br />
        /// the tags will be saved for the appropriate image types. <br />
        /// The image types that will be written are: <br />
        /// EXIF <br />
        /// CAT Scale <br />
        /// GIF <br />
        /// HDP <br />
        /// JPEG <br />
        /// PNG <br />
        /// TIFF
        /// </summary>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="dataCollection">ImageX that contains the meta data.</param>
        /// <param name="filename">File to save meta data to.</param>
        /// <param name="pageNumber">Page of file, if multi-page, to save meta data to.</param>
        /// <example>
        /// <block subset="none">
        /// <code language="C#">
        /// // Read the tags
        /// ImageX data = ImageX.ReadAllMetaData(this.ImagXpress1, "sample_five-color.jpg", 0);
        /// if(data.IptcDataSet != null)
        /// {
        ///     // Obtain IPTC data from image. Please note IPTC and EXIF data are populated separately.
        ///     ImageXIptcData iptcData = null;
        ///     for(int i = 0; i &lt; data.IptcDataSet.Count; i++)
        ///     {
        ///         iptcData = data.IptcDataSet.Item(i);
        ///         Debug.WriteLine("iptcData.Record: " + iptcData.Record);
        ///         Debug.WriteLine("iptcData.DataSet: " + iptcData.DataSet);
        ///         Debug.WriteLine("iptcData.DataField: " + iptcData.DataField);
        ///         Debug.WriteLine("iptcData.DataSetLength: " + iptcData.DataSetLength);
        ///         Debug.WriteLine("iptcData.DataSetType: " + iptcData.DataSetType);
        ///     }
        ///     // To modify the collection, just set it back to the control
        ///     iptcData = (ImageXIptcData)data.IptcDataSet.Item(0);
        ///     iptcData.DataField = "Testing Update";
        ///     data.IptcDataSet.Item(0, iptcData);
        ///     // Set and save the tags
        ///     ImageX.SaveAllMetaData(this.ImagXpress1, data, "sample_five-color.jpg", 0);
        ///     this.ImageXView1.Image = ImagXpress9.ImageX.FromFile(this.ImagXpress1, "sample_five-color.jpg");
        /// }
        /// </code>
		/// <code language="VB">
		/// Dim data As ImageX = ImageX.ReadAllMetaData(Me.ImagXpress1, Me.ofd.FileName, 0)
		///
		/// If Not data.IptcDataSet Is Nothing Then
		///     Dim iptcData As ImagXpress9.ImageXIptcData = Nothing
		///     Dim i As Integer
		///     For i = 0 To data.IptcDataSet.Count - 1
		///         iptcData = data.IptcDataSet(i)
		///         Debug.WriteLine(("iptcData.Record: " + iptcData.Record.ToString))
		///         Debug.WriteLine(("iptcData.DataSet: " + iptcData.DataSet.ToString))
		///         Debug.WriteLine(("iptcData.DataField: " + iptcData.DataField.ToString))
		///         Debug.WriteLine(("iptcData.DataSetLength: " + iptcData.DataSetLength.ToString))
		///         Debug.WriteLine(("iptcData.DataSetType: " + iptcData.DataSetType.ToString))
		///     Next
		///
		///     'Modify a string
		///     iptcData = CType(data.IptcDataSet(0), ImageXIptcData)
		///     iptcData.DataField = "Testing Update"
		///     data.IptcDataSet(0) = iptcData
		///
		///     'Set and save the tags
		///     ImageX.SaveAllMetaData(Me.ImagXpress1, data, Me.ofd.FileName, 0)
		/// Else
		///     MsgBox("Image has no IPTC Data", MsgBoxStyle.OkOnly, "Iptc Data")
		/// End If
        /// </code>
        /// </block>
        /// </example>
		/// <exception cref="ImageXException"></exception>
        /// <seealso cref="ImagXpress.LicensingDetails"/>
        public static void SaveAllMetaData(ImagXpress imagXpress, ImageX dataCollection, string filename, int pageNumber)
        {
            try
            {
                // Pending edits are moved into the buffer of dataCollection first. Its managed
                // collections are dropped afterwards and re-read on next access.
                dataCollection.SetWorkerTags();
                Result result;

                if ((result = WorkerImports.IX_MetaSetPicList(dataCollection._imagePointer, filename, pageNumber)) != Result.Ok)
                {
                    ErrorHandler.HandleError(typeof(ImageX), result);
                }
            }
            catch
            {
                throw;
            }
        }


		/// <summary>
        /// Returns/sets ImageCalsCollection(CDT tags)
		/// </summary>
		public ImageCalsCollection CalTags
        {
            get
            {
                // Like IptcDataSet, this returns null when the buffer reports no first CALS tag.
                if (this._calsCol == null)
                {
                    this._dirtyCalsTag = false;
                    string calsId;
                    string calsData;

                    Result result = WorkerImports.IX_CALSFirstTag(this._imagePointer);

                    if (result == Result.Ok)
                    {
                        this._calsCol = new ImageCalsCollection();
                    }

                    while (result == Result.Ok)
                    {
                        result = WorkerImports.IX_CALSGetCurrentTag(this._imagePointer, out calsId, out calsData);

                        if (result == Result.Ok)
                        {
                            this._calsCol.Add(new ImageCalsTag(calsId, calsData));
                            result = WorkerImports.IX_CALSNextTag(this._imagePointer);
                        }
                    }
                }

                GC.KeepAlive(this);
                return(this._calsCol);
            }

            set 
            {
                // As with IptcDataSet, assigning back the collection already held keeps its
                // content and marks it dirty.
                if (this._calsCol != null && this._calsCol != value)
                {
                    this._calsCol.Clear();
                }
                this._calsCol = value;
                if (this._calsCol != null)
                {
                    this._dirtyCalsTag = true;
                }
                else
                {
                    this._dirtyCalsTag = false;
                }
                GC.KeepAlive(this);
            }
        }
        #endregion cals tag stuff

        #region original Cad Methods

        private void OpenCadFile(string filename, LoadOptions loadOptions)
        {
            Result result = Result.Ok;

            if (this._tags != null)
            {
                this._tags.Clear();
                this._tags = null;
                this._dirtyTags = false;
            }

            if (this._iptcCol != null)
            {
                this._iptcCol.Clear();
                this._iptcCol = null;
                this._dirtyIptcDataSet = false;
            }


            // Store values for re-load operations
            this._fileName = filename;

            // Some consideration has been made to clear this option at times specific to
            // cases where calls to open a file that is not a Cad file, but manual
            // close calls are still expected, are made. Please consider this behaviour
            // implemented for this release
            this._loadOptions = loadOptions;

            // With options, they are refreshed and passed to the engine; without options, the
            // engine's plain open is used.
            if (this._loadOptions != null)
            {
                // Calls internal to cache options.
                this._loadOptions.Update();

                    
                if ((result = WorkerImports.IX_CadOpenWithOptions(this._imagePointer, filename, ref loadOptions.Internet._data, ref loadOptions._data, ref this.LoadOptions.Cad._data)) != Result.Ok)
                {
                    ErrorHandler.HandleError(this, result);
                }
            }

            else
            {
                if ((result = WorkerImports.IX_CadOpen(this._imagePointer, filename)) != Result.Ok)
                {
                    ErrorHandler.HandleError(this, result);
                }
            }

            // Track the fact that we have opened the file
            this._isCadFastOpen = true;
              
            if (this._loadOptions != null)
            {
                this._loadOptions.Cad.CloseCadDataHandle();
            }
            GC.KeepAlive(this);
        }

        private void ViewCadFile(LoadOptions loadOptions)
        {
            // A view needs a prior open on this instance; otherwise the open-not-called result is
            // reported before any view call.
            Result result = Result.ErrorCadFileOpenNotCalled;

            // Be sure that the user called for file being open
            if (!this._isCadFastOpen)
            {
                ErrorHandler.HandleError(this, result);
            }

            result = Result.Ok;

            // Store values for re-load operations
            // Some consideration has been made to clear this option at times specific to
            // cases where calls to open a file that is not a Cad file, but manual
            // close calls are still expected, are made. Please consider this behaviour
            // implemented for this release
            this._loadOptions = loadOptions;
            // The options passed here replace the stored ones. Viewing without options clears
            // them, so a later Page change reloads without options.
            if (this._loadOptions != null)
            {
                // Calls internal to cache options.
                this._loadOptions.Update();

                // Load this image buffer with the desired image file
                if ((result = WorkerImports.IX_CadViewWithOptions(this._imagePointer, ref loadOptions._data, ref this.LoadOptions.Cad._data)) != Result.Ok)
                {
                    ErrorHandler.HandleError(this, result);
                }
            }

            else
            {

                // Load this image buffer with the desired image file
                if ((result = WorkerImports.IX_CadView(this._imagePointer)) != Result.Ok)
                {
                    ErrorHandler.HandleError(this, result);
                }
            }

            if (this._loadOptions != null)
            {
                this._loadOptions.Cad.CloseCadDataHandle();
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Opens a new CAD file for viewing, with default <see cref="LoadOptions"/>
        /// </summary>
        /// <param name="filename">Only CAD File supported as the filename to be loaded. Currently supported Cad formats are: CALS or PowerPointPhotoAlbum pps</param>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <returns><see cref="ImageX"/>
        /// <remarks>
        /// <block subset="none">
		/// <para>
		/// A file opened with this method needs to be closed at some point, even if it's only when the program exits. When you switch between fast open and 
		/// non-fast open CAD formats, you should close the current CAD image using the <see cref="ImageX.CadFileClose"/> method. The CAD file also needs to be closed before saving to a non-CAD 
		/// format.
		/// </para>
		/// <para>
		/// While CADFileOpen() does internally handle multiple <see cref="ImageX"/> Objects sharing the same CAD file, several combinations of events, such 
		/// as opening >1 CAD files, closing/deleting one, continuing to view using the other, then closing and deleting that 2nd object, then opening a brand 
		/// new file are likely to be mishandled into private function errors at runtime. This appears to be a reentrancy issue in unmanaged worker threads 
		/// for special cases.
		/// </para>
		/// <para>
		/// Example provides working code for closing down and attempted memory release for CAD operations.
		/// </para>
		/// <para>
		/// <code language="VB.NET">
		/// Private Sub LoadCad()
		/// 	    If Not (img Is Nothing) Then
		/// 	    	img.Dispose()
		/// 	    	img = Nothing
		/// 	    End If
		/// 	    img = ImageX.CadFileOpen(Me.ImagXpress1, "passLengthTest.pps")
		/// 	    img.CadFileView()
		/// 	    img.CadFileClose()
		/// 	    Me.imageXView1.Image = Me.img
		/// 	    Me.imageXView1.Display()
		/// End Sub
		/// </code>
		/// </para>
        /// </block>
        /// </remarks>
        public static ImageX CadFileOpen(ImagXpress imagXpress, string filename)
        {
            // Just call the LoadNoData ctor, then call [private]overload OpenCad with the remaining parameters.
            ImageX cadImg = null;
            cadImg = new ImageX(imagXpress);
            // Null options select the plain open path.
            cadImg.OpenCadFile(filename, null);

            return (cadImg);
        }

        /// <summary>
        /// Opens a new CAD file for viewing, with specified <see cref="LoadOptions"/>
        /// </summary>
        /// <param name="filename">Only CAD File supported as the filename to be loaded. Currently supported Cad formats are: CALS or PowerPointPhotoAlbum pps</param>
        /// <param name="imagXpress">Must be an instance of an existing <see cref="ImagXpress"/> object.</param>
        /// <param name="loadOptions">Options for open with.</param>
        /// <returns><see cref="ImageX"/>
        public static ImageX CadFileOpen(ImagXpress imagXpress, string filename, LoadOptions loadOptions)
        {
            // Just call the LoadNoData ctor, then call [private]overload OpenCad with the remaining parameters.
            ImageX cadImg = null;
            cadImg = new ImageX(imagXpress);
            cadImg.OpenCadFile(filename, loadOptions);

            return (cadImg);
        }


        /// <summary>
        /// Views a CAD file that is fast-opened with default <see cref="LoadOptions"/>.
        /// </summary>
        /// <remarks>
		/// <block subset="none">
		/// <para>
		/// A file opened with this method needs to be closed at some point, even if it's only when the program exits. 
		/// When you switch between fast open and non-fast open CAD formats, you should close the current CAD image using the <see cref="DorreVik.WinForms.ImagXpress9.ImageX.CadFileClose()">CadFileClose</see> method. 
		/// The CAD file also needs to be closed before saving to a non-CAD format.
		/// </para>
		/// <para>
		/// Example provides working code for closing down and attempted memory release for CAD operations.
		/// </para>
		/// <para>
		/// <code language="C#">
		/// public void Big()
		/// {
		/// 	ImageXView v1 = new ImageXView();
		/// 	ImageX img = ImageX.CadFileOpen(ImagXpress1, "passLengthTest.pps");
		/// 	img.AutoInvalidate = true;
		/// 	img.CadFileView();
		/// 	v1.Image = img;
		/// 	v1.Display();
		/// 	v1.Dispose();
		/// 	v1.Image = null;
		/// 	img.CadFileClose();
		/// 	img.Dispose();
		/// 	img = null;
		/// }
		/// </code>
		/// </para>
        /// </block>
		/// </remarks>
        public void CadFileView()
        {
            ViewCadFile(null);
            GC.KeepAlive(this);
        }


        /// <summary>
        /// Views a CAD file that is fast-opened with specified <see cref="LoadOptions"/>
        /// </summary>
        /// <param name="loadOptions">Options used to view the CAD file.</param>
        public void CadFileView(LoadOptions loadOptions)
        {
            ViewCadFile(loadOptions);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Close an already opened CAD file with this method.
        /// </summary>
        /// <remarks>
		/// <block subset="none">
		/// <para>
		/// A file opened with this method needs to be closed at some point, even if it's only when the program exits. 
		/// When you switch between fast open and non-fast open CAD formats, you should close the current CAD image using the <see cref="DorreVik.WinForms.ImagXpress9.ImageX.CadFileClose()">CadFileClose</see> method. 
		/// The CAD file also needs to be closed before saving to a non-CAD format.
		/// </para>
		/// <para>
		/// Example provides working code for closing down and attempted memory release for CAD operations.
		/// </para>
		/// <para>
		/// <code language="VB.NET">
		///     Private Sub LoadCad()
		/// 	    If Not (img Is Nothing) Then
		/// 	    	img.Dispose()
		/// 	    	img = Nothing
		/// 	    End If
		/// 	    img = ImageX.CadFileOpen(Me.ImagXpress1, "passLengthTest.pps")
		/// 	    img.CadFileView()
		/// 	    img.CadFileClose()
		/// 	    Me.imageXView1.Image = Me.img
		/// 	    Me.imageXView1.Display()
		///     End Sub
		/// </code>
		/// </para>
        /// </block>
		/// </remarks>
        public void CadFileClose()
        {
            // The flag is reset even when no file is open, so calling this again, or from Dispose,
            // does nothing further.
            if (this._isCadFastOpen == true)
            {
                WorkerImports.IX_CadClose(this._imagePointer);
            }

            // Reset flag in all cases for consistency
            this._isCadFastOpen = false;
            GC.KeepAlive(this);
        }

        #endregion original Cad Methods
    }
}
