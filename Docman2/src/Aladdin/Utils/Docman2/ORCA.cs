/*
 * Wraps the native orca.dll entry points so callers can read and write datawindow entries in
 * library files, turning strings into code page 1251 bytes and back. Calls are meant to run in
 * order. OpenSession resets the name-to-path map and picks a timestamped backup folder, and
 * SetLibraryList then fills that map and the byte-array search list. Only after both can LoadEntry
 * and SaveEntry find libraries by file name. LoadEntry searches the given library first and then
 * the list; SaveEntry backs the library up before writing and collects native compile errors in a
 * shared buffer through a callback. All state is static, so every caller shares one session.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using Aladdin.Services;

namespace Aladdin.Utils.Docman2
{

    public class ORCA
    {
        /// <summary>
        /// Shared code page 1251 encoder and decoder used by stb and bts for the byte conversions.
        /// </summary>
        private static System.Text.Encoder  g_1251Encoder = System.Text.Encoding.GetEncoding(1251).GetEncoder();
        private static System.Text.Decoder  g_1251Decoder = System.Text.Encoding.GetEncoding(1251).GetDecoder();

        /// <summary>
        /// One zero-terminated path per slot, in the order SetLibraryList built. A slot whose file
        /// name repeats an earlier one stays null.
        /// </summary>
        private static byte[][] g_libraryList = null;
        /// <summary>
        /// Filled by RegisterCompilerError during a native save and emptied at the start of each
        /// SaveEntry.
        /// </summary>
        private static StringBuilder g_compileErrors = new StringBuilder();
        /// <summary>
        /// Kept in a static field so the delegate handed to native SaveEntry stays reachable and is
        /// not garbage-collected while native code may call it.
        /// </summary>
        private static CompileErrorCallback g_compileErrorCallback = new CompileErrorCallback(RegisterCompilerError);
        /// <summary>
        /// Set by OpenSession; always ends with a directory separator.
        /// </summary>
        private static String g_backupPath = null;
        /// <summary>
        /// Maps a library file name to the first full path with that name. Keys use string
        /// equality, so case matters.
        /// </summary>
        private static Hashtable g_library2fullpath = null;

        /// <summary>
        /// Filled in by native code for each compile error and passed by reference to the callback;
        /// the field order is the marshaled layout.
        /// </summary>
        private struct CompileErrorInfo
        {
            public Int16 Level;
            public string MessageNumber;
            public string MessageText;
            public UInt16 ColumnNumber;
            public UInt16 LineNumber;
        }

        private struct ReferenceInfo
        {
            public string LibraryName;
            public string EntryName;
            public Int16 EntryType;
            public Int16 ReferenceType;
        }

        private delegate void ReferenceInfoCallback();
        private delegate void CompileErrorCallback(ref CompileErrorInfo errorInfo, IntPtr userData);

        [DllImport("orca.dll", CharSet = CharSet.Ansi, SetLastError = true, EntryPoint = "OpenSession")]
        private static extern bool ORCA_OpenSession();

        [DllImport("orca.dll", CharSet = CharSet.Ansi, SetLastError = true, EntryPoint = "CloseSession")]
        private static extern bool ORCA_CloseSession();

        [DllImport("orca.dll", CharSet = CharSet.Ansi, SetLastError = true, EntryPoint = "SetLibraryList")]
        private static extern bool ORCA_SetLibraryList(string [] libraryList, int libCount);

        [DllImport("orca.dll", CharSet = CharSet.Ansi, SetLastError = true, EntryPoint = "GetEntryInfo")]
        private static extern bool ORCA_GetEntryInfo(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 257, SizeParamIndex = 0)]
                byte[] library,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 257, SizeParamIndex = 0)]
                byte[] entry,
            out int textLength,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 256, SizeParamIndex = 0)]
                byte[] comment);

        [DllImport("orca.dll", CharSet = CharSet.Ansi, SetLastError = true, EntryPoint = "LoadEntry")]
        private static extern bool ORCA_LoadEntry(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 257)]
                byte[] library,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 257)]
                byte[] entry,
            int textLength,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)]
                byte[] text);

        [DllImport("orca.dll", CharSet = CharSet.Ansi, SetLastError = true, EntryPoint = "SaveEntry")]
        private static extern bool ORCA_SaveEntry(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 257)]
                byte[] library,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 257)]
                byte[] entry,
            int textLength,
       		[MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)]
                byte[] text,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 256)]
                byte[] comment, 
            CompileErrorCallback callback);

        [DllImport("orca.dll", CharSet = CharSet.Ansi, SetLastError = true, EntryPoint = "GetErrorMessageLength")]
        private static extern void ORCA_GetErrorMessageLength(out int length);

        [DllImport("orca.dll", CharSet = CharSet.Ansi, SetLastError = true, EntryPoint = "GetErrorMessage")]
        private static extern void ORCA_GetErrorMessage([MarshalAs(UnmanagedType.LPArray)] byte[] errorMessage);

        /// <summary>
        /// Only a 256-byte array, the size of the comment buffer, is cut at its first zero byte;
        /// any other length is decoded whole, so a terminating zero comes back as a '\0' char. For
        /// example, a 256-byte buffer holding "ab" and then zeros gives "ab".
        /// </summary>
        private static string bts(byte[] data)
        {
            char[] msg = null;
            int i = 0;

            if(data.Length == 256)
            for (; i < data.Length && data[i] != 0; i++);
            else i = data.Length;

            msg = new char[i];
            g_1251Decoder.GetChars(data, 0, i, msg, 0);

            return new string(msg);
        }

        /// <summary>
        /// Code page 1251 is a single-byte encoding, so the output has exactly one byte per char
        /// and a terminating zero for the native code, for example "ab" gives 3 bytes. A null
        /// string gives the zero alone.
        /// </summary>
        private static byte[] stb(string data)
        {
            if (data == null) return (new byte[] { 0 });

            byte[] res = new byte[data.Length + 1];
            char[] source = data.ToCharArray();

            g_1251Encoder.GetBytes(source, 0, source.Length, res, 0, true);
            return res;
        }

        /// <summary>
        /// Asks the native side for the message size first, then fetches into a buffer of exactly
        /// that size and decodes all of it.
        /// </summary>
        private static string GetErrorMessage()
        {
            int length = 0;
            byte[] msg = null;

            ORCA_GetErrorMessageLength(out length);
            msg = new byte[length];
            ORCA_GetErrorMessage(msg);

            return bts(msg);
        }

        /// <summary>
        /// Invoked by native code during ORCA_SaveEntry, once per compile error. Each error is
        /// written as its message number, line, column and text.
        /// </summary>
        private static void RegisterCompilerError(ref CompileErrorInfo errorInfo, IntPtr userData)
        {
            // The separator goes before every error but the first, so the buffer never ends with a
            // newline.
            if (0 < g_compileErrors.Length) g_compileErrors.Append(Environment.NewLine);
            g_compileErrors.Append("Ошибка (");
            g_compileErrors.Append(errorInfo.MessageNumber);
            g_compileErrors.Append(") строка ");
            g_compileErrors.Append(errorInfo.LineNumber);
            g_compileErrors.Append(" символ ");
            g_compileErrors.Append(errorInfo.ColumnNumber);
            g_compileErrors.Append(" : ");
            g_compileErrors.Append(errorInfo.MessageText);
        }

        /// <summary>
        /// Any failure, native or in reading the BackupPath setting, is replaced by one
        /// AladdinException and the inner exception is not kept.
        /// </summary>
        public  static void OpenSession()
        {
			// Taken once, so the backup folder name reflects the moment the session opened.
			DateTime now = DateTime.Now;
			
            try
            {
                if (!ORCA_OpenSession()) throw new Exception(GetErrorMessage());
                if (g_library2fullpath == null) g_library2fullpath = new Hashtable();
                // Clearing drops name-to-path entries from a previous session, so SetLibraryList
                // has to be called again after each OpenSession.
                g_library2fullpath.Clear();
                // The folder name joins day, month, year, hour, minute and second, each padded to its
                // full width. For example, 1 Feb 2023 12:03:04 becomes "01022023120304".
                g_backupPath = AppConfig.GetNode(@"DOCMAN\DATAWINDOW").GetString("BackupPath")
                    + Path.DirectorySeparatorChar + now.ToString("ddMMyyyyHHmmss") + Path.DirectorySeparatorChar;
            }
            catch (Exception)
            {
                throw new AladdinException("Сессия работы с ORCA не открыта.");
            }
        }

        public  static void CloseSession()
        {
            try
            {
                // The native return value is not checked; only a thrown exception, such as a
                // failed DLL load, becomes an AladdinException.
                ORCA_CloseSession();
            }
            catch (Exception)
            {
                throw new AladdinException("Сессия работы с ORCA не закрыта.");
            }
        }

        /// <summary>
        /// libraryList is split on commas with no trimming, so a space after a comma becomes part
        /// of the path. Paths that do not exist are written to log and skipped. Without a prior
        /// OpenSession the map is null and the call fails.
        /// </summary>
        public  static void SetLibraryList(StringBuilder log, string libraryList)
        {
            StringCollection files = new StringCollection();
            string [] result = null;
            string fileName = string.Empty;
            string errors = string.Empty;
            int i = 0;
            int j = 0;
            AladdinException exception = null;
 
            try
            {
                AppConfig.GetNode(@"DOCMAN\DATAWINDOW").GetString("Aladdin");
                result = libraryList.Split(new char[] { ',' });

                for (i = 0; i < result.Length; i++)
                {
                    if (File.Exists(result[i]))
                                files.Add(result[i]);
                    else
                    {
                        log.Append("===================================================");
                        log.Append(Environment.NewLine);
                        log.Append("Библиотека из списка не найдена по указанному пути.");
                        log.Append(Environment.NewLine);
                        log.Append("Библиотека: ");
                        log.Append(Path.GetFileNameWithoutExtension(result[i]));
                        log.Append(Environment.NewLine);
                        log.Append("Путь: ");
                        log.Append(result[i]);
                        log.Append(Environment.NewLine);
                    }
                }
                // These .pbd files come after the listed ones, so a listed library wins a name
                // clash in the map and is searched first.
                files.AddRange(Directory.GetFiles(@"c:\aladdin\304\","*.pbd"));
                result = new string[files.Count];
                files.CopyTo(result, 0);
                // Sized for every path, so the indexes match result and slots for repeated file
                // names stay null.
                g_libraryList = new byte[result.Length][];

                // Собираем список для последующего использования при оценке ссылок из DataWindow.
                // Поскольку среди библиотек могут быть библиотеки с одинаковыми именами, 
                // при формировании списка убираем повторения и берем только первую библиотеку из списка,
                // чтобы не удивляться впоследствии, что ссылка указывает на неперврую библиотеку и ее не найти.
                for (j = 0; j < result.Length; j++)
                {
                    fileName = Path.GetFileName(result[j]);
                    // The map is not cleared here, so names added by an earlier call in the same
                    // session keep their first path.
                    if (!g_library2fullpath.Contains(fileName))
                    {
                        g_library2fullpath.Add(fileName, result[j]);
                        g_libraryList[j] = stb(result[j]);
                    }
                }

                // The native side gets every path in result, repeats included, unlike the map.
                if (!ORCA_SetLibraryList(result, result.Length))
                {
                    throw new Exception(GetErrorMessage());
                }
            }
            catch (Exception exc)
            {
                exception = new AladdinException("Список библиотек не установлен.", exc);
                exception.AddParameter("Список библиотек", libraryList);
                throw exception;
            }
        }

        /// <summary>
        /// library is a file name used as a key into g_library2fullpath, not a path; a name missing
        /// from the map throws.
        /// </summary>
        private static void BackupLibrary(string library)
        {
            string copy = string.Empty;

            if (!Directory.Exists(g_backupPath))
            {
                Directory.CreateDirectory(g_backupPath);
            }

            if (g_library2fullpath.Contains(library))
            {
                library = (string)g_library2fullpath[library];
            }
            else
            {
                throw new Exception("Библиотека отсутствует в списке.");
            }

            copy = Path.Combine(g_backupPath, Path.GetFileName(library));

            // Only the first save in a session folder copies the library. Later saves leave that
            // copy alone, so it keeps the state from before the first change.
            if (!File.Exists(copy))
            {
                File.Copy(library, copy);
            }
        }

        /// <summary>
        /// On success library is replaced by the file name of the library that actually held the
        /// entry.
        /// </summary>
        public static void LoadEntry(ref string library, string entry, out string text, out string comment)
        {
            byte[] buffer = null, header = null, libraryArray = null, entryArray = null;
            int length = 0, i = 0;
            bool ok = false;

            try
            {
                entryArray = stb(entry);
                libraryArray = stb(library);
                header = new byte[256];
                ok = ORCA_GetEntryInfo(libraryArray, entryArray, out length, header);
                // Runs only if the given library lacked the entry. The loop increments i after
                // each try, so a hit at index 2 leaves i at 3 and the next step picks
                // g_libraryList[2]. i stays 0 when the given library held it.
                for (; i < g_libraryList.Length && !ok; i++) ok = ORCA_GetEntryInfo(g_libraryList[i], entryArray, out length, header);    
                if (!ok ) 
                {
                    throw new Exception("Библиотека pbl, содержащая указанный datawindow, не найдена.");
                }
                if (0 < i) libraryArray = g_libraryList[i - 1];
                // bts decodes an stb array whole, zero included, so the zero is trimmed before
                // taking the file name. Because library changes here, a load failure below reports
                // the found name.
                library = Path.GetFileName(bts(libraryArray).TrimEnd('\0'));
                // Sized from the length GetEntryInfo reported, and decoded in full into text.
                buffer = new byte[length];
                if (!ORCA_LoadEntry(libraryArray, entryArray, length, buffer))
                {
                    throw new Exception(GetErrorMessage());
                }
                text = bts(buffer);
                // The 256-byte header is cut at its first zero, then surrounding whitespace is
                // trimmed.
                comment = bts(header).Trim();
            }
            catch (Exception exc)
            {
                AladdinException exception = new AladdinException("Данные datawindow не загружены.", exc);
                exception.AddParameter("Библиотека", library);
                exception.AddParameter("Запись", entry);
                throw exception;
            }
        }

        /// <summary>
        /// library must be a file name present in the map, such as the one LoadEntry returns
        /// through its ref parameter. Otherwise the backup step throws and nothing is saved.
        /// </summary>
        public static void SaveEntry(string library, string entry, string text, string comment)
        {
            byte[] libraryArray = null, entryArray = null, textArray = null, commentArray = null;

            try
            {
                libraryArray = stb(library);
                entryArray = stb(entry);
                textArray = stb(text);
                commentArray = stb(comment);
                // Emptied first so the buffer holds only errors from this save.
                g_compileErrors.Remove(0, g_compileErrors.Length);
                // The backup runs before the native save, so the copy shows the library as it was
                // before this write.
                BackupLibrary(library);
                // The length leaves out the terminating zero that stb adds, so "ab" is passed as
                // 2.
                if (!ORCA_SaveEntry(libraryArray, entryArray, textArray.Length - 1, textArray, commentArray, g_compileErrorCallback))
                {
                    throw new Exception(GetErrorMessage());
                }
            }
            catch (Exception exc)
            {
                AladdinException exception = new AladdinException("Данные datawindow не загружены.", exc);
                exception.AddParameter("Библиотека", library);
                exception.AddParameter("Запись", entry);
                throw exception;
            }
        }
    }
}
