using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Telvonex.OptimizerCommon.Util
{
    public class ArchiveCreator
    {
        [Localizable(false)]
        private const string ZipExtension = ".zip";

        /// <summary>
        /// Open the <see cref="SaveFileDialog"/> and compress the
        /// <paramref name="directory"/> to the selected file.
        /// </summary>
        /// <param name="directory">
        ///     The directory to compress.
        /// </param>
        /// <param name="defaultName">
        ///     The default name of the archive.
        /// </param>
        /// <param name="openFolder">
        ///     When <see langword="true"/> the
        ///     archive will be shown in folder when done.
        /// </param>
        /// <returns>
        ///     The <see cref="FileInfo"/> to the archive created.
        /// </returns>
        public static Task<FileInfo> CreateAsync(DirectoryInfo directory, string defaultName, bool openFolder = false)
        {
            // GUI.
            DialogResult dialogResult;
            string fileName;
            using (var fileDialog = new SaveFileDialog())
            {
                fileDialog.Filter = $"{Properties.Resources.ZipArchives} | *.zip";
                fileDialog.FileName = defaultName + ZipExtension;
                dialogResult = fileDialog.ShowDialog();
                fileName = fileDialog.FileName;
            }

            if (dialogResult == DialogResult.OK)
            {
                return Task.Run(() =>
                {
                    var file = new FileInfo(fileName);
                    if (file.Exists)
                    {
                        file.Delete();
                    }

                    ZipFile.CreateFromDirectory(directory.FullName, file.FullName);

                    if (openFolder)
                    {
                        // Highlight file in explorer.
                        Process.Start("explorer.exe", $@"/select,""{file.FullName}""");
                    }

                    return file;
                });
            }
            else
            {
                return Task.FromResult<FileInfo>(null);
            }
        }
    }
}
