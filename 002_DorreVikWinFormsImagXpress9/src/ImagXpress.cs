using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using DorreVik.WinForms.Common;
 
namespace DorreVik.WinForms.ImagXpress9
{
	/// <summary>
	/// A workspace that must be created before ImagXpress and all its associated controls can be used.
	/// </summary>
	[ToolboxBitmapAttribute(typeof(ImagXpress), "ImagXpress.ico")]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class ImagXpress : System.ComponentModel.Component
	{
        #region Constants
        private const int YES_IT_IS_RUNTIME_PARAM = 17;
        #endregion

		#region Declarations
		/// <summary>
		/// Kept in a field so the delegate handed to SetDesignRun stays reachable as long as this
		/// instance does; a delegate passed to native code can otherwise be collected once the call
		/// returns.
		/// </summary>
		internal WorkerImports.DesignRunProc _designRun;
		private IntPtr _worker = IntPtr.Zero;
		private Licensing _licensing;
		private bool _disposed = false;
        //List to track all objects that need to be explicitly disposed
	    private System.Collections.Generic.List<IDisposable> _picObjectsList = null;
		
        #endregion

		#region Constructor
		/// <summary>
		/// Constructor for ImagXpress workspace.
		/// </summary>
		public ImagXpress()
		{
			Initialize(null);
		}
		
		/// <summary>
		/// Constructor for ImagXpress workspace.
		/// </summary>
		public ImagXpress(System.ComponentModel.IContainer container)
		{
			Initialize(container);
		}

		/// <summary>
		/// This method initializes the ImagXpress workspace.
		/// </summary>
		private void Initialize(System.ComponentModel.IContainer container)
		{
			// put an application lock around 
			// the initialization of the workspace
			lock (typeof(DorreVik.WinForms.ImagXpress9.ImagXpress))
			{
                #region Initialize Worker Dll

                new WorkerImports(); //ResourceInit
                // The worker DLL must be loaded before any IX_ call below can run.
                WorkerImports.LoadWorkerDllFromResource();

				_designRun = new WorkerImports.DesignRunProc(OnDesignRun);

                WorkerImports.IX_WrkrInit(out _worker, "DorreVik.WinForms.ImagXpress9.dll");
                // The design-run callback is registered before IX_WrkrInit2 completes
                // initialization. The same constant is passed here and on release.
                WorkerImports.SetDesignRun(_worker, _designRun, YES_IT_IS_RUNTIME_PARAM);
                WorkerImports.IX_WrkrInit2(_worker, 0);

                if (container != null)
                {
                    container.Add(this);
                }

                #endregion
				
				// Created last, once _worker holds the handle returned by IX_WrkrInit.
				_licensing = new Licensing(_worker);
			}
		}
        #endregion
        #region ManageList
        /// <summary>
        /// Lazily creates the list. Null is ignored and duplicates are kept, while Remove drops
        /// only the first match.
        /// </summary>
        internal void Add(IDisposable picObject)
        {
            if (_picObjectsList == null)
            {
                _picObjectsList = new System.Collections.Generic.List<IDisposable>();
            }

            if (picObject != null)
            {
                _picObjectsList.Add(picObject);
            }

        }
        internal void Remove(IDisposable picObject)
        {
            if (_picObjectsList != null && picObject != null)
            {
                _picObjectsList.Remove(picObject);
            }
        }        
        #endregion


		#region Destructor

		/// <summary>
		/// Destructor.
		/// </summary>
		~ImagXpress()
		{
			Dispose( false );
		}

		/// <summary>
		/// Dispose method.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// put an application lock on dispose.
			lock (typeof(DorreVik.WinForms.ImagXpress9.ImagXpress))
			{

				if(!_disposed)
				{
					try 
					{
                        // Tracked objects are disposed only on an explicit Dispose; on the
                        // finalizer path they may already be finalized, so only the unmanaged
                        // workspace is released.
                        if (disposing && _picObjectsList != null)
                        {
                            // Pops from the end until the list is empty. The explicit Remove after
                            // Dispose guarantees progress whether or not the object's Dispose
                            // already called Remove on this workspace; removing an absent item is
                            // a no-op.
                            while (_picObjectsList.Count > 0)
                            {
                                //pop item off the end of the list, dispose, and remove
                                //the need to remove is because the dispose will
                                //fire the Remove(picObject) which will check to see if object
                                //is still in the list.
                                IDisposable tmpObj = _picObjectsList[_picObjectsList.Count - 1];   
                                tmpObj.Dispose();
                                _picObjectsList.Remove(tmpObj);
                            }
                        }
                        ReleaseUnmanagedResources();
					}
					finally 
					{
						// call base class dispose
						base.Dispose( disposing );
						// Set in finally so a failure while releasing never leads to a second
						// release attempt on a later Dispose or finalization.
						_disposed = true;
					}
				}
			}
		}

		void ReleaseUnmanagedResources()
		{
			if(WorkerImports.IsWorkerDllLoaded())
			{
				// un-hook the event proc if the component was ever attached
				_designRun = null;

				if(IsAttached)
				{
                    // Passes the now-null delegate so the native side drops the callback before
                    // the workspace is deleted and freed.
                    WorkerImports.SetDesignRun(_worker, _designRun, YES_IT_IS_RUNTIME_PARAM);

                    WorkerImports.IX_WrkrDelete();
                    WorkerImports.IX_FreeWorkspace(_worker);
				}

				// Zeroing the handle makes IsAttached false, so the public settings become no-ops
				// afterwards and Worker throws.
				_worker = IntPtr.Zero;
			}

            // worker dll should be loaded at all times and should be
            // unloaded when the workspace is disposed
            WorkerImports.UnloadWorkerDll();
		}

		#endregion

		#region Attach/Detach

		/// <summary>
		/// Returns whether imagXpress component control is attached.
		/// </summary>
		internal bool IsAttached
		{
			get
			{
                return (_worker != IntPtr.Zero);
			}
		}

		#endregion

        /// <summary>
        /// Public method to show the ImagXpress AboutBox.
        /// </summary>
        public void AboutBox()
        {
            DorreVik.WinForms.Common.AboutBox tmpAboutBox = new DorreVik.WinForms.Common.AboutBox();
            tmpAboutBox.ShowDialog();
        }


		#region DesignRun
		
		/// <summary>
		/// Return whether or not we are in MFC design run state.
		/// </summary>
		internal bool OnDesignRun(int dwID)
		{
			// Indicates if the ActiveX control is running at design time.
			if (DesignMode)
			{
				// Must return true if the control is in Design Mode.
				return true;
			}
			else
			{
				// Return false if running in Runtime mode.
				return false;
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// Licensing object of the ImagXpress component.
		/// </summary>
		[Browsable(false)]
		public Licensing Licensing { get { return _licensing; } }

        internal IntPtr Worker
        {
            get
            {
                // Throws both before initialization finishes and after disposal.
                if (_worker == IntPtr.Zero)
                {
                    throw new ImagXpressException("An instance of the ImagXpress class must be initialized before you perform this operation.");
                }

                return _worker;
            }
        }

		/// <summary>
		/// Whether ImagXpress internal debugging is turned on or off.
		/// </summary>
		[Browsable(false),
        DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		public bool Debug
		{
			get
			{
				// Reports false when no workspace is attached.
				bool debug = false;

				if (IsAttached)
				{
					Result res = Result.Ok;	
					if ((res	= WorkerImports.IX_GetDebug(_worker, out debug)) != Result.Ok)
						ErrorHandler.HandleError(this, res);
				}

                // Keeps this instance from being finalized, which frees the workspace, while the
                // native call that uses _worker is still running.
                GC.KeepAlive(this);
				return debug;
			}
			set
			{
				if (IsAttached)
				{
					Result res = Result.Ok;	
					if ((res	= WorkerImports.IX_SetDebug(_worker, value)) != Result.Ok)
						ErrorHandler.HandleError(this, res);
				}

                GC.KeepAlive(this);
			}
		}

        /// <summary>
        /// File to write debugging output to.  Setting this allows you to turn
        /// internal ImagXpress exception tracing on and off.
        /// </summary>
        [Browsable(false),
        DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public string DebugLogFile
        {
            get
            {
                Result res = Result.Ok;
                IntPtr tmpPtr = IntPtr.Zero;
                String debugLog = String.Empty;
                if (IsAttached)
                {
                    if ((res = WorkerImports.IX_GetDebugLogFile(_worker, out tmpPtr)) != Result.Ok)
                        ErrorHandler.HandleError(this, res);

                    // A zero pointer yields null here rather than String.Empty.
                    debugLog = Marshal.PtrToStringUni(tmpPtr);
                }

                GC.KeepAlive(this);
                return debugLog;               
            }
            set
            {
                if (IsAttached)
                {
                    Result res = Result.Ok;
                    if ((res = WorkerImports.IX_SetDebugLogFile(_worker, value)) != Result.Ok)
                        ErrorHandler.HandleError(this, res);
                }

                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// The level of error verbosity to performing when a ImagXpressException is thrown.
        /// </summary>
        [Browsable(false),
        DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public DebugErrorLevel DebugErrorLevel
        {
            get
            {
                Result res = Result.Ok;
                DebugErrorLevel level = DebugErrorLevel.Production;

                if (IsAttached)
                {
                    if ((res = WorkerImports.IX_GetErrorLevel(_worker, out level)) != Result.Ok)
                        ErrorHandler.HandleError(this, res);
                }

                GC.KeepAlive(this);
                return level;               
            }
            set
            {
                // Undefined enum values throw even when the workspace is not attached.
                switch (value)
                {
                    case DebugErrorLevel.Production:
                    case DebugErrorLevel.Development:
                    case DebugErrorLevel.Detailed:
                        if (IsAttached)
                        {
                            Result res = Result.Ok;
                            if ((res = WorkerImports.IX_SetErrorLevel(_worker, value)) != Result.Ok)
                                ErrorHandler.HandleError(this, res);
                        }

                        GC.KeepAlive(this);
                        break;
                    default:
                        throw new InvalidEnumArgumentException("DebugErrorLevel", (int)value, typeof(DebugErrorLevel));
                }
            }
        }

        /// <summary>
        /// Determines how often the ProgressEvent will fire during certain image processing operations.
        /// Example: When loading a multi-page TIFF, the Progress Event will fire every time the percent
        /// complete is incremented or decremented by the percent value set.  A value is also provided at
        /// at the end of each multi-page or animated GIF image to display how much of the document has been
        /// loaded.
        /// Default value is 10
        /// Valid values are 1 to 100
        /// </summary>
        [Browsable(true),
        DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible),
        DefaultValue(10),
        Description("Gets or sets how often the progress event will fire.")]
        public int ProgressPercent
        {
            get
            {
                Result res = Result.Ok;
                int progressPercent = 10;
                // Reports the default when no workspace is attached.
                if (IsAttached)
                {
                    if ((res = WorkerImports.IX_GetProgressPercent(_worker, out progressPercent)) != Result.Ok)
                        ErrorHandler.HandleError(this, res);
                }

                return progressPercent; 
            }
            set
            {
                if (value < 1 || value > 100)
                {
                    string errorMessage = String.Format(System.Globalization.CultureInfo.CurrentUICulture, "Invalid percent: {0}, range is 1 to 100",value);
                    ArgumentOutOfRangeException tmpEx = new ArgumentOutOfRangeException(errorMessage);
                    ErrorHandler.HandleError(this, Result.ErrorInvalidOption , errorMessage, tmpEx);
                }

                if (IsAttached)
                {
                    WorkerImports.IX_SetProgressPercent(_worker, value);
                }
            }
        }

        #region ProgressEvent
        /// <summary>
        /// Event fired when an imagXpress control experiences progress during an
        /// image processing operation.
        /// </summary>
        public event ProgressEventHandler ProgressEvent
        {
            add
            {
                progressEventHandlerDelegate += value;
                bool hasSubscribers = (progressEventHandlerDelegate != null);
                // Native progress reporting is switched on only while at least one handler is
                // subscribed, and switched off when the last one is removed.
                WorkerImports.IX_SetProgressEnabled(_worker, hasSubscribers);
            }
            remove
            {
                progressEventHandlerDelegate -= value;
                bool hasSubscribers = (progressEventHandlerDelegate != null);
                WorkerImports.IX_SetProgressEnabled(_worker, hasSubscribers);
            }
        }

        /// <summary>
        /// Alerts consumer that the xpressing has signaled
        /// progress of some operation.
        /// </summary>
        internal void FireProgressEvent(ProgressEventInfo progressEventInfo)
        {
            if (progressEventHandlerDelegate != null)
            {
                ProgressEventArgs e = new ProgressEventArgs(progressEventInfo);
                progressEventHandlerDelegate(this, e);
            }
        }

        ProgressEventHandler progressEventHandlerDelegate;

        /// <summary>
        /// Progress event delegate.
        /// </summary>
        public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);
        #endregion

        #region ImageStatusEvent

        /// <summary>
        /// Event fired when an image has a change of image status during an
        /// image processing operation.
        /// </summary>
        public event ImageStatusEventHandler ImageStatusEvent
        {
            add
            {
                imageStatusEventHandlerDelegate += value;
            }
            remove
            {
                imageStatusEventHandlerDelegate -= value;
            }
        }

        /// <summary>
        /// Alerts the user that an image has had a status change during an
        /// image processing operation.
        /// </summary>
        internal void FireImageStatusEvent(ImageStatusEventInfo imageStatusEventInfo)
        {
            if (imageStatusEventHandlerDelegate != null)
            {
                ImageStatusEventArgs e = new ImageStatusEventArgs(imageStatusEventInfo);
                imageStatusEventHandlerDelegate(this, e);
            }
        }

        ImageStatusEventHandler imageStatusEventHandlerDelegate;
        /// <summary>
        /// Image status event delegate.
        /// </summary>
        public delegate void ImageStatusEventHandler(object sender, ImageStatusEventArgs e);

        #endregion
		#endregion
	}
}
