// Stand-in for the native imaging engine of ImagXpress9, which cannot be had. It is compiled into
// DorreVik.WinForms.ImagXpress9 and does the engine's work in managed code with System.Drawing
// (GDI+, libgdiplus under Mono) and BitMiracle.LibTiff.NET. This file holds the handles and the
// workspace members. It loads no native DLL, writes debug output only as error lines to the log
// file, and raises the progress of a load or save after its work is done.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace DorreVik.WinForms.ImagXpress9
{
	/// <summary>
	/// The imaging engine: workspaces, image buffers and views, reached through static members.
	/// </summary>
	internal partial class WorkerImports
	{
		/// <summary>
		/// Asked by the engine whether the workspace runs at design time.
		/// </summary>
		internal delegate bool DesignRunProc(int dwID);

		private static object _sync = new object();
		private static Dictionary<IntPtr, Workspace> _workspaces = new Dictionary<IntPtr, Workspace>();
		private static long _lastHandle;
		private static int _loadCount;

		/// <summary>
		/// The engine's resources are its static tables, which exist once the class is loaded.
		/// </summary>
		internal WorkerImports()
		{
		}

		/// <summary>
		/// The state of one workspace.
		/// </summary>
		private class Workspace
		{
			internal bool _debug;
			internal IntPtr _logFile;
			internal DebugErrorLevel _errorLevel;
			internal int _progressPercent = 10;
			internal bool _progressEnabled;
		}

		private static IntPtr NewHandle()
		{
			lock (_sync)
			{
				return new IntPtr(++_lastHandle);
			}
		}

		private static T Find<T>(Dictionary<IntPtr, T> table, IntPtr handle) where T : class
		{
			T found;
			lock (_sync)
			{
				table.TryGetValue(handle, out found);
			}
			return found;
		}

		/// <summary>
		/// Keeps <paramref name="value"/> as an unmanaged Unicode string in <paramref name="slot"/>,
		/// freeing the string it held before.
		/// </summary>
		private static void SetString(ref IntPtr slot, string value)
		{
			if (slot != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(slot);
			}
			if (value == null)
			{
				slot = IntPtr.Zero;
			}
			else
			{
				slot = Marshal.StringToHGlobalUni(value);
			}
		}

		/// <summary>
		/// Returns <paramref name="result"/>, first writing it to the workspace's log file when
		/// debugging is on; the error level decides whether the call and the cause are named.
		/// </summary>
		private static Result Fail(Workspace workspace, Result result, string call, string cause)
		{
			if (workspace != null && workspace._debug && workspace._logFile != IntPtr.Zero)
			{
				string line = String.Format(CultureInfo.InvariantCulture, "{0:o} {1} ({2})", DateTime.Now, result, (int)result);
				if (workspace._errorLevel != DebugErrorLevel.Production)
				{
					line += " in " + call;
				}
				if (workspace._errorLevel == DebugErrorLevel.Detailed && cause != null)
				{
					line += ": " + cause;
				}
				File.AppendAllText(Marshal.PtrToStringUni(workspace._logFile), line + Environment.NewLine);
			}
			return result;
		}

		#region Engine DLL

		internal static void LoadWorkerDllFromResource()
		{
			lock (_sync)
			{
				_loadCount++;
			}
		}

		internal static bool IsWorkerDllLoaded()
		{
			lock (_sync)
			{
				return _loadCount > 0;
			}
		}

		internal static void UnloadWorkerDll()
		{
			lock (_sync)
			{
				if (_loadCount > 0)
				{
					_loadCount--;
				}
			}
		}

		/// <summary>
		/// Nothing here asks the workspace whether it runs at design time: the callback is not kept.
		/// </summary>
		internal static void SetDesignRun(IntPtr worker, DesignRunProc proc, int param)
		{
		}

		#endregion

		#region Workspace

		internal static void IX_WrkrInit(out IntPtr worker, string dllName)
		{
			worker = NewHandle();
			lock (_sync)
			{
				_workspaces.Add(worker, new Workspace());
			}
		}

		/// <summary>
		/// The engine has no options for a workspace: the flags are not kept.
		/// </summary>
		internal static void IX_WrkrInit2(IntPtr worker, int flags)
		{
		}

		/// <summary>
		/// Deletes the engine's state that belongs to no workspace; this engine keeps none.
		/// </summary>
		internal static void IX_WrkrDelete()
		{
		}

		internal static void IX_FreeWorkspace(IntPtr worker)
		{
			Workspace workspace = Find(_workspaces, worker);
			if (workspace != null)
			{
				SetString(ref workspace._logFile, null);
				lock (_sync)
				{
					_workspaces.Remove(worker);
				}
			}
		}

		internal static Result IX_GetDebug(IntPtr worker, out bool debug)
		{
			Workspace workspace = Find(_workspaces, worker);
			debug = workspace != null && workspace._debug;
			if (workspace == null)
			{
				return Result.ErrorInternalFailure;
			}
			return Result.Ok;
		}

		internal static Result IX_SetDebug(IntPtr worker, bool debug)
		{
			Workspace workspace = Find(_workspaces, worker);
			if (workspace == null)
			{
				return Result.ErrorInternalFailure;
			}
			workspace._debug = debug;
			return Result.Ok;
		}

		internal static Result IX_GetDebugLogFile(IntPtr worker, out IntPtr pathUni)
		{
			Workspace workspace = Find(_workspaces, worker);
			if (workspace == null)
			{
				pathUni = IntPtr.Zero;
				return Result.ErrorInternalFailure;
			}
			pathUni = workspace._logFile;
			return Result.Ok;
		}

		internal static Result IX_SetDebugLogFile(IntPtr worker, string path)
		{
			Workspace workspace = Find(_workspaces, worker);
			if (workspace == null)
			{
				return Result.ErrorInternalFailure;
			}
			SetString(ref workspace._logFile, path);
			return Result.Ok;
		}

		internal static Result IX_GetErrorLevel(IntPtr worker, out DebugErrorLevel level)
		{
			Workspace workspace = Find(_workspaces, worker);
			if (workspace == null)
			{
				level = DebugErrorLevel.Production;
				return Result.ErrorInternalFailure;
			}
			level = workspace._errorLevel;
			return Result.Ok;
		}

		internal static Result IX_SetErrorLevel(IntPtr worker, DebugErrorLevel level)
		{
			Workspace workspace = Find(_workspaces, worker);
			if (workspace == null)
			{
				return Result.ErrorInternalFailure;
			}
			workspace._errorLevel = level;
			return Result.Ok;
		}

		internal static Result IX_GetProgressPercent(IntPtr worker, out int percent)
		{
			Workspace workspace = Find(_workspaces, worker);
			if (workspace == null)
			{
				percent = 0;
				return Result.ErrorInternalFailure;
			}
			percent = workspace._progressPercent;
			return Result.Ok;
		}

		internal static void IX_SetProgressPercent(IntPtr worker, int percent)
		{
			Workspace workspace = Find(_workspaces, worker);
			if (workspace != null)
			{
				workspace._progressPercent = percent;
			}
		}

		internal static void IX_SetProgressEnabled(IntPtr worker, bool enabled)
		{
			Workspace workspace = Find(_workspaces, worker);
			if (workspace != null)
			{
				workspace._progressEnabled = enabled;
			}
		}

		#endregion
	}
}
