/*
 * Extracts a zip archive into a directory with SharpZipLib. A first pass sums the entries'
 * uncompressed sizes and sets the bar's maximum on its dispatcher. A second pass writes each file
 * and reports the running byte count after every buffer. onProgress runs on the calling thread, so
 * UI work inside it must be marshalled by the caller. onFinish runs once at the end, with false if
 * anything threw.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;
using System.Windows.Controls;

namespace dorveren
{
    /// <summary>
    /// 解压游戏包
    /// </summary>
    public static class ZipUtil
    {
        /// <summary>
        /// 把 file 解压到 dir,边写边报告已写字节数,结束时报告成败
        /// </summary>
        public static void Unpack(string file, string dir, ProgressBar pb, Action<long> onProgress, Action<bool> onFinish)
        {
            bool success = false;
            try
            {
                using (ZipFile zip = new ZipFile(file))
                {
                    long total = 0;
                    foreach (ZipEntry entry in zip)
                    {
                        // For example, entries of 100 and 50 bytes give a Maximum of 150. The
                        // running written count is reported against that maximum.
                        total += entry.Size;
                    }
                    pb.Dispatcher.Invoke(new Action(() => { pb.Maximum = total; }));

                    long written = 0;
                    byte[] buffer = new byte[81920];
                    foreach (ZipEntry entry in zip)
                    {
                        // entry.Name is joined to dir as given, so nested names in the archive
                        // become subfolders.
                        string target = Path.Combine(dir, entry.Name);
                        if (entry.IsDirectory)
                        {
                            Directory.CreateDirectory(target);
                            continue;
                        }
                        // Parent folders are created here as well, because an archive can list a
                        // file without a separate directory entry for its folder.
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        using (Stream input = zip.GetInputStream(entry))
                        using (FileStream output = new FileStream(target, FileMode.Create))
                        {
                            int len;
                            while ((len = input.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                output.Write(buffer, 0, len);
                                written += len;
                                onProgress(written);
                            }
                        }
                    }
                }
                success = true;
            }
            catch (Exception ex)
            {
                LogMgr.Error("Unpack " + file + " " + ex.Message);
            }
            onFinish(success);
        }
    }
}
