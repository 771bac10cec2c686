/*
 * Finds pdfium.dll for the running process architecture, loads it by full path and starts the
 * engine once. All of this happens under one shared lock that callers also hold for every native
 * call. It also turns the engine's last error code into a user-facing message.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace EldaDor.Pdf;

/// <summary>
/// Инициализиране на pdfium.dll — родната библиотека е разположена в подпапка
/// за платформата (x64, x86, arm64) и се зарежда изрично, преди да се ползва.
/// </summary>
public static class PdfiumLibrary
{
	/// <summary>
	/// The single lock for all native calls. EnsureInitialized relies on its callers holding it,
	/// since _isInitialized has no locking of its own.
	/// </summary>
	private static readonly object _syncRoot = new object();
	private static bool _isInitialized;

	[DllImport("kernel32.dll", EntryPoint = "LoadLibrary", CharSet = CharSet.Unicode, SetLastError = true)]
	private static extern IntPtr LoadLibrary(string path);

	public static object SyncRoot => _syncRoot;

	internal static void EnsureInitialized()
	{
		if (_isInitialized)
			return;

		string appDirectory = AppDomain.CurrentDomain.BaseDirectory;
		// The platform subfolder is tried before the application folder itself.
		string[] candidates =
		[
			Path.Combine(appDirectory, GetPlatformFolder(), "pdfium.dll"),
			Path.Combine(appDirectory, "pdfium.dll"),
		];

		bool loaded = false;
		foreach (string candidate in candidates)
		{
			// Missing files are skipped, but a file that exists and fails to load stops the search
			// at once with the Windows error text.
			if (!File.Exists(candidate))
				continue;
			if (LoadLibrary(candidate) != IntPtr.Zero)
			{
				loaded = true;
				break;
			}
			throw new DllNotFoundException($"PDF библиотеката не се зарежда ({candidate}): {new Win32Exception(Marshal.GetLastWin32Error()).Message}");
		}

		if (!loaded)
			throw new DllNotFoundException($"Липсва PDF библиотеката pdfium.dll ({candidates[0]}). Преинсталирайте програмата.");

		// Reached only after a successful load, so later DllImport calls by the same file name
		// bind to the module already in the process.
		PdfiumNative.FPDF_InitLibrary();
		_isInitialized = true;
	}

	private static string GetPlatformFolder()
	{
		return RuntimeInformation.ProcessArchitecture switch
		{
			Architecture.X86 => "x86",
			Architecture.Arm64 => "arm64",
			_ => IntPtr.Size == 8 ? "x64" : "x86",
		};
	}

	internal static string DescribeLastError()
	{
		uint error = PdfiumNative.FPDF_GetLastError();
		// Success and unlisted codes both end in the generic message.
		return error switch
		{
			PdfiumNative.FPDF_ERR_FILE => "файлът не може да бъде прочетен",
			PdfiumNative.FPDF_ERR_FORMAT => "файлът не е PDF или е повреден",
			PdfiumNative.FPDF_ERR_PASSWORD => "файлът е защитен с парола",
			PdfiumNative.FPDF_ERR_SECURITY => "файлът е с неподдържана защита",
			PdfiumNative.FPDF_ERR_PAGE => "страницата липсва или е повредена",
			_ => "неизвестна грешка при четене на PDF",
		};
	}
}
