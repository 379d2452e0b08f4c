/*
 * Saves the open project into a session folder and encrypts it so that only this process on this
 * machine can read it back. PrepareAndSaveForAnalysis points Myglobals.TheFileName at a new
 * temporary .Amsf file and lets MainForm save there with IsInternalSave raised. SealInPlace then
 * replaces that file with magic bytes, a fingerprint hash, an IV and AES ciphertext, and
 * ResaveForAnalysis reuses the same path on later calls. TryUnseal reverses the seal with the
 * random per-process key, so sealed files from an earlier run cannot be opened.
 * CleanupCurrentSession and PurgeLeftovers delete the folder's files.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using MIBEZO;

namespace MIBEZO.Licensing
{
    public static class SessionProjectStore
    {
        /// <summary>
        /// Eight ASCII bytes that open every sealed file; IsSessionFile and TryUnseal recognise
        /// sealed files by them.
        /// </summary>
        public const string Magic = "AMSSESS1";
        private static readonly byte[] MagicBytes = Encoding.ASCII.GetBytes(Magic);
        /// <summary>
        /// Thirty-two random bytes made once per process and never written to disk; every seal and
        /// unseal in this run uses them.
        /// </summary>
        private static byte[] _sessionKey;
        private static string _sessionDir;

        /// <summary>
        /// Set only while SaveProjectFile runs from this class and reset in finally even if the
        /// save throws, so IsInternalSave reads true only during those saves.
        /// </summary>
        private static bool _internalSave;
        public static bool IsInternalSave { get { return _internalSave; } }

        public static string SessionDirectory
        {
            get
            {
                // Computed once and cached, so a later change to AMS_APPDATA has no effect.
                if (_sessionDir != null) return _sessionDir;
                string baseDir = Environment.GetEnvironmentVariable("AMS_APPDATA");
                // Without AMS_APPDATA the folder is
                // LocalApplicationData\Microsoft\CLR_v4_config\ams_sess; with it, the sess
                // subfolder of that variable's path.
                if (string.IsNullOrEmpty(baseDir))
                    baseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "Microsoft", "CLR_v4_config", "ams_sess");
                else
                    baseDir = Path.Combine(baseDir, "sess");
                _sessionDir = baseDir;
                return _sessionDir;
            }
        }

        private static void EnsureSessionKey()
        {
            // The first key is kept for the whole process; a new one would leave files sealed
            // earlier in this run unreadable.
            if (_sessionKey != null) return;
            _sessionKey = new byte[32];
            using (var rng = RandomNumberGenerator.Create()) { rng.GetBytes(_sessionKey); }
        }

        public static bool IsSessionFile(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path) || !File.Exists(path)) return false;
                using (FileStream fs = File.OpenRead(path))
                {
                    byte[] m = new byte[MagicBytes.Length];
                    // A file shorter than the magic cannot be a session file, and any I/O error
                    // also yields false.
                    if (fs.Read(m, 0, m.Length) != m.Length) return false;
                    for (int i = 0; i < MagicBytes.Length; i++)
                        if (m[i] != MagicBytes[i]) return false;
                    return true;
                }
            }
            catch { return false; }
        }

        public static bool IsSessionPath(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            try
            {
                string full = Path.GetFullPath(path);
                string sessDir = Path.GetFullPath(SessionDirectory);
                // A path under the session folder counts even before it is sealed, for example
                // between the save and SealInPlace; elsewhere the file's magic decides.
                return full.StartsWith(sessDir, StringComparison.OrdinalIgnoreCase) || IsSessionFile(path);
            }
            catch { return IsSessionFile(path); }
        }

        public static bool PrepareAndSaveForAnalysis(MainForm form)
        {
            try
            {
                EnsureSessionKey();
                Directory.CreateDirectory(SessionDirectory);
                // Hiding the folder is best effort, and a failure is ignored.
                try { File.SetAttributes(SessionDirectory, FileAttributes.Hidden | FileAttributes.Directory); }
                catch { }

                // Each call gets a fresh GUID name, so earlier session files are never
                // overwritten.
                string tempName = Guid.NewGuid().ToString("N") + ".Amsf";
                string tempPath = Path.Combine(SessionDirectory, tempName);
                string oldName = Myglobals.TheFileName;
                // TheFileName is switched to the temporary path before saving, and the check below
                // looks for the saved file at that path.
                Myglobals.TheFileName = tempPath;
                _internalSave = true;
                try { form.SaveProjectFile(0); }
                finally { _internalSave = false; }

                // A zero theSaveIsDone or a missing file counts as failure and restores the
                // previous name; on success TheFileName stays on the temporary file.
                if (form.theSaveIsDone == 0 || !File.Exists(tempPath))
                {
                    Myglobals.TheFileName = oldName;
                    return false;
                }

                // Sealing must follow the save, because it reads the plain file and overwrites it.
                SealInPlace(tempPath);
                RegisterForCleanup(tempPath);
                return true;
            }
            catch (Exception ex)
            {
                // The exception is appended with a timestamp to AMS_sess_error.txt in the temp
                // folder, and a failure to log it is ignored.
                try { File.AppendAllText(Path.Combine(Path.GetTempPath(), "AMS_sess_error.txt"),
                    DateTime.Now.ToString() + " " + ex.ToString() + Environment.NewLine); } catch { }
                return false;
            }
        }

        public static bool ResaveForAnalysis(MainForm form)
        {
            // On the first call, or after TheFileName has moved to a non-session path, a new
            // temporary file is made instead of saving over the user's own file.
            if (!IsSessionPath(Myglobals.TheFileName))
                return PrepareAndSaveForAnalysis(form);

            try
            {
                EnsureSessionKey();
                _internalSave = true;
                try { form.SaveProjectFile(0); }
                finally { _internalSave = false; }
                if (form.theSaveIsDone == 0) return false;
                // The save has just written plaintext over the sealed file, so it is sealed again.
                SealInPlace(Myglobals.TheFileName);
                return true;
            }
            catch { return false; }
        }

        private static void SealInPlace(string path)
        {
            // The whole plain file is read into memory before the same path is overwritten.
            byte[] plain = File.ReadAllBytes(path);

            // The seal is tied to the packed fingerprint of the current machine; a null result is
            // hashed as an empty string.
            string machFp = MachineFingerprint.Pack(MachineFingerprint.Current());
            byte[] checksum;
            byte[] encKey;
            byte[] iv;
            byte[] cipher;

            // Only the fingerprint's SHA-256 is stored, which lets TryUnseal reject a file before
            // decrypting it.
            using (var sha = SHA256.Create())
                checksum = sha.ComputeHash(Encoding.UTF8.GetBytes(machFp ?? ""));

            // The AES key is the SHA-256 of the session key bytes followed by the fingerprint
            // bytes, which gives exactly 32 bytes for AES-256.
            using (var sha = SHA256.Create())
            {
                var combined = new MemoryStream();
                combined.Write(_sessionKey, 0, _sessionKey.Length);
                byte[] fpBytes = Encoding.UTF8.GetBytes(machFp ?? "");
                combined.Write(fpBytes, 0, fpBytes.Length);
                encKey = sha.ComputeHash(combined.ToArray());
            }

            // Every seal gets a new random IV, which is stored in the clear after the checksum.
            iv = new byte[16];
            using (var rng = RandomNumberGenerator.Create()) { rng.GetBytes(iv); }
            using (var aes = Aes.Create())
            {
                aes.KeySize = 256;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = encKey;
                aes.IV = iv;
                using (ICryptoTransform enc = aes.CreateEncryptor())
                    cipher = enc.TransformFinalBlock(plain, 0, plain.Length);
            }

            // File layout: 8 magic bytes, 32 checksum bytes, 16 IV bytes, then ciphertext to the
            // end; TryUnseal reads the same offsets.
            using (FileStream fs = File.Create(path))
            {
                fs.Write(MagicBytes, 0, MagicBytes.Length);
                fs.Write(checksum, 0, checksum.Length);
                fs.Write(iv, 0, iv.Length);
                fs.Write(cipher, 0, cipher.Length);
            }

            try { File.SetAttributes(path, FileAttributes.Hidden | FileAttributes.Normal); }
            catch { }

            try
            {
                // The companion path is everything before the last dot plus Results, so
                // C:\p\abc.Amsf gives C:\p\abcResults.
                string ResultsPath = path;
                int dot = ResultsPath.LastIndexOf('.');
                if (dot > 0) ResultsPath = ResultsPath.Substring(0, dot) + "Results";
                if (File.Exists(ResultsPath))
                {
                    try { File.SetAttributes(ResultsPath, FileAttributes.Hidden); } catch { }
                }
            }
            catch { }
        }

        public static byte[] TryUnseal(string path)
        {
            // Without a session key in this process nothing can be decrypted, so files from
            // earlier runs give null.
            if (_sessionKey == null) return null;
            try
            {
                byte[] file = File.ReadAllBytes(path);
                // 8 + 32 + 16 = 56 bytes is the smallest possible header, and shorter files give
                // null.
                if (file.Length < MagicBytes.Length + 32 + 16) return null;
                for (int i = 0; i < MagicBytes.Length; i++)
                    if (file[i] != MagicBytes[i]) return null;

                int off = MagicBytes.Length;
                byte[] stored = new byte[32];
                Buffer.BlockCopy(file, off, stored, 0, 32); off += 32;
                string machFp = MachineFingerprint.Pack(MachineFingerprint.Current());
                byte[] check;
                using (var sha = SHA256.Create())
                    check = sha.ComputeHash(Encoding.UTF8.GetBytes(machFp ?? ""));
                // A stored fingerprint hash that differs from the current one yields null without
                // decrypting.
                for (int i = 0; i < 32; i++) if (stored[i] != check[i]) return null;

                byte[] iv = new byte[16];
                Buffer.BlockCopy(file, off, iv, 0, 16); off += 16;
                // The ciphertext runs to the end of the file; a wrong key, bad padding or I/O
                // error lands in the catch and yields null.
                byte[] cipher = new byte[file.Length - off];
                Buffer.BlockCopy(file, off, cipher, 0, cipher.Length);

                byte[] encKey;
                using (var sha = SHA256.Create())
                {
                    var combined = new MemoryStream();
                    combined.Write(_sessionKey, 0, _sessionKey.Length);
                    byte[] fpBytes = Encoding.UTF8.GetBytes(machFp ?? "");
                    combined.Write(fpBytes, 0, fpBytes.Length);
                    encKey = sha.ComputeHash(combined.ToArray());
                }

                using (var aes = Aes.Create())
                {
                    aes.KeySize = 256;
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    aes.Key = encKey;
                    aes.IV = iv;
                    using (ICryptoTransform dec = aes.CreateDecryptor())
                        return dec.TransformFinalBlock(cipher, 0, cipher.Length);
                }
            }
            catch { return null; }
        }

        private static void RegisterForCleanup(string path)
        {
            try
            {
                // Each sealed path is appended as one UTF-8 line to cleanup.lst in the session
                // folder, and failures are ignored.
                string listFile = Path.Combine(SessionDirectory, "cleanup.lst");
                File.AppendAllText(listFile, path + Environment.NewLine, Encoding.UTF8);
            }
            catch { }
        }

        public static void CleanupCurrentSession()
        {
            try
            {
                if (Directory.Exists(SessionDirectory))
                {
                    // Deletes every top-level file in the session folder, including cleanup.lst
                    // and files from other sessions; attributes are reset first so that a
                    // read-only flag does not block deletion.
                    foreach (string f in Directory.GetFiles(SessionDirectory, "*.*", SearchOption.TopDirectoryOnly))
                    {
                        try { File.SetAttributes(f, FileAttributes.Normal); File.Delete(f); }
                        catch { }
                    }
                }
            }
            catch { }
            try
            {
                // A session file recognised by its magic may lie outside the folder, so its
                // Results companion is removed separately.
                if (!string.IsNullOrEmpty(Myglobals.TheFileName) && IsSessionPath(Myglobals.TheFileName))
                {
                    string resPath = Myglobals.TheFileName;
                    int dot = resPath.LastIndexOf('.');
                    if (dot > 0)
                    {
                        string respath = resPath.Substring(0, dot) + "Results";
                        if (File.Exists(respath))
                        {
                            try { File.SetAttributes(respath, FileAttributes.Normal); File.Delete(respath); }
                            catch { }
                        }
                    }
                }
            }
            catch { }
        }

        public static void PurgeLeftovers()
        {
            try
            {
                string dir = SessionDirectory;
                if (!Directory.Exists(dir)) return;
                // Walks subfolders too, but deletes only sealed files and names ending in Results,
                // .lst, .saving or .Amsf; other files stay.
                foreach (string f in Directory.GetFiles(dir, "*.*", SearchOption.AllDirectories))
                {
                    try
                    {
                        if (IsSessionFile(f) || f.EndsWith("Results", StringComparison.OrdinalIgnoreCase)
                            || f.EndsWith(".lst", StringComparison.OrdinalIgnoreCase)
                            || f.EndsWith(".saving", StringComparison.OrdinalIgnoreCase)
                            || f.EndsWith(".Amsf", StringComparison.OrdinalIgnoreCase))
                        {
                            File.SetAttributes(f, FileAttributes.Normal);
                            File.Delete(f);
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }
    }
}
