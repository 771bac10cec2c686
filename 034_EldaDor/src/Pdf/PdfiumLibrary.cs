/*
 * Loads the PDFium library that the bblanchon.PDFium packages place next to the program
 * (pdfium.dll on Windows, libpdfium.so on Linux, under runtimes/<platform>/native) and starts the
 * engine once. A resolver maps the imported name pdfium.dll onto the loaded library on either
 * system. All of this happens under one shared lock that callers also hold for every native call.
 * It also turns the engine's last error code into a user-facing message.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace EldaDor.Pdf;

/// <summary>
/// Инициализиране на pdfium — родната библиотека идва с пакетите bblanchon.PDFium
/// и се зарежда изрично, преди да се ползва.
/// </summary>
public static class PdfiumLibrary
{
	/// <summary>
	/// The single lock for all native calls. EnsureInitialized relies on its callers holding it,
	/// since _isInitialized has no locking of its own.
	/// </summary>
	private static readonly object _syncRoot = new object();
	private static bool _isInitialized;

	private static IntPtr _handle;

	static PdfiumLibrary()
	{
		NativeLibrary.SetDllImportResolver(typeof(PdfiumLibrary).Assembly, Resolve);
	}

	public static object SyncRoot => _syncRoot;

	internal static void EnsureInitialized()
	{
		if (_isInitialized)
			return;

		// "pdfium" is found under the platform's own name (pdfium.dll, libpdfium.so) in the
		// program folder and in the native folders of the packages.
		if (!NativeLibrary.TryLoad("pdfium", typeof(PdfiumLibrary).Assembly, null, out _handle))
			throw new DllNotFoundException("Липсва PDF библиотеката pdfium. Преинсталирайте програмата.");

		// Reached only after a successful load, so later DllImport calls by the name pdfium.dll
		// get this module through Resolve.
		PdfiumNative.FPDF_InitLibrary();
		_isInitialized = true;
	}

	/// <summary>
	/// Binds the imports of PdfiumNative to the library loaded by EnsureInitialized; other names
	/// keep the default search.
	/// </summary>
	private static IntPtr Resolve(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
	{
		return libraryName == "pdfium.dll" ? _handle : IntPtr.Zero;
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
